// Stand-in for the supply-chain views library's view models (Altium.SupplyChain.Views.ViewModels*): plain view models.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using Altium.Edp.SupplyChain.Contracts.Dto;
using Altium.Edp.SupplyChain.Contracts.PartProviders;
using Altium.SupplyChain.Views.Dto.SupplierParts;
using Altium.SupplyChain.Views.Services;
using Altium.SupplyChain.Views.ViewModels.PartExtraData;

namespace Altium.SupplyChain.Views.ViewModels
{
    public enum AttentionLevel
    {
        None,
        Info,
        Warn,
        Error
    }

    public enum RankMode
    {
        None,
        Choice
    }

    public class AttentionedValue
    {
        public AttentionedValue(string value, AttentionLevel level, string tooltip)
        {
            Value = value;
            Level = level;
            Tooltip = tooltip;
        }

        public string Value { get; }
        public AttentionLevel Level { get; }
        public string Tooltip { get; }
    }

    public class SupplyViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    public class LifecycleStatusViewModel : SupplyViewModelBase
    {
        private ObservableCollection<ProviderPartLifecycleInfo> lifecycles = new ObservableCollection<ProviderPartLifecycleInfo>();

        public LifecycleStatusViewModel(string name, AttentionLevel level, string tooltip)
        {
            Name = name;
            Level = level;
            Tooltip = tooltip;
        }

        public string Name { get; }
        public AttentionLevel Level { get; }
        public string Tooltip { get; }

        public ObservableCollection<ProviderPartLifecycleInfo> Lifecycles
        {
            get => lifecycles;
            set
            {
                lifecycles = value;
                OnPropertyChanged(nameof(Lifecycles));
            }
        }
    }

    public class ManufacturerPartViewModel : SupplyViewModelBase
    {
        private string datasheetUrl;
        private string datasheetToolTip;

        public ManufacturerPartViewModel(ICommandSender commandSender)
        {
            CommandSender = commandSender;
        }

        protected ICommandSender CommandSender { get; }
        public string ManufacturerName { get; set; }
        public string MPN { get; set; }
        public string Description { get; set; }
        public PartSourceType PartSourceType { get; set; }
        public string DetailsUrl { get; set; }
        public string UtmContent { get; set; }
        public string ProductPictureUrl { get; set; }
        public LifecycleStatusViewModel LifecycleStatus { get; set; }
        public int SolutionCount { get; set; }
        public double TotalStockValue { get; set; }
        public ExtraParametersViewModel Parameters { get; set; }
        public virtual bool IsSupplyInfoShown { get; set; }
        public virtual RankMode RankMode => RankMode.None;
        public virtual int Rank { get; set; }
        public virtual bool CanClearRank => false;
        protected virtual int SystemRank { get; set; }
        public virtual AttentionedValue DisplayPrice => new AttentionedValue(string.Empty, AttentionLevel.None, string.Empty);

        public string DatasheetUrl
        {
            get => datasheetUrl;
            set
            {
                datasheetUrl = value;
                OnPropertyChanged(nameof(DatasheetUrl));
            }
        }

        public string DatasheetToolTip
        {
            get => datasheetToolTip;
            set
            {
                datasheetToolTip = value;
                OnPropertyChanged(nameof(DatasheetToolTip));
            }
        }
    }

    public class ModelInfoViewModel : SupplyViewModelBase
    {
        public ModelInfoViewModel(string partId, string manufacturer, string partNumber, bool isImport)
        {
            PartId = partId;
            Manufacturer = manufacturer;
            PartNumber = partNumber;
            IsImport = isImport;
        }

        public string PartId { get; }
        public string Manufacturer { get; }
        public string PartNumber { get; }
        public bool IsImport { get; }
        public ModelInfo ModelInfo { get; private set; }

        public void SetModelInfo(ModelInfo modelInfo)
        {
            ModelInfo = modelInfo;
            OnPropertyChanged(nameof(ModelInfo));
        }
    }
}

namespace Altium.SupplyChain.Views.ViewModels.SupplierParts
{
    public class SupplierPartViewModel
    {
        public SupplierPartViewModel(SupplierPartPresentation presentation, ManufacturerPart part, PartSourceType sourceType)
        {
            Presentation = presentation;
            Part = part;
            SourceType = sourceType;
        }

        public SupplierPartPresentation Presentation { get; }
        public ManufacturerPart Part { get; }
        public PartSourceType SourceType { get; }
        public string SupplierName => Presentation?.SupplierName;
    }

    public class SupplierPartListViewModel
    {
        public SupplierPartListViewModel(IEnumerable<SupplierPartViewModel> supplierParts)
        {
            SupplierParts = new ObservableCollection<SupplierPartViewModel>(supplierParts);
        }

        public ObservableCollection<SupplierPartViewModel> SupplierParts { get; }
    }
}
