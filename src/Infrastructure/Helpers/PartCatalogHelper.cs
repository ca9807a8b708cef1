/*
 * Connects the host part catalog and supply-chain data to the editor. It builds comparable keys
 * for part choices from three source types, turns catalog lists into sequences, and fixes missing
 * fields on a choice. It also wraps catalog read and modify calls so that a failure or exception
 * becomes false with a message, never a thrown error.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Altium.Edp.PartSearch.Cloud.Model.Dto;
using Altium.Edp.SupplyChain.Contracts.Dto;
using ComponentLib;
using SCH;
using SingleComponentEditor.Infrastructure.Wrappers;

namespace SingleComponentEditor.Infrastructure.Helpers
{
    public static class PartCatalogHelper
    {
        public static string CalculatePartUniqueKey(IPartChoiceData partChoice)
        {
            return UniqueKey(partChoice.GetPartSourceGUID(), partChoice.GetManufacturerName(), partChoice.GetMPN());
        }

        public static string CalculatePartUniqueKey(IPartChoice2 partChoice)
        {
            return UniqueKey(partChoice.GetPartSourceGUID(), partChoice.GetManufacturerName(), partChoice.GetMPN());
        }

        public static string CalculatePartUniqueKey(ManufacturerPart part)
        {
            return UniqueKey(part.ProviderInfo?.Guid, part.Manufacturer, part.PartNumber);
        }

        /// <summary>
        /// The key is the GUID without braces, the trimmed manufacturer and the trimmed MPN, joined
        /// by bars and upper-cased, so all three overloads produce the same key for the same part.
        /// For example, {ab-1}, " TI " and "lm358" give AB-1|TI|LM358. A null part becomes an empty
        /// field: null, X, Y gives |X|Y.
        /// </summary>
        private static string UniqueKey(string partSourceGuid, string manufacturer, string mpn)
        {
            return string.Join("|", partSourceGuid?.Trim('{', '}'), manufacturer?.Trim(), mpn?.Trim()).ToUpperInvariant();
        }

        public static ManufacturerPartKey GetPartKey(IPartChoiceData partChoice)
        {
            return new ManufacturerPartKey(partChoice.GetManufacturerName(), partChoice.GetMPN());
        }

        public static IEnumerable<IPartChoice2> AsEnumerable(IPartChoice2List list)
        {
            return AsEnumerable<IPartChoice2>(list);
        }

        public static IEnumerable<T> AsEnumerable<T>(IPartChoice2List list)
        {
            // Lazily fetches items by index and casts each one to T; a null list yields nothing
            // and a wrong type throws while enumerating.
            return Enumerable.Range(0, list?.GetCount() ?? 0).Select(i => list.GetItem(i)).Cast<T>();
        }

        public static IEnumerable<T> AsEnumerable<T>(IPartChoiceDataList list)
        {
            // A null list gives an empty sequence; otherwise the items come from the
            // PartChoiceDataList wrapper, cast to T.
            return list == null ? Enumerable.Empty<T>() : new PartChoiceDataList(list).Cast<T>();
        }

        public static IEnumerable<IPartChoice2> RequestPartChoices(IPartCatalog2 partCatalog, PartIdentifier partIdentifier)
        {
            // ToList runs the catalog request and reads every result now rather than on later
            // enumeration.
            return AsEnumerable(partCatalog.RequestPartChoices(partIdentifier.PartSourceGuid, partIdentifier.PartId,
                partIdentifier.PartNumber, partIdentifier.Manufacturer)).ToList();
        }

        /// <summary>
        /// Fills in the source name only when it is null or empty. The managed part GUID is set
        /// only when it is given and the choice also implements IPartChoice6; otherwise it is
        /// ignored.
        /// </summary>
        public static void FixPartChoice(IPartChoice2 partChoice, string partSourceName, string managedPartGuid = null)
        {
            if (string.IsNullOrEmpty(partChoice.GetPartSourceName()))
            {
                partChoice.SetPartSourceName(partSourceName);
            }

            if (!string.IsNullOrEmpty(managedPartGuid) && partChoice is IPartChoice6 partChoice6)
            {
                partChoice6.SetManagedPartGUID(managedPartGuid);
            }
        }

        /// <summary>
        /// partChoices stays empty on every failure path. errorMessage is whatever the result
        /// reports, even on success, or the exception's message.
        /// </summary>
        public static bool TryGetPartChoices(IPartCatalog2 partCatalog, string itemGuid, out IEnumerable<IPartChoice2> partChoices, out string errorMessage)
        {
            partChoices = Enumerable.Empty<IPartChoice2>();
            try
            {
                var result = partCatalog.GetPartChoices(itemGuid);
                errorMessage = result.GetErrorMessage();
                if (!result.GetIsSuccess())
                {
                    return false;
                }

                // Materialized so the list is read before the method returns.
                partChoices = AsEnumerable(result.GetPartChoiceList()).ToList();
                return true;
            }
            catch (Exception e)
            {
                errorMessage = e.Message;
                return false;
            }
        }

        /// <summary>
        /// Same pattern as TryGetPartChoices: the result's success flag is returned, and an
        /// exception becomes false with its message.
        /// </summary>
        public static bool TryModifyPartChoices(IPartCatalog2 partCatalog, IPartChoice2List partChoices, out string errorMessage)
        {
            try
            {
                var result = partCatalog.ModifyPartChoices(partChoices);
                errorMessage = result.GetErrorMessage();
                return result.GetIsSuccess();
            }
            catch (Exception e)
            {
                errorMessage = e.Message;
                return false;
            }
        }
    }
}
