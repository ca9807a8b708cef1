/*
 * Represents one part parameter as a checkable import row, pairing the supplier's name and value
 * with the component parameter it maps to, if any. A non-null OriginalParameter makes the row
 * mapped, so a checked row overwrites instead of adding. Optional extra and parametric data view
 * models mark the row as external or parametric, and that drives its sort weight.
 */
using Altium.Edp.SupplyChain.Contracts.Dto;
using Altium.SupplyChain.Views.ViewModels.PartExtraData;
using SingleComponentEditor.Model;
using SingleComponentEditor.Model.Parameters;
using SingleComponentEditor.Properties;
using System;

namespace SingleComponentEditor.ViewModel.PartSearch.ImportFromPartDialog
{
    public class ParameterItemViewModel : AspectItemBase
    {
        public ParameterItemViewModel(Parameter partParameter, ParameterModel originalParameter, string mappedName,
            ParameterBaseViewModel extraParameter = null, ParameterBaseViewModel parametricData = null)
        {
            Name = partParameter.GetName();
            Value = partParameter.GetValue();
            PartParameter = partParameter;
            OriginalParameter = originalParameter;
            MappedName = mappedName;
            ExtraParameter = extraParameter;
            ParametricData = parametricData;
            // The provider icon flag is switched off on the attached view models themselves, so
            // wrapping them here changes them.
            if (ExtraParameter != null)
                ExtraParameter.ShowExternalDataProviderIcon = false;
            if (ParametricData != null)
                ParametricData.ShowExternalDataProviderIcon = false;
        }

        /// <summary>
        /// Checked and mapped gives Overwrite, checked and unmapped gives Add, and unchecked gives
        /// null.
        /// </summary>
        public override ImportAspectItemAction? Action =>
            IsChecked ? IsMapped ? ImportAspectItemAction.Overwrite : ImportAspectItemAction.Add : (ImportAspectItemAction?)null;

        public string Name { get; }

        public string Value { get; }

        public Parameter PartParameter { get; }

        public ParameterModel OriginalParameter { get; }

        public string OriginalValue
        {
            get => OriginalParameter?.Value;
        }

        /// <summary>
        /// Settable so the mapping shown for the row can change after construction; the comparer
        /// uses it as the second tie-breaker.
        /// </summary>
        public string MappedName { get; set; }

        public ParameterBaseViewModel ExtraParameter { get; private set; }

        public ParameterBaseViewModel ParametricData { get; }

        public bool IsExternal => ExtraParameter != null;
        public bool IsParametric => ParametricData != null;

        /// <summary>
        /// Recomputed on each read, so it follows the current ExtraParameter.
        /// </summary>
        public int SourceSortWeight => ImportingParametersComparer.GetWeight(this);

        public bool IsMapped => OriginalParameter != null;

        public bool IsEmpty => String.IsNullOrEmpty(Value);

        public bool IsOriginalValueEmpty => String.IsNullOrEmpty(OriginalValue);

        public string Tooltip => GetTooltipText();

        private string GetTooltipText()
        {
            if (IsMapped)
            {
                // A mapped row with an empty current value has no tooltip; a mapped row with
                // current value "10k" shows the mapped text followed by "10k".
                return IsOriginalValueEmpty ? string.Empty : $"{Resources.ImportFromPartTooltipMapped} {OriginalValue}";
            }
            return Resources.ImportFromPartTooltipNotMapped;
        }

        /// <summary>
        /// Replaces the extra parameter after construction. IsExternal is raised too because it
        /// derives from ExtraParameter.
        /// </summary>
        public void SetForcedExtraParameter(ParameterBaseViewModel extraParameter)
        {
            ExtraParameter = extraParameter;
            RaisePropertyChanged(nameof(ExtraParameter));
            RaisePropertyChanged(nameof(IsExternal));
        }
    }
}
