/*
 * Builds the rows of the import-from-part parameter list and decides which rows start checked.
 * Each row pairs an incoming value (part name, description, supplier parameters, and optional
 * parametric or extra data) with the component's existing parameter. ReloadParameters calls
 * GetParametersItems, which creates each row through GetParametersItem and SetUpItem, then stores
 * a sorted full list and a mapped-only list. OnlyMatching switches Items between those two lists.
 * Reloads pass the previous full list back in, so rows the user checked by hand keep that state.
 * Each row's PropertyChanged raises IsAllSelected, and handlers are detached from old rows before
 * new ones are attached.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using DevExpress.Mvvm.Native;
using global::Altium.Controls.Wpf;
using global::Altium.Controls.Wpf.Dialogs;
using global::Altium.Edp.SupplyChain.Contracts.Dto;
using global::Altium.SupplyChain.Views.Properties;
using global::Altium.SupplyChain.Views.ViewModels.PartExtraData;
using SingleComponentEditor.Model;
using SingleComponentEditor.Model.Parameters;
using SingleComponentEditor.Infrastructure.Helpers;

namespace SingleComponentEditor.ViewModel.PartSearch.ImportFromPartDialog;

internal class ComponentParametersAspectViewModel : ViewModelBase
{
    private readonly ComponentModel originalComponent;

    private readonly AltiumManufacturerPart partDetails;

    /// <summary>
    /// Holds whichever of allParameters or mappedParameters the OnlyMatching setting selects; every
    /// assignment in this class picks one of the two.
    /// </summary>
    private ObservableCollection<ParameterItemViewModel> items;

    private ObservableCollection<ParameterItemViewModel> allParameters;

    private ObservableCollection<ParameterItemViewModel> mappedParameters;

    private bool onlyMatching;

    /// <summary>
    /// Null until FixUnmappedParameters runs; GetParametersItem consults it only when a parameter's
    /// import name matches no component parameter.
    /// </summary>
    private List<ParameterMappingData> fixedParameterMappings;

    private bool? isOnlyMatchingAvailable;

    /// <summary>
    /// gets Whenever template exists for the original component. 
    /// </summary>
    public bool OriginalTemplateExists => originalComponent.HasTemplate;

    public ObservableCollection<ParameterItemViewModel> Items
    {
        get
        {
            return items;
        }
        set
        {
            // Also raises a change for Count, because Count is computed from the current Items
            // collection.
            SetAndNotifyChangedProperties(ref items, value, "Count");
        }
    }

    public int Count => Items.Count;

    public bool HasItems => Items.Any();

    /// <summary>
    /// The getter asks the helper for a three-state value over the visible rows; the setter checks
    /// or unchecks every visible row, and a null value is treated as false.
    /// </summary>
    public bool? IsAllSelected
    {
        get
        {
            return AspectItemHelper.GetThreeStateValue(Items);
        }
        set
        {
            Items.ForEach(delegate (ParameterItemViewModel viewModel)
            {
                viewModel.SetChecked(value.GetValueOrDefault());
            });
        }
    }

    /// <summary>
    /// The vault feature check runs on first read and its result is cached in
    /// isOnlyMatchingAvailable, so later reads skip the call.
    /// </summary>
    public bool IsOnlyMatchingAvailable =>
        isOnlyMatchingAvailable ??
        (isOnlyMatchingAvailable = DXP.Utils.IsFeatureAllowed(originalComponent.Vault, "Altium_AFS_Component_Templates")).Value;

    public bool OnlyMatching
    {
        get
        {
            return onlyMatching;
        }
        set
        {
            Items = (value ? mappedParameters : allParameters);
            // Switching to matching-only unchecks every unmapped row so hidden rows do not stay
            // checked; switching back to the full list does not re-check them.
            if (value)
            {
                allParameters.ForEach(delegate (ParameterItemViewModel x)
                {
                    if (!x.IsMapped)
                    {
                        x.SetChecked(isChecked: false);
                    }
                });
            }
            // Items and IsAllSelected are notified too, since both depend on which list is shown.
            SetAndNotifyChangedProperties(ref onlyMatching, value, "Items", "IsAllSelected");
        }
    }

    public ParameterItemViewModel NameParameter { get; set; }

    public ParameterItemViewModel DescriptionParameter { get; set; }

    public ComponentParametersAspectViewModel(ComponentModel originalComponent, AltiumManufacturerPart partDetails)
    {
        this.partDetails = partDetails;
        this.originalComponent = originalComponent;
        // ReloadParameters must run first because the OnlyMatching setter reads allParameters;
        // setting it to false then points Items at the full list.
        ReloadParameters();
        OnlyMatching = false;
    }

    private void ReloadParameters(IList<ParameterItemViewModel> currentParameters = null, IEnumerable<ParameterBaseViewModel> extraParameters = null, IEnumerable<ParameterBaseViewModel> parametricData = null)
    {
        // An unreleased component counts as new, which selects the default checking rules used in
        // SetUpItem.
        bool newComponent = !originalComponent.IsComponentReleased;
        // Detaches handlers from the previous rows so discarded rows no longer raise
        // IsAllSelected; both lists are null on the first call.
        allParameters?.ForEach(delegate (ParameterItemViewModel viewModel)
        {
            viewModel.PropertyChanged -= ItemPropertyChanged;
        });
        mappedParameters?.ForEach(delegate (ParameterItemViewModel viewModel)
        {
            viewModel.PropertyChanged -= ItemPropertyChanged;
        });
        List<ParameterItemViewModel> parametersItems = GetParametersItems(newComponent, currentParameters, extraParameters, parametricData);
        parametersItems.ForEach(delegate (ParameterItemViewModel viewModel)
        {
            viewModel.PropertyChanged += ItemPropertyChanged;
        });
        // The full list is sorted by the comparer, while the mapped list keeps creation order and
        // holds only IsMapped rows. Both share the same row instances, so a check made in one view
        // shows in the other.
        allParameters = new ObservableCollection<ParameterItemViewModel>(parametersItems.OrderBy((ParameterItemViewModel viewModel) => viewModel, new ImportingParametersComparer()));
        mappedParameters = new ObservableCollection<ParameterItemViewModel>(parametersItems.Where((ParameterItemViewModel viewModel) => viewModel.IsMapped));
    }

    private ParameterItemViewModel GetNameParameter(AltiumManufacturerPart part, ComponentModel originalComponent)
    {
        return new ParameterItemViewModel(new Parameter("Name", part.PartNumber), originalComponent.CommentParameter, "Name");
    }

    private ParameterItemViewModel GetDescriptionParameter()
    {
        return new ParameterItemViewModel(new Parameter("Description", partDetails.Description), originalComponent.DescriptionParameter, "Description");
    }

    private List<ParameterItemViewModel> GetParametersItems(bool isNew, IList<ParameterItemViewModel> currentParameters = null, IEnumerable<ParameterBaseViewModel> extraParameters = null, IEnumerable<ParameterBaseViewModel> parametricData = null)
    {
        // Keyed by parameter name; two component parameters with the same name make ToDictionary
        // throw.
        Dictionary<string, ParameterModel> originalParameters = (from model in originalComponent.Parameters
                                                                 select model).ToDictionary((ParameterModel model) => model.Name);
        List<ParameterItemViewModel> list = new List<ParameterItemViewModel>();
        // Name and Description rows are rebuilt on every reload and sit at the head of the list
        // before sorting.
        NameParameter = GetNameParameter(partDetails, originalComponent);
        DescriptionParameter = GetDescriptionParameter();
        list.Add(NameParameter);
        list.Add(DescriptionParameter);
        // Parametric rows come first, then extra rows, then supplier parameters; the duplicate
        // pass below depends on this order.
        if (parametricData != null && parametricData.Any())
        {
            foreach (ParameterBaseViewModel dataParameter in parametricData)
            {
                Parameter parameter = new Parameter(dataParameter.Name, dataParameter.Value);
                ParameterItemViewModel item = GetParametersItem(isNew, currentParameters, originalParameters, parameter, null, dataParameter);
                list.Add(item);
            }
        }

        if (extraParameters != null && extraParameters.Any())
        {
            foreach (ParameterBaseViewModel extraParameter in extraParameters)
            {
                Parameter parameter = new Parameter(extraParameter.Name, extraParameter.Value);
                ParameterItemViewModel item = GetParametersItem(isNew, currentParameters, originalParameters, parameter, extraParameter);
                list.Add(item);
            }
        }

        // For a new component without a template, supplying any parametric or extra data unchecks
        // every supplier parameter, overriding SetUpItem, including a manual choice restored
        // there. Example: new, no template, one extra parameter gives all partDetails parameters
        // unchecked.
        bool uncheckPartParameters = isNew && !originalComponent.HasTemplate && (parametricData != null && parametricData.Any() || (extraParameters != null && extraParameters.Any()));
        foreach (Parameter parameter in partDetails.Parameters)
        {
            ParameterItemViewModel parametersItem = GetParametersItem(isNew, currentParameters, originalParameters, parameter);
            if (uncheckPartParameters)
            {
                parametersItem.SetChecked(isChecked: false);
            }

            list.Add(parametersItem);
        }

        if ((parametricData != null && parametricData.Any()) || (extraParameters != null && extraParameters.Any()))
        {
            // For each row with IsExternal set, any later checked row with the same name
            // (case-insensitive) is unchecked and the external row checked instead. Example:
            // external "Voltage" at index 2 and checked "voltage" at index 5 leave index 2 checked
            // and 5 unchecked. The last row is skipped because nothing follows it.
            for (int i = 0; i + 1 < list.Count; i++)
            {
                ParameterItemViewModel externalItem = list[i];
                if (!externalItem.IsExternal)
                {
                    continue;
                }

                for (int j = i + 1; j < list.Count; j++)
                {
                    ParameterItemViewModel otherItem = list[j];
                    if (string.Equals(externalItem.Name, otherItem.Name, StringComparison.OrdinalIgnoreCase) && otherItem.IsChecked)
                    {
                        externalItem.SetChecked(isChecked: true);
                        otherItem.SetChecked(isChecked: false);
                    }
                }
            }
        }

        // A manual choice from the previous list wins, with HasValue passed as the second
        // argument. Otherwise the row is checked only when the component's current value is empty;
        // for example, an empty component description gives a checked Description row.
        bool? nameManualChecked = GetManualCheckedValue(currentParameters, NameParameter.MappedName);
        bool? descriptionManualChecked = GetManualCheckedValue(currentParameters, DescriptionParameter.MappedName);
        NameParameter.SetChecked(nameManualChecked ?? string.IsNullOrEmpty(NameParameter.OriginalValue), nameManualChecked.HasValue);
        DescriptionParameter.SetChecked(descriptionManualChecked ?? string.IsNullOrEmpty(DescriptionParameter.OriginalValue), descriptionManualChecked.HasValue);
        return list;
    }

    private ParameterItemViewModel GetParametersItem(bool isNew, IList<ParameterItemViewModel> currentParameters, Dictionary<string, ParameterModel> originalParameters, Parameter parameter, ParameterBaseViewModel extraParameter = null, ParameterBaseViewModel parametricData = null)
    {
        // Import preferences are found by the helper-derived name. They may supply a different
        // target name or exclude the parameter; without preferences the parameter's own name is
        // used and nothing is excluded.
        string name = PartParameterHelper.GetName(parameter);
        SCH.ISupplierImportParameterPref importPreferences = SCH.ISupplierManagerHelper.FindImportParameterPreferences(SupplierHelper.SupplierManager, name);
        string importName = importPreferences?.Get_ImportName() ?? parameter.Name;
        bool isExcluded = importPreferences?.Get_Exclude() ?? false;
        // When no component parameter has the import name, a fixed mapping whose row name matches
        // exactly supplies a template parameter name to try. If neither lookup matches,
        // originalParameter stays null.
        if (!originalParameters.TryGetValue(importName, out var originalParameter))
        {
            ParameterMappingData parameterMappingData = fixedParameterMappings?.FirstOrDefault((ParameterMappingData par) => string.Equals(par.ParameterItem.Name, name, StringComparison.Ordinal));
            if (parameterMappingData != null)
            {
                originalParameters.TryGetValue(parameterMappingData.TemplateParameter, out originalParameter);
            }
        }

        ParameterItemViewModel item = new ParameterItemViewModel(parameter, originalParameter, importName, extraParameter, parametricData);
        // The previous row is matched by mapped name, so a manual choice survives the reload.
        ParameterItemViewModel prevExistingItem = currentParameters?.FirstOrDefault((ParameterItemViewModel par) => string.Equals(par.MappedName, item.MappedName));
        SetUpItem(item, isExcluded, isNew, prevExistingItem);
        return item;
    }

    /// <summary>
    /// Returns the previous checked state only when that row was checked by hand; returns null when
    /// there is no list, no matching row, or no manual choice.
    /// </summary>
    private bool? GetManualCheckedValue(IList<ParameterItemViewModel> currentParameters, string parameterName)
    {
        ParameterItemViewModel currentParameter = currentParameters?.FirstOrDefault((ParameterItemViewModel par) => string.Equals(par.MappedName, parameterName));
        if (currentParameter != null && currentParameter.IsManuallyChecked)
        {
            return currentParameter.IsChecked;
        }

        return null;
    }

    private void SetUpItem(ParameterItemViewModel item, bool isExcludedInImportPreferences, bool isNewComponent, ParameterItemViewModel prevExistingItem = null)
    {
        // A manual choice on the matching previous row overrides every default rule below.
        if (prevExistingItem != null && prevExistingItem.IsManuallyChecked)
        {
            item.SetChecked(prevExistingItem.IsChecked, true);
        }
        else if (isNewComponent)
        {
            if (originalComponent.HasTemplate)
            {
                // A new component with a template checks a row only if it is mapped, not excluded,
                // and its value differs from the component's current value.
                bool isChecked = item.IsMapped && !isExcludedInImportPreferences && item.Value != item.OriginalValue;
                item.SetChecked(isChecked);
            }
            else
            {
                // A new component without a template starts with every row checked.
                item.SetChecked(isChecked: true);
            }
        }
        else if (originalComponent.HasTemplate)
        {
            // A released component with a template adds one condition: the row has no existing
            // parameter or that parameter comes from the template.
            bool isChecked = item.IsMapped && !isExcludedInImportPreferences && (item.OriginalParameter == null || item.OriginalParameter.IsFromTemplate) && item.Value != item.OriginalValue;
            item.SetChecked(isChecked);
        }
        else
        {
            // A released component without a template checks rows whose current value is empty or
            // that are unmapped. Example: a mapped row "10k" over an empty value is checked.
            item.SetChecked(item.IsOriginalValueEmpty || !item.IsMapped);
        }
    }

    /// <summary>
    /// Records the mapped names of checked rows in the visible Items only, keyed by the component
    /// type GUID; rows hidden by the filter are not saved.
    /// </summary>
    public void SaveOptions()
    {
        List<string> lastCheckedParameters = (from x in Items.Where((ParameterItemViewModel x) => x.IsChecked)
                                              select x.MappedName).ToList();
        ImprortFromPartOptionsManager.SaveLastCheckedParameters(originalComponent.ComponentTypeGuid, lastCheckedParameters);
    }

    /// <summary>
    /// Fix unmapped parameter section.
    /// If currently selected mapping of original and supplier parameter is not presented in the template, it may not be
    /// selected after opening the import dialog.
    /// For each such a parameter incorrectly mapping is replaced with supplier parameter - original parameter from component.
    /// </summary>
    public void FixUnmappedParameters(List<ParameterMappingData> parameterMappings)
    {
        // Reloads with the current full list so manual choices carry over. No parametric or extra
        // data are passed, so rows built from them are not rebuilt. Items is then re-pointed
        // because both lists were replaced.
        fixedParameterMappings = parameterMappings;
        ReloadParameters(allParameters);
        Items = (OnlyMatching ? mappedParameters : allParameters);
        OnPropertyChanged("Items");
    }

    public void AddExtraParameters(IEnumerable<ParameterBaseViewModel> extraParameters = null, IEnumerable<ParameterBaseViewModel> parametricData = null)
    {
        // Each call rebuilds the list from the given data alone. Extra rows from an earlier call
        // are kept only if passed again.
        ReloadParameters(allParameters, extraParameters, parametricData);
        Items = (OnlyMatching ? mappedParameters : allParameters);
        OnPropertyChanged("Items");
    }

    /// <summary>
    /// Gives the Name and Description rows a forced external value taken from the event's part
    /// number and description; the list is not reloaded.
    /// </summary>
    public void OnNameDescriptionChanged(object o, DocumentReferencesAddedEventArgs e)
    {
        ParameterBaseViewModel nameExtraParameter = GetExtraParameter(NameParameter.Name, e.PartNumber, e);
        NameParameter.SetForcedExtraParameter(nameExtraParameter);
        ParameterBaseViewModel descriptionExtraParameter = GetExtraParameter(DescriptionParameter.Name, e.Description, e);
        DescriptionParameter.SetForcedExtraParameter(descriptionExtraParameter);
    }

    private ParameterBaseViewModel GetExtraParameter(string name, string value, DocumentReferencesAddedEventArgs e)
    {
        // The built parameter is marked external, with an empty external id, no document
        // references, the provider icon hidden, and a not-found tooltip formatted with the
        // provider name.
        return new ParameterBaseViewModel(name, value)
        {
            IsExternal = true,
            ExternalParameterId = string.Empty,
            ExternalDataProviderName = e.ExternalDataProviderName,
            ExternalDataProviderIconUrl = e.ExternalDataProviderIconUrl,
            ExtraDataPropertyNullValue = Strings.ExtraDataPropertyNullValue,
            ExtraDataPropertyNotFoundTooltip = string.Format(Strings.ExtraDataPropertyNotFound, e.ExternalDataProviderName),
            DocumentReferences = new List<DocumentReferenceViewModel>(),
            ShowExternalDataProviderIcon = false
        };
    }

    /// <summary>
    /// Any property change on any row re-raises IsAllSelected, even a change unrelated to checking.
    /// </summary>
    private void ItemPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        RaisePropertyChanged("IsAllSelected");
    }
}
