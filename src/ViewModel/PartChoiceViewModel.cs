/*
 * Wraps a stored part choice as a manufacturer-part view model for display and ranking. The
 * constructor copies fields from the choice model, builds supplier rows and passes the resulting
 * supplier list back to the model. It then sets up extra parameters and lifecycles. Rank edits go
 * through SystemRank, which writes Model.Rank, raises change notifications for the derived
 * Priority and CanClearRank, and then fires RankUpdated. Parameter loading runs synchronously
 * inside the constructor, so construction can block until it finishes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Altium.Edp.SupplyChain.Contracts;
using Altium.Edp.SupplyChain.Contracts.Dto;
using Altium.Edp.SupplyChain.Contracts.Dto.ExtraData;
using Altium.Edp.SupplyChain.Contracts.PartProviders;
using Altium.SupplyChain.Views;
using Altium.SupplyChain.Views.Dto.SupplierParts;
using Altium.SupplyChain.Views.Helpers;
using Altium.SupplyChain.Views.Services;
using Altium.SupplyChain.Views.ViewModels;
using Altium.SupplyChain.Views.ViewModels.PartExtraData;
using Altium.SupplyChain.Views.ViewModels.SupplierParts;
using SingleComponentEditor.Infrastructure.Helpers;
using SingleComponentEditor.Model.PartChoices;
using DxpServerSdk.Helpers;
using SCH;
using Parameter = Altium.Edp.SupplyChain.Contracts.Dto.Parameter;

namespace SingleComponentEditor.ViewModel
{
   internal class PartChoiceViewModel : ManufacturerPartViewModel
   {
      private bool isSupplyInfoShown;

      public event EventHandler RankUpdated;

      public override bool IsSupplyInfoShown
      {
         // Reports true only when the flag is set and at least one supplier row exists;
         // SupplierParts is null when the part has no supplier links, which also yields false.
         get => isSupplyInfoShown && SupplierParts?.SupplierParts?.Count > 0; // Nested models
         set
         {
            isSupplyInfoShown = value;
            OnPropertyChanged(nameof(IsSupplyInfoShown));
         }
      }

      public PartChoiceModel Model { get; }
      public MoneyValue UnitPriceValue { get; set; }
      public override RankMode RankMode => RankMode.Choice;

      public override int Rank
      {
         // Rank and SystemRank both store into Model.Rank, so the choice model stays the single
         // source of the rank value.
         get => SystemRank;
         set
         {
            SystemRank = value;
            // Raised after SystemRank's notifications, so a RankUpdated handler already sees the
            // new Priority.
            RankUpdated?.Invoke(this, EventArgs.Empty);
         }
      }

      /// <summary>
      /// A rank of zero or less counts as unranked, so there is nothing to clear.
      /// </summary>
      public override bool CanClearRank => SystemRank > 0;

      protected override int SystemRank
      {
         get => Model.Rank;
         set
         {
            Model.Rank = value;
            OnPropertyChanged(nameof(Priority));
            OnPropertyChanged(nameof(SystemRank));
            OnPropertyChanged(nameof(CanClearRank));
         }
      }

      /// <summary>
      /// An empty string stands in for an unformattable price, and an amount rejected by
      /// IsValidPrice gets the Error attention level.
      /// </summary>
      public override AttentionedValue DisplayPrice => new AttentionedValue(UnitPriceValue.Format() ?? "",
         UnitPriceValue.Amount.IsValidPrice() ? AttentionLevel.None : AttentionLevel.Error, "Unit price");
      /// <summary>
      /// Built anew on each read from the current rank, lifecycle, price, stock and manufacturer;
      /// SystemRank's setter announces a Priority change so bindings re-read it.
      /// </summary>
      public PartChoicePriority Priority => new PartChoicePriority(
         Rank,
         LifeCycleId,
         UnitPriceValue.Amount,
         TotalStockValue,
         ManufacturerName);

      public SCH.TSupplierLifecycleStatusID LifeCycleId { get; }

      public SupplierPartListViewModel SupplierParts { get; }


      public PartChoiceViewModel(DevExpress.Mvvm.IMessenger messenger, PartChoiceModel model, bool mergeCustomOffers,
         IEnumerable<ManufacturerPart> partsForMergedSuppliers) : base(DxpCommandSender.Instance)
      {
         Model = model;
         ManufacturerName = model.ManufacturerName;
         MPN = model.MPN;
         Description = model.Description;
         DatasheetUrl = model.DatasheetUrl;
         PartSourceType = model.ManufacturerPart?.PartSourceType ?? PartSourceType.Unknown;
         DetailsUrl = model.ManufacturerPart?.DetailsUrl;
         UtmContent = "altium_designer_sce";

         var attentionLevel = GetLifecicleAttentionLevel(model.LifecycleId);
         LifecycleStatus = new LifecycleStatusViewModel(model.Lifecycle, attentionLevel, model.Lifecycle);

         LifeCycleId = model.LifecycleId;

         // Must run before SolutionCount is computed; when no supplier list comes back, the model
         // receives an empty list instead of null.
         SupplierParts = GetSupplierPartViewModels(model.ManufacturerPart, mergeCustomOffers, partsForMergedSuppliers, out var suppliers);
         model.SetSuppliers(suppliers ?? new List<SupplierPart>());

         SolutionCount = SupplierParts?.SupplierParts?.Count ?? 0;
         TotalStockValue = model.StockQuanity;
         UnitPriceValue = new MoneyValue(model.UnitPrice, model.Currency);
         ProductPictureUrl = model.PhotoSourceUrl;
         Parameters = new ExtraParametersViewModel(Model.ManufacturerName, Model.MPN);
         // Subscribed before InitParameters so the handler is already attached while parameters
         // are being initialized.
         Parameters.ExtraData.PartExtraDocumentReferencesAdded += OnPartExtraDocumentReferencesAdded;
         InitParameters();

         // Lifecycles load lazily when extra data is first requested; LifecyclesChanged then
         // copies them into a fresh collection on the lifecycle status view.
         Parameters.ExtraData.ExtraDataRequested += async (o, e) => await Parameters.ExtraData.InitializeLifecycles();
         Parameters.ExtraData.LifecyclesChanged += (o, e) =>
            LifecycleStatus.Lifecycles = new System.Collections.ObjectModel.ObservableCollection<ProviderPartLifecycleInfo>(Parameters.ExtraData.Lifecycles);

         // A choice with a GUID already carries its lifecycles in the stored manufacturer part, so
         // they are set directly rather than waiting for a request.
         if (!string.IsNullOrEmpty(Model.PartChoiceData.GetGUID()))
         {
            Parameters.ExtraData.SetLifecycles(Model.ManufacturerPart?.Lifecycles);
         }
      }

      /// <summary>
      /// Maps a lifecycle status to a display severity, e.g. esEOLAnnounced gives Warn, esObsolete
      /// gives Error and esNewProduct gives Info; retired, production and unlisted values give
      /// None.
      /// </summary>
      private static AttentionLevel GetLifecicleAttentionLevel(TSupplierLifecycleStatusID statusId)
      {
         return statusId switch
         {
            TSupplierLifecycleStatusID.esNotRecommendedForNewDesigns => AttentionLevel.Warn,
            TSupplierLifecycleStatusID.esEOLAnnounced => AttentionLevel.Warn,
            TSupplierLifecycleStatusID.esEOL => AttentionLevel.Error,
            TSupplierLifecycleStatusID.esObsolete => AttentionLevel.Error,
            TSupplierLifecycleStatusID.esProduction => AttentionLevel.None,
            TSupplierLifecycleStatusID.esNewProduct => AttentionLevel.Info,
            TSupplierLifecycleStatusID.esRetired => AttentionLevel.None,
            _ => AttentionLevel.None,
         };
      }

      /// <summary>
      /// Returns null, with a null supplier list, when the part or its links are missing. When
      /// merged parts are supplied, the main part serves only for that check and the rows come from
      /// the merged parts alone.
      /// </summary>
      private SupplierPartListViewModel GetSupplierPartViewModels(ManufacturerPart part, bool mergeCustomOffers,
         IEnumerable<ManufacturerPart> partsForMergedSuppliers, out List<SupplierPart> supplierParts)
      {
         supplierParts = null;
         if (part == null || part.SupplierLinks == null)
         {
            return null;
         }

         var presentationManager = new SupplierLinksPresentationManager();
         var list = new List<SupplierPartViewModel>();
         supplierParts = new List<SupplierPart>();

         if (partsForMergedSuppliers != null)
         {
            // Order Part Sorurces From Greater Priorities to Lower'a
            partsForMergedSuppliers = partsForMergedSuppliers.OrderByDescending(prt => prt.PartSourceType)
               .ThenBy(partMerge => partMerge.PartSourceName, StringComparer.OrdinalIgnoreCase).ToList();
            var appItemViewModels = new List<SupplierPartViewModel>();
            List<SupplierPart> partsItemSuppliers = null;
            // Each merged part contributes its rows and suppliers in the sorted order, so rows
            // from higher source types come first. Custom offers are never merged for these parts.
            foreach (var partMerge in partsForMergedSuppliers)
            {
               // Sort APP after other if there more than 1 provider in part collection
               if (partMerge.PartSourceType != PartSourceType.App)
               {
                  appItemViewModels = appItemViewModels.OrderByDescending(i => i.SupplierName, StringComparer.OrdinalIgnoreCase).ToList();
               }
               list.AddRange(GetSupplierPartsViewModels(partMerge, false, presentationManager, out partsItemSuppliers));
               supplierParts.AddRange(partsItemSuppliers ?? new List<SupplierPart>());
            }
         }
         else
         {
            // The out list is overwritten here, so with a single part the supplier list is exactly
            // that part's list.
            list.AddRange(GetSupplierPartsViewModels(part, mergeCustomOffers, presentationManager, out supplierParts));
         }
         return new SupplierPartListViewModel(list);
      }

      /// <summary>
      /// Returns an empty list and a null supplier list for a part without links. The presentation
      /// manager is shared by the caller across all merged parts.
      /// </summary>
      private List<SupplierPartViewModel> GetSupplierPartsViewModels(ManufacturerPart part, bool mergeCustomOffers,
         SupplierLinksPresentationManager presentationManager, out List<SupplierPart> supplierParts)
      {
         supplierParts = null;
         if (part == null || part.SupplierLinks == null)
         {
            return new List<SupplierPartViewModel>();
         }

         supplierParts = SupplierHelper.GetAllSupplierParts(part, mergeCustomOffers);

         var presentationDto = presentationManager.GetPresentation(supplierParts, PresentationOptions.Default);

         // The provider's source type is looked up by GUID; if no provider matches, the rows get
         // the enum's default value.
         var sourceType = SupplyChainEntry.Instance.PartManager.GetPartProviderInfoByGuid(part.ProviderInfo?.Guid)?.SourceType;

         return presentationDto.Select(item => new SupplierPartViewModel(item, part, sourceType.GetValueOrDefault())).ToList();
      }

      /// <summary>
      /// Choices with a GUID take parameters and extra parameters from the stored part. Others
      /// fetch and prefetch extra data asynchronously, and RunSync blocks the constructor until
      /// that completes.
      /// </summary>
      private void InitParameters()
      {
         if (!string.IsNullOrEmpty(Model.PartChoiceData.GetGUID()))
         {
            Parameters.AddParameters(Model.ManufacturerPart?.Parameters, Model.ManufacturerPart?.ExtraParameters,
               Model.ManufacturerPart?.ExtraParameters?.Select(ep => ep.ParameterMetadata.Id).ToList());
         }
         else
         {
            // ConfigureAwait(false) lets the continuation resume off the blocked calling context.
            AsyncHelper.RunSync(async () => await Parameters.InitParametersWithPrefetchExtraAsync(Model.ManufacturerPart?.Parameters)
               .ConfigureAwait(false));
         }
      }

      private void OnPartExtraDocumentReferencesAdded(object o, DocumentReferencesAddedEventArgs e)
      {
         // Only the first document reference is used; an empty list clears the datasheet URL to
         // null.
         DatasheetUrl = e.DocumentReferences.FirstOrDefault()?.Url;
         DatasheetToolTip = DatasheetTooltipHelper.GetTooltipBySource(e.ExternalDataProviderName);
      }
   }
}
