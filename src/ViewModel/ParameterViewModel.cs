/*
 * Wraps one ParameterModel as an editable grid row, passing reads through to the model and
 * checking every edit before writing it back. The Name setter validates through the model. The
 * Value setter stores text as-is for string parameters. For other types it parses the text with a
 * shared converter and stores both the numeric value and the converter's re-formatted text. After
 * an edit it raises change notifications and sends a messenger message for the Comment and
 * Description parameters. GetPropertyError runs the same parsing checks again so the grid can flag
 * bad values that are already stored.
 */
using System.Collections.Generic;
using System.Diagnostics;
using DevExpress.Mvvm;
using DevExpress.XtraEditors.DXErrorProvider;
using DXP;
using DXP.EDMS;
using SingleComponentEditor.Infrastructure.Helpers;
using SingleComponentEditor.Model.Parameters;
using SingleComponentEditor.ViewModel.Messages;
using DictionaryHelper = SingleComponentEditor.Model.Parameters.DictionaryHelper;

namespace SingleComponentEditor.ViewModel
{
    [DebuggerDisplay("{Name}")]
    class ParameterViewModel : BindableBase, IParameterViewModel, IDXDataErrorInfo
    {
        /// <summary>
        /// Created once and shared by every instance; both the Value setter and GetPropertyError
        /// use it to convert between text and numbers.
        /// </summary>
        private static IParameterValueConvertorFactory converter = EDP.Utils.CreateEDMS_ParameterValueConvertorFactory();

        private readonly IMessenger mvvmMessenger;
        private readonly ParameterModel model;

        public ParameterViewModel(IMessenger messenger, ParameterModel model)
        {
            this.mvvmMessenger = messenger;
            this.model = model;

            // Null when the model has no templated parameter.
            Description = model.TemplatedParameter?.GetDescription();
            // Passing false as the last argument keeps this DevExpress command off the WPF
            // CommandManager. Its CanExecute is only re-checked when RaiseCanExecuteChanged is
            // called.
            ManageDictionariesCommand = new DelegateCommand(ManageDictionaries, CanManageDictionaries, false);
        }

        public string Description { get; }

        public string Name
        {
            get => model.Name;
            set
            {
                if (value == Name)
                    return;

                // A rejected name leaves the model unchanged. Name is still raised below, so the
                // bound editor reads the old name back.
                if (model.IsNameValid(value, out string errorText))
                    model.Name = value;
                else
                    Dialogs.ShowError(errorText);

                RaisePropertyChanged("Name");
            }
        }

        public ParamType Type => model.Type;

        public bool IsDictionary => model.IsDictionary;

        public List<string> DictionaryItems => model.DictionaryItems;

        public DelegateCommand ManageDictionariesCommand { get; }

        /// <summary>
        /// Re-evaluated on every read. This class raises no change notification for it.
        /// </summary>
        public bool IsDictionariesManagementVisible
        {
            get => CanManageDictionaries();
        }

        public bool CanManageDictionaries()
        {
            return model.IsDictionary && model.CanManageDictionaries;
        }

        public string Value
        {
            get => model.Value;
            set
            {
                // Trimming happens before the equality check, so typing " 5 " over "5" changes
                // nothing. Null stays null.
                value = value?.Trim();
                if (value == Value)
                    return;

                // On an unknown type or a failed parse, the model keeps its old value. The
                // notifications at the end still fire, so the cell shows the stored text again.
                if (Type == ParamType.Unknown)
                {
                    Dialogs.ShowError("Unsupported parameter type");
                }
                else if (Type == ParamType.String)
                {
                    model.Value = value;
                }
                else
                {
                    double realValue = double.NaN;
                    // The parameter type is turned into a type GUID, which selects the unit rules
                    // the converter applies.
                    if (converter.TryParseDisplayValue(value, EDMSUtils.ParameterTypeToTypeGuid(Type), ref realValue))
                    {
                        UpdateRealAndDisplayValue(realValue);
                    }
                    else
                    {
                        Dialogs.ShowError($"\"{value}\" is not a valid value for {EDMSUtils.ParameterTypeToUnitName(Type)}.");
                    }
                }

                // Tooltip is derived from Value, so it must be refreshed as well.
                RaisePropertyChanged(nameof(Value));
                RaisePropertyChanged(nameof(Tooltip));
                NotifyParameterChanged(Name);
            }
        }

