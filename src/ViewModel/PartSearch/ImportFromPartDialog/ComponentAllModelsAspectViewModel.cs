/*
 * Builds one checkable import item per incoming model, covering every model kind found among them.
 * The constructor first fills ModelKindIsEnabled from harness-wiring conflicts. It then keeps the
 * component's existing choices of those kinds and tests them against template defaults. GetItems
 * and SetUpItem read all three results to set each item's existing, enabled and checked state, and
 * item changes are forwarded as IsAllSelected changes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using Altium.Controls.Wpf;
using Altium.Controls.Wpf.Dialogs;
using Altium.Edp.SupplyChain.Contracts.Dto;
using ComponentLib;
using DevExpress.Mvvm.Native;
using SingleComponentEditor.Infrastructure.Helpers;
using SingleComponentEditor.Model;
using SingleComponentEditor.Model.ModelChoices;

namespace SingleComponentEditor.ViewModel.PartSearch.ImportFromPartDialog;

internal class ComponentAllModelsAspectViewModel : ViewModelBase {
  private readonly List<ModelChoiceModel> originalModels;
  private readonly bool hasModelFromTemplate;

  /// <summary>
  /// Order matters here. SetUpItem reads ModelKindIsEnabled, originalModels and
  /// hasModelFromTemplate, so all three must be set before GetItems. CheckHasModelFromTemplate also
  /// reads originalModels, so that list must be assigned first.
  /// </summary>
  public ComponentAllModelsAspectViewModel(ComponentModel originalComponent, List<ModelInfo> models) {
    var kinds = models.Select(model => ModelHelper.GetModelKind(model.Revision.GetContentTypeGUID()))
    .ToHashSet();

    SetEnabled(originalComponent, kinds);

    originalModels = originalComponent.ModelChoices.Where(x => kinds.Any(kind => x.ModelKind == kind))
    .ToList();
    hasModelFromTemplate = CheckHasModelFromTemplate(originalComponent);

    Items = GetItems(models);
    IsExpanded = Items.Any(x => x.IsChecked);
  }

  private void SetEnabled(ComponentModel originalComponent, HashSet<string> modelKinds) {
    var harnessWiringIncompatibleTypes = new List<string> { "SCHLIB", "PCBLIB", "SIM", "HarnessLayout" };

    var originalModelKinds = originalComponent.ModelChoices
    .Where(mc => mc.ModelLink != null)
    .Select(mc => mc.ModelKind)
    .ToArray();

    // Only the five listed kinds get an entry, and SetUpItem treats any other kind as enabled. For
    // example, if the component already links a HarnessWiring model, an incoming SCHLIB gets
    // false. An incoming HarnessWiring gets true unless a linked SCHLIB, PCBLIB, SIM or
    // HarnessLayout choice exists.
    foreach (var kind in modelKinds) {
      if (harnessWiringIncompatibleTypes.Contains(kind, StringComparer.OrdinalIgnoreCase)) {
        ModelKindIsEnabled[kind] = !originalModelKinds.Contains("HarnessWiring", StringComparer.OrdinalIgnoreCase);
      } else if (string.Equals(kind, "HarnessWiring", StringComparison.OrdinalIgnoreCase)) {
        ModelKindIsEnabled[kind] = !originalModelKinds.Any(omk => harnessWiringIncompatibleTypes.Contains(omk, StringComparer.OrdinalIgnoreCase));
      }
    }
  }

  private bool CheckHasModelFromTemplate(ComponentModel originalComponent) {
    if (!originalComponent.HasTemplate) {
      return false;
    }

    // Collects the item GUIDs of the kept choices' links, skipping null links and empty GUIDs. The
    // loop returns true on the first template model link whose default value equals one of them.
    var defaultModelValues = originalModels.Select(originalModel => originalModel.ModelLink?.GetItemGUID())
    .Where(modelGuid => !string.IsNullOrEmpty(modelGuid))
    .ToList();

    var modelLinks = IComponentTemplateHelper.GetModelLinks(originalComponent.Template);

    for (var i = 0; i < modelLinks.GetCount(); i++) {
      var defaultValue = IComponentTemplateModelLinkListHelper.Get(modelLinks, i).GetDefaultValue();

      if (defaultModelValues.Contains(defaultValue)) {
        return true;
      }
    }

    return false;
  }

  public ObservableCollection<ModelItemViewModel> Items { get; }
  public bool HasItems => Items.Any();
  public int Count => Items.Count();

  public bool? IsAllSelected {
    get { return Items.GetThreeStateValue(); }
    // A null value unchecks every item, because GetValueOrDefault turns it into false.
    set { Items.ForEach(viewModel => viewModel.SetChecked(value.GetValueOrDefault())); }
  }

  public bool IsExpanded { get; set; }
  public bool IsEnabled { get; set; } = true;
  public Dictionary<string, bool> ModelKindIsEnabled { get; set; } = new();

  private ObservableCollection<ModelItemViewModel> GetItems(List<ModelInfo> models) {
    var items = new ObservableCollection<ModelItemViewModel>();

    foreach (var model in models) {
      // For the first content-type GUID, any kept SCHLIB choice marks the item as existing. For
      // other types, the item exists only when a kept choice's revision has the same item GUID.
      var isExisting = model.Revision.GetContentTypeGUID() == "CB22DA24-E317-11DF-B822-12313F0024A2"
                       ? originalModels.Any(x => x.ModelKind == "SCHLIB")
                       : originalModels.Any(x => x.Revision?.GetItemGUID() == model.Revision.GetItemGUID());

      var item = new ModelItemViewModel(model, isExisting);
      SetUpItem(item);

      items.Add(item);
      item.PropertyChanged += ItemChanged;
    }

    return items;
  }

  private void SetUpItem(ModelItemViewModel item) {
    // A kind with no entry in the map falls through to the switch. A false entry disables and
    // unchecks the item and stops there.
    if (ModelKindIsEnabled.TryGetValue(ModelHelper.GetModelKind(item.ContentTypeGuid), out var enabled)) {
      if (!enabled) {
        item.IsEnabled = false;
        item.SetChecked(false);
        return;
      }
    }

    // Content types other than these three keep the checked state the item was constructed with.
    switch (item.Model.Revision.GetContentTypeGUID()) {
      case "CB22DA24-E317-11DF-B822-12313F0024A2":
        item.SetChecked(!originalModels.Any());
        break;
      case "CB09A478-E317-11DF-B822-12313F0024A2":
        item.SetChecked(!item.Exists && !hasModelFromTemplate);
        break;
      case "CB8A2ED6-E317-11DF-B822-12313F0024A2":
        item.SetChecked(!item.Exists);
        break;
    }
  }

  /// <summary>
  /// Any property change on any item, not only a change to its checked state, makes bindings
  /// re-read IsAllSelected.
  /// </summary>
  private void ItemChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e) {
    RaisePropertyChanged(nameof(IsAllSelected));
  }
}
