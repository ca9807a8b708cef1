/*
 * Presents two parameter models as one editable link row. Name reads and writes the description
 * model's value, and Value reads and writes the URL model's value. Each setter ignores an
 * unchanged value before raising change notifications. NavigateToUrl opens absolute URIs through a
 * process start and shows an error for relative ones.
 */
using System;
using System.Diagnostics;
using System.Windows.Navigation;
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using SingleComponentEditor.Infrastructure.Helpers;
using SingleComponentEditor.Model.Parameters;
using ProcessHelper = DXP.ProcessHelper;
using System.Collections.Generic;

namespace SingleComponentEditor.ViewModel
{
    // Parameter of type 'Component Link'
    class ComponentLinkViewModel : ViewModelBase, IParameterViewModel
    {
        private readonly IMessenger mvvmMessenger;

        private ParameterModel modelDescription;
        private ParameterModel modelUrl;

        
        public ComponentLinkViewModel(IMessenger messenger, ParameterModel modelDescription, ParameterModel modelUrl)
        {
            mvvmMessenger = messenger;
            this.modelDescription = modelDescription;
            this.modelUrl = modelUrl;
        }
                
        public string Name
        {
            get { return modelDescription.Value; }
            set
            {
                // Uses ordinal string equality, so assigning identical text raises no
                // notification.
                if (value == Name)
                    return;
                modelDescription.Value = value;
                RaisePropertyChanged("Name");
            }
        }

        public string Value
        {
            get { return modelUrl.Value; }
            set
            {
                if (value == Value)
                    return;
                modelUrl.Value = value;
                RaisePropertyChanged("Value");
                // Tooltip is computed from Value, so bindings to it must be notified separately
                // whenever the URL changes.
                RaisePropertyChanged("Tooltip");
            }
        }

        /// <summary>
        /// A null or empty URL yields null rather than an empty string.
        /// </summary>
        public string Tooltip => string.IsNullOrEmpty(Value) ? null : Value;

        public ParameterIconKind IconKind => ParameterIconKind.ComponentLink;

        public bool IsReadOnly => false;
        public bool IsFromTemplate => false;
        public bool IsPredefined => false;
        public string Description { get; }
        public string DescriptionParameterName => modelDescription.Name;
        public string UrlParameterName => modelUrl.Name;
        public bool IsDictionary => false;
        public List<string> DictionaryItems { get; }
        public DelegateCommand ManageDictionariesCommand { get; }
        public bool IsDictionariesManagementVisible => false;
        
        [Command]
        public void NavigateToUrl(RequestNavigateEventArgs e)
        {
            // A relative URI such as "docs/sheet.pdf" stops here with an error dialog. Only
            // absolute URIs are passed on to ProcessHelper.
            if (!e.Uri.IsAbsoluteUri)
            {
                Dialogs.ShowError("Invalid URL format");
                return;
            }

            ProcessHelper.SafeStartProcess(new ProcessStartInfo(e.Uri.AbsoluteUri));
        }
    }
}