        public string Tooltip
        {
            get
            {
                // An empty value yields null instead of an empty string.
                if (!string.IsNullOrEmpty(Value)) return Value;
                return null;
            }
        }

        /// <summary>
        /// Stores the parsed number, then asks the converter to format that number back into text
        /// and stores that text. The display value therefore follows the converter's formatting
        /// rather than what was typed. displayValue starts empty, and model.Value receives whatever
        /// the converter leaves in it.
        /// </summary>
        private void UpdateRealAndDisplayValue(double realValue)
        {
            model.RealValue = realValue;
            string displayValue = string.Empty;
            converter.TryParseRealValue(realValue, EDMSUtils.ParameterTypeToTypeGuid(Type), ref displayValue);
            model.Value = displayValue;
        }

        private void NotifyParameterChanged(string parameterName)
        {
            // Only these two names send a message. Other parameters change silently as far as the
            // messenger is concerned.
            if (parameterName == "Comment" ||
                parameterName == "Description")
            {
                mvvmMessenger.Send(new ParameterChangedMessage(parameterName));
            }
        }

        public bool IsRequired => model.IsRequired;
        public bool IsReadOnly => model.IsReadOnly;
        public bool IsFromTemplate => model.IsFromTemplate;
        public bool IsPredefined => model.IsPredefined;

        /// <summary>
        /// Checks run in a fixed order and the first match wins. For example, a required, read-only
        /// dictionary parameter shows the Required icon.
        /// </summary>
        public ParameterIconKind IconKind
        {
            get
            {
                if (IsRequired)
                    return ParameterIconKind.Required;

                if (IsReadOnly)
                    return ParameterIconKind.Readonly;

                if (IsDictionary)
                    return ParameterIconKind.Dictionary;

                if (IsFromTemplate)
                    return ParameterIconKind.Template;

                return ParameterIconKind.Regular;
            }
        }

        /// <summary>
        /// Only the Value cell is validated. The checks run in order and the first failing rule
        /// sets the error text.
        /// </summary>
        public void GetPropertyError(string propertyName, ErrorInfo info)
        {
            if (propertyName != nameof(Value))
                return;

            if (Type == ParamType.Unknown)
            {
                info.ErrorText = "Unsupported type";
                return;
            }

            // Whitespace-only counts as empty here.
            if (IsRequired && string.IsNullOrWhiteSpace(Value))
            {
                info.ErrorText = "Required value";
                return;
            }

            // A numeric value stored earlier can still be rejected here, for example if it was
            // written by paste.
            if (Type != ParamType.String)
            {
                double realValue = double.NaN;
                if (!converter.TryParseDisplayValue(Value, EDMSUtils.ParameterTypeToTypeGuid(Type), ref realValue))
                {
                    info.ErrorText = "Invalid Value";
                    return;
                }
            }

            // The value must be valid for the dictionary of the required parameter's definition.
            // The exception is an empty value on an optional parameter, which passes. A required
            // empty value has already been caught by the check above.
            if (IsDictionary && !DictionaryHelper.ValidateValue(model.RequiredParameter?.GetDefinitionGUID(), Value) &&
                (!string.IsNullOrEmpty(Value) || IsRequired))
            {
                info.ErrorText = "Invalid Value";
                return;
            }
        }

        public void GetError(ErrorInfo info)
        {
        }

        private void ManageDictionaries()
        {
            DictionaryHelper.ManageDictionaries();
        }
    }
}
