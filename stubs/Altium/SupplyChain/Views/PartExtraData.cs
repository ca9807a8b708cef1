// Stand-in for the supply-chain views library's part extra data view models (Altium.SupplyChain.Views.ViewModels.PartExtraData):
// no extra data provider is connected here, so they hold the part's own parameters and catalog lifecycles.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Altium.Edp.SupplyChain.Contracts;
using Altium.Edp.SupplyChain.Contracts.Dto;
using Altium.Edp.SupplyChain.Contracts.Dto.ExtraData;

namespace Altium.SupplyChain.Views.ViewModels.PartExtraData
{
    public class DocumentReferenceViewModel
    {
        public string Name { get; set; }
        public string Url { get; set; }
    }

    public class DocumentReferencesAddedEventArgs : EventArgs
    {
        public IList<DocumentReferenceViewModel> DocumentReferences { get; set; } = new List<DocumentReferenceViewModel>();
        public string ExternalDataProviderName { get; set; }
        public string ExternalDataProviderIconUrl { get; set; }
        public string PartNumber { get; set; }
        public string Description { get; set; }
    }

    public class PartExtraParameterAddedEventArgs : EventArgs
    {
        public IList<ParameterBaseViewModel> ParametricData { get; set; } = new List<ParameterBaseViewModel>();
    }

    public class ParameterBaseViewModel : SupplyViewModelBase
    {
        public ParameterBaseViewModel(string name, string value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; }
        public string Value { get; }
        public bool IsExternal { get; set; }
        public string ExternalParameterId { get; set; }
        public string ExternalDataProviderName { get; set; }
        public string ExternalDataProviderIconUrl { get; set; }
        public string ExtraDataPropertyNullValue { get; set; }
        public string ExtraDataPropertyNotFoundTooltip { get; set; }
        public List<DocumentReferenceViewModel> DocumentReferences { get; set; } = new List<DocumentReferenceViewModel>();
        public bool ShowExternalDataProviderIcon { get; set; }
    }

    public class PartExtraDataViewModel : SupplyViewModelBase
    {
        private readonly string manufacturer;
        private readonly string partNumber;
        private List<ProviderPartLifecycleInfo> lifecycles = new List<ProviderPartLifecycleInfo>();

        public PartExtraDataViewModel(string manufacturer, string partNumber)
        {
            this.manufacturer = manufacturer;
            this.partNumber = partNumber;
        }

        public event EventHandler<DocumentReferencesAddedEventArgs> PartExtraDocumentReferencesAdded;
        public event EventHandler<PartExtraParameterAddedEventArgs> PartExtraParameterAdded;
        public event EventHandler ExtraDataRequested;
        public event EventHandler LifecyclesChanged;

        public IEnumerable<ProviderPartLifecycleInfo> Lifecycles => lifecycles;

        public void SetLifecycles(IEnumerable<ProviderPartLifecycleInfo> value)
        {
            lifecycles = value?.ToList() ?? new List<ProviderPartLifecycleInfo>();
            OnPropertyChanged(nameof(Lifecycles));
            LifecyclesChanged?.Invoke(this, EventArgs.Empty);
        }

        public Task InitializeLifecycles()
        {
            var part = PartsCatalog.Find(manufacturer, partNumber);
            if (part != null)
            {
                SetLifecycles(PartsCatalog.ToPart<AltiumManufacturerPart>(part, false, false, false).Lifecycles);
            }
            return Task.CompletedTask;
        }
    }

    public class ExtraParametersViewModel : SupplyViewModelBase
    {
        public ExtraParametersViewModel(string manufacturer, string partNumber, bool isImport = false)
        {
            IsImport = isImport;
            ExtraData = new PartExtraDataViewModel(manufacturer, partNumber);
        }

        public bool IsImport { get; }
        public PartExtraDataViewModel ExtraData { get; }
        public ObservableCollection<ParameterBaseViewModel> Parameters { get; } = new ObservableCollection<ParameterBaseViewModel>();

        public void AddParameters(IEnumerable<Parameter> parameters, IEnumerable<PartExtraParameter> extraParameters, IList<string> extraParameterIds)
        {
            foreach (var parameter in parameters ?? Enumerable.Empty<Parameter>())
            {
                Parameters.Add(new ParameterBaseViewModel(parameter.Name, parameter.ValueText + parameter.ValueUnit));
            }
            foreach (var extra in (extraParameters ?? Enumerable.Empty<PartExtraParameter>()).Where(e => extraParameterIds == null || extraParameterIds.Contains(e.ParameterMetadata?.Id)))
            {
                Parameters.Add(new ParameterBaseViewModel(extra.ParameterMetadata?.Name, extra.Value) { IsExternal = true, ExternalParameterId = extra.ParameterMetadata?.Id });
            }
        }

        /// <summary>
        /// This stub never prefetches extra parameters. Only the given parameters are added, since
        /// no extra data provider is connected here.
        /// </summary>
        public Task InitParametersWithPrefetchExtraAsync(IEnumerable<Parameter> parameters)
        {
            AddParameters(parameters, null, null);
            return Task.CompletedTask;
        }
    }
}
