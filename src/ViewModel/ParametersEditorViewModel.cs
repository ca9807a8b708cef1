/*
 * Builds and edits the parameter grid of one component from a ComponentModel. Reload rebuilds the
 * rows. It keeps Comment and Description in their own properties and pairs indexed link
 * description/URL parameters into single link rows. Datasheets are appended, and item parameters
 * are added later at idle priority. Reload must run before any command, because Parameters is only
 * created there. The add, remove, paste and drag/drop handlers change both the Parameters
 * collection and the model. They send messenger messages when the document tree changes and to
 * return focus to the editor. The grid writes the selection into SelectedParameters and
 * SelectedParameterCells, and those drive the remove and paste commands.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using Altium.Controls.Wpf;
using Altium.Edp.PartSearch.Interfaces;
using Altium.Edp.SupplyChain.Contracts;
using Altium.SupplyChain.Views.Part;
using DevExpress.Mvvm;
using DevExpress.Xpf.Grid;
using DevExpress.XtraEditors.DXErrorProvider;
using DXP;
using DXP.EDMS;
using DXP.Event;
using DXP.Filters;
using DXP.WebClient.UI.Deprecated;
using SingleComponentEditor.Infrastructure.Helpers;
using SingleComponentEditor.Model;
using SingleComponentEditor.Model.ModelChoices;
using SingleComponentEditor.Model.Parameters;
using SingleComponentEditor.ViewModel.Common;
using SingleComponentEditor.ViewModel.Messages;
using DialogResult = System.Windows.Forms.DialogResult;
using OpenFileDialog = System.Windows.Forms.OpenFileDialog;
using Path = System.IO.Path;

namespace SingleComponentEditor.ViewModel
{
    class ParametersEditorViewModel : BindableBase
    {
        public ObservableCollectionEx<IParameterViewModel> Parameters { get; private set; }
        /// <summary>
        /// Bound to the grid selection. Every change re-checks whether the remove command is
        /// enabled.
        /// </summary>
        public ObservableCollection<IParameterViewModel> SelectedParameters { get; set; } = new ObservableCollection<IParameterViewModel>();

        /// <summary>
        /// Selected rows with their selected column indexes. PasteLikeExcel maps clipboard cells
        /// onto it, and while it is null pasting does nothing.
        /// </summary>
        public List<SelectedRowCells> SelectedParameterCells { get; set; }

        /// <summary>
        /// Both are computed on every call by filtering Parameters, so they always match the
        /// current rows.
        /// </summary>
        public IEnumerable<DatasheetViewModel> DataSheets => Parameters.Where(p => p is DatasheetViewModel).Cast<DatasheetViewModel>();
        public IEnumerable<ComponentLinkViewModel> ComponentLinks => Parameters.Where(p => p is ComponentLinkViewModel).Cast<ComponentLinkViewModel>();
        public ParameterViewModel CommentParameter { get; private set; }
        public ParameterViewModel DescriptionParameter { get; private set; }

        public DelegateCommand AddComponentLinkCommand { get; }
        public DelegateCommand AddDatasheetCommand { get; }

        public DelegateCommand<DragEventArgs> DragDatasheetsCommand { get; }
        public AsyncCommand<DragEventArgs> DropDatasheetsCommand { get; }

        public DelegateCommand AddParameterCommand { get; }
        public DelegateCommand RemoveParametersCommand { get; }
        public DelegateCommand<PastingFromClipboardEventArgs> PastingParametersCommand { get; }
        public DelegateCommand<ShowingEditorEventArgs> ShowingParameterEditorCommand { get; }

        private readonly IMessenger mvvmMessenger;
        private readonly ComponentModel model;

        private bool isDescriptionColumnAvailable;
        public bool IsDescriptionColumnAvailable
        {
            get => isDescriptionColumnAvailable;
            private set => SetProperty(ref isDescriptionColumnAvailable, value, nameof(IsDescriptionColumnAvailable));
        }

        public ParametersEditorViewModel(IMessenger messenger, ComponentModel model)
        {
            this.mvvmMessenger = messenger;
            this.model = model;

            AddComponentLinkCommand = new DelegateCommand(AddComponentLink);
            AddDatasheetCommand = new DelegateCommand(AddDatasheetsFromFileDialog);

            DragDatasheetsCommand = new DelegateCommand<DragEventArgs>(DragDatasheets);
            DropDatasheetsCommand = new AsyncCommand<DragEventArgs>(DropDatasheetsAsync);

            // -1 asks AddParameter to place the new row after the current selection.
            AddParameterCommand = new DelegateCommand(() => AddParameter(-1));
            RemoveParametersCommand = new DelegateCommand(RemoveParameters, CanRemoveParameters, false);
            PastingParametersCommand = new DelegateCommand<PastingFromClipboardEventArgs>(PastingParameters);
            ShowingParameterEditorCommand = new DelegateCommand<ShowingEditorEventArgs>(ShowingParameterEditor);

            SelectedParameters.CollectionChanged += (s, e) => RemoveParametersCommand.RaiseCanExecuteChanged();
        }

        internal void Reload()
        {
            // Each reload creates a new collection, and the change notification at the end makes
            // bindings pick it up.
            Parameters = new ObservableCollectionEx<IParameterViewModel>();

            // Link halves are collected by index, because the description and URL parameters of
            // one link can arrive in any order.
            var links = new Dictionary<int, ComponentLinkPair>();

            foreach (ParameterModel param in model.Parameters)
            {
                if (ComponentLink.IsDescription(param.Name, out var index))
                {
                    links.GetOrCreate(index).Description = param;
                }
                else if (ComponentLink.IsUrl(param.Name, out index))
                {
                    links.GetOrCreate(index).Url = param;
                }
                else
                {
                    // Comment and Description get view models but are kept out of the grid rows.
                    var viewModel = new ParameterViewModel(mvvmMessenger, param);

                    switch (param.Name)
                    {
                        case "Comment":
                            CommentParameter = viewModel;
                            break;
                        case "Description":
                            DescriptionParameter = viewModel;
                            break;
                        default:
                            Parameters.Add(viewModel);
                            break;
                    }
                }
            }

            foreach (var link in links)
            {
                var pair = link.Value;
                // A link that is missing one half gets a new model parameter named for that index,
                // so every link row has both halves.
                Parameters.Add(new ComponentLinkViewModel(mvvmMessenger,
                                                          pair.Description ?? model.NewParameter(ComponentLink.DescriptionParameterName(link.Key)),
                                                          pair.Url ?? model.NewParameter(ComponentLink.UrlParameterName(link.Key))));
            }

            foreach (DatasheetModel datasheet in model.Datasheets)
                Parameters.Add(new DatasheetViewModel(mvvmMessenger, datasheet));

            // Item parameters are queued at SystemIdle on the current dispatcher, so they are
            // appended after the rest of the load. They are only added for a released component
            // whose vault is connected. They appear through collection-change notifications after
            // Parameters has already been raised.
            Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
            {
                if (model.IsComponentReleased && VaultManager.IsConnected(model.VaultGuid))
                    foreach (var itemParameterModel in model.GetItemParameters())
                        Parameters.Add(new DynamicParameterViewModel(itemParameterModel));
            }), System.Windows.Threading.DispatcherPriority.SystemIdle);

            CheckParametersDescriptionAvailibility();

            RaisePropertiesChanged(nameof(Parameters));
        }

        private void CheckParametersDescriptionAvailibility()
        {
            // The description column needs both the template feature to be allowed for the vault
            // and at least one parameter whose template entry has a non-empty description.
            bool isTemplateSwitchEnabled = Utils.IsFeatureAllowed(model.Vault, "Altium_AFS_Component_Templates");
            bool hasDescriptionInCurrentTemplate = model.Template != null && model.Parameters.Any(x => !string.IsNullOrEmpty(x.TemplatedParameter?.GetDescription()));
            IsDescriptionColumnAvailable = isTemplateSwitchEnabled && hasDescriptionInCurrentTemplate;
        }

        private void AddDatasheetsFromFileDialog()
        {
            var dialog = new OpenFileDialog { Multiselect = true };
            // Cancelling the dialog adds nothing. Each chosen file then goes through the same
            // duplicate check as a drop.
            if (dialog.ShowDialog() != DialogResult.OK)
                return;

            foreach (var filePath in dialog.FileNames)
            {
                AddDatasheet(filePath);
            }
        }

        private void DragDatasheets(DragEventArgs args)
        {
            var data = args.Data as System.Windows.DataObject;
            if (data == null)
                return;

            // Files and text both allow a copy. The event is marked handled even when neither is
            // present.
            if (data.ContainsFileDropList())
                args.Effects = DragDropEffects.Copy;

            if (data.ContainsText())
                args.Effects = DragDropEffects.Copy;

            args.Handled = true;
        }

        /// <summary>
        /// Dropped files are added one by one. Dropped text is treated as a URL and downloaded
        /// before the resulting file is added the same way.
        /// </summary>
        private async Task DropDatasheetsAsync(DragEventArgs args)
        {
            var data = args.Data as System.Windows.DataObject;
            if (data == null)
                return;

            if (data.ContainsFileDropList())
            {
                foreach (var filePath in data.GetFileDropList())
                {
                    AddDatasheet(filePath);
                }
            }

            if (data.ContainsText())
            {
                string url = data.GetText();
                // The download is given up after 30 seconds through the token.
                using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(30));
                // ConfigureAwait(true) resumes on the captured context. With the UI thread's
                // context, AddDatasheet can then change Parameters safely.
                var filePath = await model.TryDownloadDatasheetAsync(url, new HashSet<string>(), cts.Token).ConfigureAwait(true);
                // An empty or null path means nothing was downloaded, so nothing is added.
                if (!string.IsNullOrEmpty(filePath))
                    AddDatasheet(filePath);
            }
        }

        private void AddDatasheet(string filePath)
        {
            // Duplicates are found by the MD5 of the file content, not by name. A renamed copy of
            // an already linked datasheet is rejected.
            string hash = Utils.GetFileMD5Hash(filePath);

            if (DataSheets.Any(d => d.FileHash == hash))
            {
                Dialogs.ShowInfo($"Datasheet \"{Path.GetFileNameWithoutExtension(filePath)}\" is already linked.");
                return;
            }

            // The datasheet is added to the model first, and the new row wraps the model object
            // that call returns.
            var link = new DatasheetViewModel(mvvmMessenger, model.AddDatasheet(filePath, hash));
            Parameters.Add(link);
            mvvmMessenger.Send(new DocumentTreeChangedMessage());

            MonitorHelper.TrackFeature("SingleComponentEditor", "Add.Datasheet");
        }

        private void AddComponentLink()
        {
            int index = GetUniqueComponentLinkIndex();

            string descriptionName = ComponentLink.DescriptionParameterName(index);
            string urlName = ComponentLink.UrlParameterName(index);

            var link = new ComponentLinkViewModel(mvvmMessenger, model.NewParameter(descriptionName), model.NewParameter(urlName));
            Parameters.Add(link);

            MonitorHelper.TrackFeature("SingleComponentEditor", "Add.Link");

            // Returns the smallest index from 1 up whose description name no link row uses. For
            // example, with links 1 and 3 present, 1 is taken and 2 is free, so 2 is returned.
            int GetUniqueComponentLinkIndex()
            {
                int index = 0;
                string descriptionName;
                do
                {
                    index++;
                    descriptionName = ComponentLink.DescriptionParameterName(index);
                }
                while (ComponentLinks.Any(cl => cl.DescriptionParameterName == descriptionName));

                return index;
            }
        }

        /// <summary>
        /// An explicit index inserts the row there. With -1 the row goes right after the last
        /// selected row, or at the end if nothing is selected. For example, if the last selected
        /// row is at position 4, the new row goes to 5.
        /// </summary>
        internal IParameterViewModel AddParameter(int index = -1)
        {
            var param = new ParameterViewModel(mvvmMessenger, model.NewParameter());
            if (index != -1)
            {
                Parameters.Insert(index, param);
            }
            else
            {
                index = Parameters.IndexOf(SelectedParameters.LastOrDefault());
                if (index == -1)
                {
                    Parameters.Add(param);
                }
                else
                {
                    Parameters.Insert(index + 1, param);
                }
            }

            MonitorHelper.TrackFeature("SingleComponentEditor", "Add.Parameter");

            return param;
        }

        private bool CanRemoveParameters()
        {
            // Predefined parameters can never be removed, so selecting only those leaves the
            // command disabled.
            return SelectedParameters.Any(paramItem => !paramItem.IsPredefined);
        }

        private void RemoveParameters()
        {
            var paramsToRemove = SelectedParameters.Where(paramItem => !paramItem.IsPredefined);
            RemoveParameters(paramsToRemove.ToArray());
        }

        internal void RemoveParameter(IParameterViewModel paramItem)
        {
            RemoveParameters(paramItem);
        }

        /// <summary>
        /// The selection is copied and cleared before rows are removed, then restored with only the
        /// rows that survived. Otherwise the selection would keep rows that no longer exist. Change
        /// events from Parameters are suppressed while the removal loop runs.
        /// </summary>
        private void RemoveParameters(params IParameterViewModel[] parameters)
        {
            if (parameters == null || !parameters.Any())
                return;

            bool isDocumentTreeChanged = false;
            var selectedParameters = SelectedParameters.ToArray();
            SelectedParameters.Clear();
            using (Parameters.DeclareSuppressChangeEventsBlock())
            {
                foreach (var param in parameters)
                    RemoveParameterCore(param, ref isDocumentTreeChanged);
            }
            SelectedParameters.AddRange(selectedParameters.Intersect(Parameters));

            // Only removing a datasheet changes the document tree. Focus goes back to the editor
            // after every non-empty removal.
            if (isDocumentTreeChanged)
                mvvmMessenger.Send(new DocumentTreeChangedMessage());
            mvvmMessenger.Send(new SetFocusToEditorMessage());
        }

        private void RemoveParameterCore(IParameterViewModel paramItem, ref bool isDocumentTreeChanged)
        {
            Parameters.Remove(paramItem);

            // The model cleanup depends on the row type: a datasheet removes its datasheet model,
            // and a link removes both of its parameters by name. Any other row is treated as a
            // ParameterViewModel and removed by name.
            if (paramItem is DatasheetViewModel datasheetViewModel)
            {
                model.RemoveDatasheet(datasheetViewModel.DatasheetModel);
                isDocumentTreeChanged = true;
            }
            else if (paramItem is ComponentLinkViewModel componentLinkViewModel)
            {
                model.RemoveParameter(componentLinkViewModel.UrlParameterName);
                model.RemoveParameter(componentLinkViewModel.DescriptionParameterName);
            }
            else
            {
                var parameterViewModel = paramItem as ParameterViewModel;
                model.RemoveParameter(parameterViewModel.Name);
            }
        }

        private void PastingParameters(PastingFromClipboardEventArgs e)
        {
            // While a cell editor is open the event is left alone, so the editor handles the paste
            // itself. Otherwise the grid's own paste is suppressed by marking the event handled.
            if (!((GridControl)e.Source).View.IsEditing)
            {
                PasteLikeExcel();
                e.Handled = true;
            }
        }

        private void PasteLikeExcel()
        {
            if (SelectedParameterCells == null)
                return;

            // The clipboard text is split into rows of cells. Row i of the clipboard goes to the
            // i-th selected row, and its cell j to that row's j-th selected column. Extra
            // clipboard rows or cells are dropped.
            List<string[]> dataList = StringHelper.ToTable(Clipboard.GetText());

            // paste to selected cells
            for (int rowIndex = 0; rowIndex < SelectedParameterCells.Count && rowIndex < dataList.Count; rowIndex++)
            {
                var paramItem = (IParameterViewModel)SelectedParameterCells[rowIndex].Row;
                // A read-only row is skipped entirely, including its name.
                if (paramItem.IsReadOnly)
                    continue;

                for (int colIndex = 0; colIndex < SelectedParameterCells[rowIndex].ColumnIndexes.Length && colIndex < dataList[rowIndex].Length; colIndex++)
                {
                    // Column 0 is the name and column 1 is the value; other columns are ignored.
                    // Writing through the properties applies the same validation and error dialogs
                    // as typing. For example, a 2-by-2 clipboard pasted over three selected rows
                    // with both columns fills the first two rows and leaves the third as it was.
                    switch (SelectedParameterCells[rowIndex].ColumnIndexes[colIndex])
                    {
                        case 0:
                            // Predefined rows keep their name but can still take a pasted value.
                            if (!paramItem.IsPredefined) paramItem.Name = dataList[rowIndex][colIndex];
                            break;
                        case 1:
                            paramItem.Value = dataList[rowIndex][colIndex];
                            break;
                    }
                }
            }
        }

        void ShowingParameterEditor(ShowingEditorEventArgs args)
        {
            // Blocks editing of a predefined row's name and of a read-only row's value. Other
            // columns are not affected.
            var row = args.Row as IParameterViewModel;
            switch (args.Column.FieldName)
            {
                case "Name":
                    args.Cancel = row.IsPredefined;
                    break;

                case "Value":
                    args.Cancel = row.IsReadOnly;
                    break;
            }
        }

        /// <summary>
        /// Either half may stay null until the matching parameter is seen. Reload fills any missing
        /// half.
        /// </summary>
        private class ComponentLinkPair
        {
            public ParameterModel Url { get; set; }
            public ParameterModel Description { get; set; }
        }
    }
}
