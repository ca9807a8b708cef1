/*
 * Fetches supply-chain data for a component's part choices, splitting them into released choices
 * (those with a GUID) and unreleased ones. Released choices trigger one component-level
 * supply-chain query; unreleased choices with both manufacturer name and MPN become distinct part
 * keys sent in one MPN search. Both requests run concurrently, are awaited together, and their
 * results go into a GetPartsResponse, with duplicate manufacturer parts removed from each search
 * response. Empty input, or input that yields no request, gives an empty response.
 */
using Altium.Edp.SupplyChain.Contracts;
using Altium.Edp.SupplyChain.Contracts.AfsInteraction;
using Altium.Edp.SupplyChain.Contracts.AfsInteraction.Dto;
using Altium.Edp.SupplyChain.Contracts.Dto;
using Altium.Edp.SupplyChain.Contracts.Dto.ExtraData;
using ComponentLib;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

#nullable disable

namespace SingleComponentEditor.Infrastructure.PartsProvider
{   
    static class PartProvider
    {
        public static async Task<GetPartsResponse> GetPartsAsync(
          IEnumerable<IPartChoiceData> partChoices,
          string vaultGuid,
          string componentGuid,
          string componentRevisionGuid,
          bool mergeCustomOffers,
          CancellationToken cancellationToken)
        {
            // Null or empty input returns an empty response, with both collections null, before
            // any service is touched.
            if (partChoices == null || !partChoices.Any())
            {
                return GetPartsResponse.CreateEmpty();
            }

            List<Task> tasks = [];
            SplitReleasedUnreleasedPartChoices(partChoices, out List<IPartChoiceData> releasedPartChoices, out List<IPartChoiceData> unreleasedPartChoices);
            
            Task<IList<ManufacturerPartWithPartChoiceInfo>> getSupplyChainTask = null;
            if (releasedPartChoices.Any())
            {
                // The supply-chain query is keyed by vault, component and revision, not by the
                // individual choices; the released list only decides whether it runs. It receives
                // no cancellation token.
                getSupplyChainTask = GetSupplyChainAsync(vaultGuid, componentGuid, componentRevisionGuid, mergeCustomOffers);
                tasks.Add(getSupplyChainTask);
            }

            Task<IList<PartSearchResponse>> searchByMpnTask = null;
            // Choices whose manufacturer name or MPN is null or whitespace give null keys and are
            // dropped; Distinct then relies on ManufacturerPartKey equality.
            var partKeys = unreleasedPartChoices.Select(TryGetPartKey).Where(key => key != null).Distinct().ToList();
            if (partKeys.Any())
            {
                searchByMpnTask = SearchByMpnAsync(partKeys, cancellationToken);
                tasks.Add(searchByMpnTask);
            }

            // Reached when, for example, every choice is unreleased and none has both a
            // manufacturer and an MPN.
            if (!tasks.Any())
            {
                return GetPartsResponse.CreateEmpty();
            }

            // If either task faults, WhenAll rethrows and no partial response is built. Once it
            // completes, Result returns without waiting; a task left null gives a null collection.
            await Task.WhenAll(tasks).ConfigureAwait(continueOnCapturedContext: false);
            return new GetPartsResponse(
                getSupplyChainTask?.Result,
                RemoveDuplicates(searchByMpnTask?.Result));
        }

        private static IEnumerable<PartSearchResponse> RemoveDuplicates(IEnumerable<PartSearchResponse> responses)
        {
            return responses?.Select(RemoveDuplicates);
        }

        /// <summary>
        /// Changes the response object in place by replacing its ManufacturerParts list. The outer
        /// Select is lazy, so this runs when GetPartsResponse's constructor calls ToList.
        /// </summary>
        private static PartSearchResponse RemoveDuplicates(PartSearchResponse response)
        {
            response.ManufacturerParts = RemoveDuplicates(response.ManufacturerParts)?.ToList();
            return response;
        }

        private static IEnumerable<ManufacturerPart> RemoveDuplicates(IEnumerable<ManufacturerPart> parts)
        {
            // Keeps the first part of each key group, in order of first appearance; for example,
            // parts A(K1), B(K2), C(K1) become A, B.
            return parts?.GroupBy(p => p.GetPartKey())
                .Select(g => g.First());
        }

