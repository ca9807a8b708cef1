/*
 * Wraps an item parameter model as a read-only, predefined parameter row. Name and Value read
 * straight from the model, so they always reflect its current contents. Tooltip is derived from
 * Value, and a null or empty value yields no tooltip.
 */
using System;
using System.Collections.Generic;
using DevExpress.Mvvm;
using SingleComponentEditor.Model.Parameters;

namespace SingleComponentEditor.ViewModel
{
    /// <summary>
    /// The debugger shows each instance by its parameter name.
    /// </summary>
    [System.Diagnostics.DebuggerDisplay("{Name}")]
    class DynamicParameterViewModel : BindableBase, IParameterViewModel
    {
        private readonly ItemParameterModel model;

        public DynamicParameterViewModel(ItemParameterModel model)
        {
            this.model = model;
        }

        public string Name
        {
            get => model.Name;
            set => throw new NotImplementedException();
        }

        public string Value
        {
            get => model.Value;
            set => throw new NotImplementedException();
        }

        /// <summary>
        /// A null or empty value becomes null instead of an empty tooltip string.
        /// </summary>
        public string Tooltip => string.IsNullOrEmpty(Value) ? null : Value;

        public ParameterIconKind IconKind => ParameterIconKind.Dynamic;

        public bool IsReadOnly => true;
        public bool IsFromTemplate => false;
        public bool IsPredefined => true;
        public string Description { get; }
        public bool IsDictionary => false;
        public List<string> DictionaryItems { get; }
        public DelegateCommand ManageDictionariesCommand { get; }
        public bool IsDictionariesManagementVisible => false;
    }
}
