/*
 * Shows a datasheet model as a read-only parameter row. Name is the caption, and Value is a
 * display string built from caption, extension and size. Name's setter writes the caption through
 * to the model and raises changes for both Name and Value, because Value is built from the
 * caption. NavigateToUrl opens the document and turns any exception into an error dialog.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Navigation;
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using SingleComponentEditor.Infrastructure.Helpers;
using SingleComponentEditor.Model.ModelChoices;

namespace SingleComponentEditor.ViewModel
{
    // Parameter of type 'Datasheet'
    class DatasheetViewModel : ViewModelBase, IParameterViewModel
    {
        private readonly IMessenger mvvmMessenger;
        private readonly DatasheetModel model;

        public DatasheetViewModel(IMessenger messenger, DatasheetModel model)
        {
            mvvmMessenger = messenger;
            this.model = model;
        }

        public string Name
        {
            get => FileCaption;
            set
            {
                if (FileCaption == value)
                    return;
                FileCaption = value;
                // Value is derived from the caption, so both properties are announced together.
                RaisePropertiesChanged("Name", "Value");
            }
        }

        public string Value
        {
            // Composed on every read. For example, caption "LM317", file name "lm317.pdf" and size
            // "1.2 MB" give "LM317 (pdf, 1.2 MB)".
            get => $"{FileCaption} ({FileExtension}, {FileSize})";
            // Assignments are discarded, so a two-way binding can write here without changing
            // anything.
            set { /* no-op */ }
        }

        public string Tooltip => Value;

        public bool IsReadOnly => true;
        public bool IsFromTemplate => false;
        public bool IsPredefined => false;
        public string Description { get; }

        public ParameterIconKind IconKind => ParameterIconKind.Datasheet;
        public bool IsDictionary => false;
        public List<string> DictionaryItems { get; }
        public DelegateCommand ManageDictionariesCommand { get; }
        public bool IsDictionariesManagementVisible => false;


        internal DatasheetModel DatasheetModel => model;
        internal string VaultGuid => model.VaultGuid;
        internal string ItemGuid => model.ItemGuid;
        internal string FileSize => model.Size;
        internal string FileHash => model.Hash;
        internal string FileName => model.FileName;

        internal string FileCaption
        {
            get => model.Caption;
            set => model.Caption = value;
        }

        internal string FileExtension
        {
            get
            {
                // A null file name is treated as empty, which gives an empty extension.
                // Path.GetExtension keeps only the last extension with its dot, and the dot is
                // then trimmed, so "a.tar.gz" gives "gz".
                var extension = Path.GetExtension(FileName ?? string.Empty).TrimStart('.');
                return extension;
            }
        }

        [Command]
        public void NavigateToUrl(RequestNavigateEventArgs e)
        {
            try
            {
                model.OpenDocument();
            }
            catch (Exception ex)
            {
                // Only the exception message is shown; the exception is not rethrown to the
                // caller.
                Dialogs.ShowError(ex.Message);
            }
        }

        /// <summary>
        /// Returns the same composed text as Value, so anything that formats the object shows the
        /// row's display string.
        /// </summary>
        public override string ToString()
        {
            return Value;
        }
    }
}