        private static ManufacturerPartKey TryGetPartKey(IPartChoiceData partChoiceData)
        {
            string manufacturerName = partChoiceData.GetManufacturerName();
            string mpn = partChoiceData.GetMPN();

            return !string.IsNullOrWhiteSpace(manufacturerName) && !string.IsNullOrWhiteSpace(mpn)
                ? new ManufacturerPartKey(manufacturerName, mpn)
                : null;
        }

        private static void SplitReleasedUnreleasedPartChoices(
          IEnumerable<IPartChoiceData> partChoices,
          out List<IPartChoiceData> released,
          out List<IPartChoiceData> unreleased)
        {
            released = [];
            unreleased = [];

            foreach (var partChoice in partChoices)
            {
                // Only a null or empty GUID marks a choice unreleased; manufacturer and MPN are
                // not checked here.
                if (string.IsNullOrEmpty(partChoice.GetGUID()))
                {
                    unreleased.Add(partChoice);
                }
                else
                {
                    released.Add(partChoice);
                }
            }
        }

        private static async Task<IList<ManufacturerPartWithPartChoiceInfo>> GetSupplyChainAsync(string vaultGuid, string componentGuid, string componentRevisionGuid, bool mergeCustomOffers)
        {
            // A missing supply-chain manager throws, whereas a missing extra-data manager only
            // skips the extra-parameter options below.
            IComponentSupplyChainManager componentSupplyChainManager = SupplyChainEntry.Instance.ComponentSupplyChainManager ?? throw new Exception("Can't obtain Component SupplyChain Manager");
            SupplyChainRequestOptions options = new()
            {
                IncludeParameters = true,
                IncludeCustomSuppliers = mergeCustomOffers,
            };
            var partExtraDataManager = SupplyChainEntry.Instance.PartExtraDataManager;
            if (partExtraDataManager != null)
            {
                // Initialized without refresh before its types and IDs are read. CustomPart types
                // are left out; extra parameters are requested only if the manager reports the
                // capability and at least one ID comes back, though the ID list is passed on
                // either way.
                await partExtraDataManager.InitializeAsync(refresh: false).ConfigureAwait(continueOnCapturedContext: false);
                IEnumerable<PartExtraDataItemType> parameterKeyTypes = partExtraDataManager.GetSupportedExtraDataItemTypes()?
                    .Where(type => type != PartExtraDataItemType.CustomPart);
                List<string> parameterIds = partExtraDataManager.GetExtraDataIds(parameterKeyTypes, false, null);
                options.IncludeExtraParameters = partExtraDataManager.HasPartExtraParametersCapability && (parameterIds?.Any() == true);
                options.SelectedPartExtraParameters = parameterIds;
            }

            var supplyChainRequest = new ComponentIdRequest(vaultGuid, componentGuid, componentRevisionGuid) { Options = options };
            return (await componentSupplyChainManager.GetSupplyChainAsync(supplyChainRequest).ConfigureAwait(continueOnCapturedContext: false)).ManufacturerPartsPartChoiceInfo;
        }

        private static async Task<IList<PartSearchResponse>> SearchByMpnAsync(
          List<ManufacturerPartKey> partKeys,
          CancellationToken cancellationToken)
        {
            // Returns null when there are no keys or no extra-data manager. Otherwise it sends a
            // fixed list of eight option names and keeps only responses with IsSuccess set, so
            // failed responses are dropped rather than thrown.
            if (!partKeys.Any<ManufacturerPartKey>())
                return null;
            return SupplyChainEntry.Instance.PartExtraDataManager == null ? null : (await SupplyChainEntry.Instance.PartExtraDataManager.SearchPartsByManufacturerPartNumberAsync(
                new SearchPartsByManufacturerPartNumberRequest()
                {
                    ManufacturerPartKeys = partKeys,
                    Options = new string[8]
                    {
            "IncludeManufacturerParts",
            "IncludeAllProvidersLifecycles",
            "IncludeSupplierParts",
            "IncludeSupplierStocks",
            "IncludeSupplierPrices",
            "IncludeManufacturerAliases",
            "IncludeManufactureParameters",
            "IncludeManufactureDocuments"
                    }
                }, cancellationToken).ConfigureAwait(false))?.Where(response => response.IsSuccess).ToList();
        }
    }
}
