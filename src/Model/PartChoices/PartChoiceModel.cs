/*
 * Wraps one part-choice entry of a library component for display and editing. Manufacturer, MPN,
 * part ID and rank are read from the wrapped PartChoiceData on every access. The supply-chain
 * fields (source, description, image, datasheet, parameters, lifecycle, stock and price) keep
 * their defaults until SetPart copies them from a ManufacturerPart. SetPart ends by calling
 * SetSuppliers, which can also be called on its own to refresh only stock, price and solution
 * count. Changing Rank writes back into PartChoiceData and marks the owning library component
 * modified.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Altium.Edp.SupplyChain.Contracts.Dto;
using Altium.SupplyChain.Views;
using Altium.SupplyChain.Views.Dto.SupplierParts;
using Altium.SupplyChain.Views.Services;
using SingleComponentEditor.Infrastructure;
using SingleComponentEditor.Infrastructure.Helpers;
using ManufacturerLifecycleStatusId = Altium.Edp.SupplyChain.Contracts.Dto.ManufacturerLifecycleStatusId;

namespace SingleComponentEditor.Model.PartChoices
{
    internal class PartChoiceModel
    {
        /// <summary>
        /// Owning component, which the Rank setter uses to report rank changes and set the modified
        /// flag.
        /// </summary>
        private LibraryComponent libraryComponent;

        internal ComponentLib.IPartChoiceData PartChoiceData { get; }
        public string SourceName { get; private set; }
        public string ManufacturerName => PartChoiceData.GetManufacturerName();
        public string MPN => PartChoiceData.GetMPN();
        public string PartId => PartChoiceData.GetPartID();
        public int SolutionCount { get; private set; }
        public int StockQuanity { get; private set; }
        public double UnitPrice { get; private set; }
        public string Currency { get; private set; }
        public string Lifecycle { get; private set; }
        public SCH.TSupplierLifecycleStatusID LifecycleId { get; private set; }
        public string Description { get; private set; }
        public string PhotoSourceUrl { get; private set; }
        public string DatasheetUrl { get; private set; }
        public ManufacturerPart ManufacturerPart { get; private set; }

        public List<PartChoiceParameterModel> Parameters { get; private set; } =
            new List<PartChoiceParameterModel>();

        /// <summary>
        /// Computed from the wrapped data on every read and not cached.
        /// </summary>
        public string PartKey => PartCatalogHelper.CalculatePartUniqueKey(PartChoiceData);

        public int Rank
        {
            get => PartChoiceData.GetRank();
            // Writes only when the value differs, so setting the current rank neither notifies the
            // component nor marks it modified. For example, setting rank 2 to 3 calls
            // PartChoiceRankChanged(data, 2, 3) and then SetModified(true).
            set
            {
                var rank = PartChoiceData.GetRank();
                if (rank == value)
                    return;

                PartChoiceData.SetRank(value);
                libraryComponent.Component.PartChoiceRankChanged(PartChoiceData, rank, value);
                libraryComponent.SetModified(true);
            }
        }

        /// <summary>
        /// Each model gets its own presentation manager, which SetSuppliers uses to summarize
        /// supplier links.
        /// </summary>
        public ISupplierLinksPresentationManager PresentationManager { get; } =
            new Altium.SupplyChain.Views.Services.SupplierLinksPresentationManager();

        public PartChoiceModel(ComponentLib.IPartChoiceData partChoiceData, LibraryComponent libraryComponent)
        {
            PartChoiceData = partChoiceData;
            this.libraryComponent = libraryComponent;
        }

        /// <summary>
        /// Maps the supply-chain lifecycle status onto the schematic enum: New becomes eSL_AV,
        /// Discontinued becomes eSL_OBS, and the other statuses map to the like-named value. Any
        /// value not listed throws ArgumentOutOfRangeException.
        /// </summary>
        private static SCH.TSupplierLifecycleStatusID ConvertLifecycleState(
            ManufacturerLifecycleStatusId source)
        {
            switch (source)
            {
                case ManufacturerLifecycleStatusId.New:
                    return SCH.TSupplierLifecycleStatusID.eSL_AV;

                case ManufacturerLifecycleStatusId.Nrnd:
                    return SCH.TSupplierLifecycleStatusID.eSL_NRND;

                case ManufacturerLifecycleStatusId.Discontinued:
                    return SCH.TSupplierLifecycleStatusID.eSL_OBS;

                case ManufacturerLifecycleStatusId.Active:
                    return SCH.TSupplierLifecycleStatusID.eSL_ACTIVE;

                case ManufacturerLifecycleStatusId.EndOfLife:
                    return SCH.TSupplierLifecycleStatusID.eSL_EOL;

                case ManufacturerLifecycleStatusId.Unknown:
                    return SCH.TSupplierLifecycleStatusID.eSL_UNKNOWN;

                default:
                    throw new ArgumentOutOfRangeException(nameof(source));
            }
        }

        public void SetPart(ManufacturerPart part)
        {
            // A null part is ignored, and every previously set value stays as it was.
            if (part == null)
            {
                return;
            }

            ManufacturerPart = part;
            SourceName = part.ProviderInfo.Name;

            PhotoSourceUrl = part.ImageUrl;

            // Only the first datasheet URL is kept, and only when the list has at least one entry.
            switch (part.DatasheetUrls)
            {
                case { Count: > 0 }:
                    DatasheetUrl = part.DatasheetUrls[0];
                    break;
            }

            Description = part.Description;
            switch (part.Parameters)
            {
                case { }:
                    Parameters = part.Parameters.Select(parameter => new PartChoiceParameterModel(
                        parameter.Name, parameter.ValueText, parameter.ValueUnit)).ToList();
                    break;
                
                // Null parameters give an empty list, so Parameters is not left null by this call.
                default:
                    Parameters = new List<PartChoiceParameterModel>(0);
                    break;
            }

            Lifecycle = part.LifecycleStatusName;
            // An unmapped status throws here, after the fields above are already set and before
            // any suppliers are applied.
            LifecycleId = ConvertLifecycleState(part.LifecycleStatusId);

            SetSuppliers(part.SupplierLinks);
        }

        public void SetSuppliers(IList<SupplierPart> suppliers)
        {
            // SolutionCount is the raw number of supplier links, or zero for null.
            SolutionCount = suppliers != null ? suppliers.Count : 0;
            // With no suppliers, stock, price and currency keep their earlier values.
            if (suppliers == null || suppliers.Count == 0)
            {
                return;
            }

            PresentationManager.GetPresentationAndSummary(suppliers, PresentationOptions.Default,
                out var presentedSummary);
            StockQuanity = presentedSummary.TotalAvailableQuantity;
            // NaN together with a null currency marks a summary that has no unit price.
            UnitPrice = presentedSummary.UnitPrice?.Amount ?? double.NaN;
            Currency = presentedSummary.UnitPrice?.CurrencyCode;
        }
    }
}
