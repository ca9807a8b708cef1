/*
 * Lists a part's datasheet URLs as checkable items. Items whose file name already appears among
 * the component's datasheets are marked as existing and left unchecked. Later calls add external
 * provider references or a manufacturer datasheet to the same list. Each of these ends by
 * refreshing the WPF collection view and renumbering display names, which also recomputes Count
 * and HasItems from the items the view currently shows. The list and view work in the constructor
 * and in AddManufacturerDatasheet runs synchronously through the application dispatcher.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using Altium.Controls.Wpf;
using Altium.Controls.Wpf.Dialogs;
using Altium.Edp.SupplyChain.Contracts.Dto;
using Altium.Edp.SupplyChain.Contracts.Dto.ExtraData;
using Altium.SupplyChain.Views.Helpers;
using DevExpress.Mvvm.Native;
using SingleComponentEditor.Infrastructure.Helpers;
using SingleComponentEditor.Model;

namespace SingleComponentEditor.ViewModel.PartSearch.ImportFromPartDialog;

internal class ComponentDatasheetsAspectViewModel : ViewModelBase {
  private readonly ComponentModel originalComponent;
  private readonly AltiumManufacturerPart partDetails;
  /// <summary>
  /// Backing list behind the Items view. IsAllSelected and the add methods work on it directly, so
  /// it also holds items the view may filter out.
  /// </summary>
  private IList<DatasheetItemViewModel> items;

  public ComponentDatasheetsAspectViewModel(ComponentModel originalComponent, AltiumManufacturerPart partDetails, string contentTypeGuid) {
    this.originalComponent = originalComponent;
    this.partDetails = partDetails;
    ContentTypeGuid = contentTypeGuid;

    // Dispatcher.Invoke blocks until the view is built, so items is set before IsExpanded reads it
    // on the next line.
    Application.Current.Dispatcher.Invoke(() => {
      items = GetItems();
      Items = CollectionViewSource.GetDefaultView(items);
      RefreshDisplayNames();
    });
    IsExpanded = items.Any(x => x.IsChecked);
  }

  public ICollectionView Items { get; set; }
  public bool HasItems => Count > 0;
  public string ContentTypeGuid { get; }
  public int Count { get; private set; }

  public bool? IsAllSelected {
    get { return items.GetThreeStateValue(); }
    set { items.ForEach(viewModel => viewModel.SetChecked(value.GetValueOrDefault())); }
  }

  public bool IsExpanded { get; set; }

  private ObservableCollection<DatasheetItemViewModel> GetItems() {
    var existingFileNames = originalComponent.Datasheets.Select(x => x.FileName)
    .ToList();
    var datasheetUrls = partDetails.DatasheetUrls;

    var items = new ObservableCollection<DatasheetItemViewModel>();

    for (var i = 0; i < datasheetUrls.Count; i++) {
      var uri = DatasheetUriHelper.ConvertToUri(datasheetUrls[i]);
      var source = DatasheetUriHelper.GetSupplierSource(uri);

      var tooltip = DatasheetTooltipHelper.GetTooltip(uri);
      // Initial names are numbered from one. RefreshDisplayNames later renumbers them in view
      // order.
      var displayName = DatasheetTooltipHelper.GetDatasheetDisplayName(i + 1, source);

      var fileName = UriHelper.GetFileName(uri);
      // Matching uses the file name taken from the URI and compares it case-sensitively through
      // List.Contains.
      var isExisting = existingFileNames.Contains(fileName);

      var item = new DatasheetItemViewModel(displayName, uri, tooltip, source, isExisting, false, false);
      items.Add(item);

      item.SetChecked(!item.Exists);

      item.PropertyChanged += ItemChanged;
    }

    return items;
  }

  private void ItemChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e) {
    RaisePropertyChanged(nameof(IsAllSelected));
  }

  /// <summary>
  /// First removes any external item from the same provider whose absolute URI equals a reference
  /// URL, ignoring case. It then appends one checked external item per reference, so an earlier
  /// item from that provider with a matching URL is replaced. The provisional number items.Count +
  /// 1 is overwritten by RefreshDisplayNames.
  /// </summary>
  internal void OnPartExtraDocumentReferencesAdded(
      object sender, Altium.SupplyChain.Views.ViewModels.PartExtraData.DocumentReferencesAddedEventArgs e) {
    foreach (var reference in e.DocumentReferences) {
      var matching = items.FirstOrDefault(refer => refer.IsExternal &&
                                                   string.Equals(refer.Source, e.ExternalDataProviderName, StringComparison.OrdinalIgnoreCase) &&
                                                   string.Equals(refer.Uri.AbsoluteUri, reference.Url, StringComparison.OrdinalIgnoreCase));

      if (matching != null) {
        items.Remove(matching);
      }
    }

    foreach (var reference in e.DocumentReferences) {
      var datasheetModel = new DatasheetItemViewModel(DatasheetTooltipHelper.GetDatasheetDisplayName(items.Count + 1,
                                       e.ExternalDataProviderName),
                                   new Uri(reference.Url),
                                   DatasheetTooltipHelper.GetTooltipBySource(e.ExternalDataProviderName),
                                   e.ExternalDataProviderName, exists: false, isExternal: true, isManufacturer: false);
      datasheetModel.SetChecked(true);
      datasheetModel.PropertyChanged += ItemChanged;
      items.Add(datasheetModel);
    }

    // Refresh reapplies any filter and sort set by AddManufacturerDatasheet before the names are
    // renumbered.
    Items.Refresh();
    RefreshDisplayNames();
  }

  /// <summary>
  /// Does nothing when modelInfo is null or has no source URL. Otherwise it inserts a checked
  /// manufacturer item at the front of the list. It then limits the view to items flagged as
  /// manufacturer, external, or by the third flag in the filter. Items built by GetItems pass false
  /// for the first two flags, so they stay visible only through the third.
  /// </summary>
  public void AddManufacturerDatasheet(Altium.Edp.SupplyChain.Contracts.Dto.ModelInfo modelInfo) {
    if (modelInfo == null || string.IsNullOrEmpty(modelInfo.DatasheetSourceUrl)) {
      return;
    }

    Application.Current.Dispatcher.Invoke(() => {
      var ihsMarkItViewModel = new DatasheetItemViewModel(DatasheetTooltipHelper.GetDatasheetDisplayName(0, modelInfo.SourcedBy),
                                   new Uri(modelInfo.DatasheetSourceUrl),
                                   DatasheetTooltipHelper.GetTooltipBySource(modelInfo.SourcedBy),
                                   modelInfo.SourcedBy, exists: false, isExternal: false, isManufacturer: true);
      ihsMarkItViewModel.SetChecked(true);
      ihsMarkItViewModel.PropertyChanged += ItemChanged;
      items.Insert(0, ihsMarkItViewModel);

      Items.Filter = item => item is DatasheetItemViewModel { IsManufacturer: true } or DatasheetItemViewModel { IsExternal: true }
                         or DatasheetItemViewModel { IsIhsMarkit: true };
      // Sort descriptions apply in order, so IsExternal only orders items whose IsManufacturer
      // values are equal. Descending order puts true before false.
      Items.SortDescriptions.Add(new(nameof(DatasheetItemViewModel.IsManufacturer), ListSortDirection.Descending));
      Items.SortDescriptions.Add(new(nameof(DatasheetItemViewModel.IsExternal), ListSortDirection.Descending));
      Items.SortDescriptions.Add(new(nameof(DatasheetItemViewModel.IsIhsMarkit), ListSortDirection.Descending));

      Items.Refresh();
      RefreshDisplayNames();
    });
  }

  /// <summary>
  /// Numbers items in the order the view presents them, after filtering and sorting. With three
  /// visible items, i ends at 4 and Count becomes 3. HasItems is raised too because it derives from
  /// Count.
  /// </summary>
  private void RefreshDisplayNames() {
    var i = 1;

    foreach (var item in Items) {
      if (item is DatasheetItemViewModel viewModel) {
        viewModel.SetDisplayName(DatasheetTooltipHelper.GetDatasheetDisplayName(i, viewModel.Source));
        i++;
      }
    }

    Count = i - 1;
    RaisePropertyChanged(nameof(Count));
    RaisePropertyChanged(nameof(HasItems));
  }
}
