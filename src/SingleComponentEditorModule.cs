/*
 * Connects each opened component library document to a model, a view model, services and a view,
 * keeping the resulting editors in a dictionary keyed by document. Host notifications are
 * converted into messages and broadcast on the default messenger, not routed to a particular
 * editor. OpenDocument creates the entry that CloseDocument later removes; closing also tells the
 * view model it was removed.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Threading;
using ComponentLib;
using DevExpress.Mvvm;
using DXP;
using SingleComponentEditor.Infrastructure;
using SingleComponentEditor.Infrastructure.Services;
using SingleComponentEditor.Model;
using SingleComponentEditor.ViewModel;
using SingleComponentEditor.ViewModel.Messages;
using SingleComponentEditor.ViewModel.ModelEditor;
using SingleComponentEditor.ViewModel.Services;

namespace SingleComponentEditor
{
    // The plug-in's server module: the host calls OpenDocument when it opens a .CmpLib document in the editor,
    // sends its notifications to HandleNotification and calls CloseDocument when the document closes.
    public class SingleComponentEditorModule : IServerModule, INotificationHandler
    {
        public const string ModuleName = "SingleComponentEditor";

        /// <summary>
        /// Keyed by document instance; opening the same document again replaces its entry.
        /// </summary>
        private readonly Dictionary<IComponentLibraryDocument, ComponentEditor> editors = new Dictionary<IComponentLibraryDocument, ComponentEditor>();

        public ComponentEditor OpenDocument(IComponentLibraryDocument document, Dispatcher dispatcher)
        {
            // One instance is shared by the model and the view model, so loading state set through
            // one is visible to the other.
            var dialogsService = new DialogsService();
            var model = new ComponentModel(new LibraryComponent(document), dispatcher, dialogsService);
            var viewModel = new ComponentViewModel(model, dispatcher, dialogsService);
            // Services go into the root view model's container before the view exists.
            var services = ((ISupportServices)viewModel).ServiceContainer;
            var focusService = new FocusService();
            services.RegisterService(focusService);
            services.RegisterService(new ModelEditorService());
            services.RegisterService(new ModalDialogService());
            // Must run before the view is created, so that the sub-editors and tiles have their
            // parents when bindings first read them.
            JoinSubEditors(viewModel);

            var editor = new ComponentEditor(model, viewModel, new ComponentLibraryCommandHandler(viewModel));
            editors[document] = editor;
            // The view is built last and becomes the focus service's target.
            focusService.Target = editor.ShowView();
            return editor;
        }

        public void CloseDocument(IComponentLibraryDocument document)
        {
            // Unknown documents are ignored, so a second close does nothing.
            if (editors.TryGetValue(document, out var editor))
            {
                editors.Remove(document);
                editor.ViewModel.OnRemoved();
            }
        }

        public void HandleNotification(object notification)
        {
            switch (notification)
            {
                case DocumentNotification documentNotification:
                    SendDocumentMessage(documentNotification);
                    break;
                // Property patterns choose by kind; other system notifications and any other
                // notification type fall through and are ignored.
                case SystemNotification { Kind: SystemNotificationKind.VaultConnectionChanged }:
                    Messenger.Default.Send(new VaultConnectionChangedMessage());
                    break;
                case SystemNotification { Kind: SystemNotificationKind.ComponentTypesChanged }:
                    Messenger.Default.Send(new ComponentTypesChangedMessage());
                    break;
                // Only custom notifications whose Type equals the pin mapping service's
                // library-component constant are passed on.
                case CustomNotification { Type: PinMappingEditService.LibraryComponentNotification } custom:
                    SendLibraryComponentMessage(custom);
                    break;
            }
        }

        private static void SendDocumentMessage(DocumentNotification notification)
        {
            var document = notification.Document;
            switch (notification.Code)
            {
                case DocumentNotificationCode.Modified:
                    Messenger.Default.Send(new DocumentModifiedMessage(document));
                    break;
                case DocumentNotificationCode.Saved:
                    Messenger.Default.Send(new DocumentSavedMessage(document));
                    break;
                case DocumentNotificationCode.NameChanged:
                    // Only the new file name is sent, not the document.
                    Messenger.Default.Send(new DocumentNameChangedMessage(document.GetFileName()));
                    break;
                // Activation is forwarded only for component library documents; other documents'
                // activations are ignored.
                case DocumentNotificationCode.Activating when document is IComponentLibraryDocument libraryDocument:
                    Messenger.Default.Send(new DocumentActivatingMessage(libraryDocument));
                    break;
                case DocumentNotificationCode.Closed:
                    Messenger.Default.Send(new DocumentClosedMessage(document));
                    break;
            }
        }

        private static void SendLibraryComponentMessage(CustomNotification notification)
        {
            // Data must be a component definition, otherwise the notification is dropped; codes
            // other than the two below are dropped too.
            if (!(notification.Data is IComponentDefinition component))
            {
                return;
            }

            if (notification.Code == PinMappingEditService.ComponentPinMappingModified)
            {
                Messenger.Default.Send(new ComponentPinMappingModifiedMessage(component));
            }
            else if (notification.Code == PinMappingEditService.ComponentFileSaveRequested)
            {
                Messenger.Default.Send(new ComponentFileSaveRequestedMessage(component));
            }
        }

        // The sub-editors reach the editor's services, and the add-model tile and each model tile reach the models
        // editor, through their parent view model.
        private static void JoinSubEditors(ComponentViewModel viewModel)
        {
            var modelsEditor = viewModel.ModelChoicesEditor;
            // Sets the models editor as parent of every tile that supports a parent view model and
            // skips the others.
            void SetParents(IEnumerable<object> tiles)
            {
                foreach (var tile in tiles.OfType<ISupportParentViewModel>())
                {
                    tile.ParentViewModel = modelsEditor;
                }
            }

            // OfType skips any sub-editor that does not implement ISupportParentViewModel.
            foreach (var subEditor in new object[] { viewModel.ParametersEditor, modelsEditor, viewModel.PartChoicesEditor }.OfType<ISupportParentViewModel>())
            {
                subEditor.ParentViewModel = viewModel;
            }

            SetParents(new object[] { modelsEditor.AddModelViewModel });
            SetParents(modelsEditor.ModelChoicePlaceholders);
            // Keeps tiles added later connected. On Reset every current placeholder is
            // re-parented, because Reset events carry no new items. Other changes parent only
            // NewItems, and removals, whose NewItems is null, do nothing.
            modelsEditor.ModelChoicePlaceholders.CollectionChanged += (sender, e) =>
                SetParents(e.Action == NotifyCollectionChangedAction.Reset ? modelsEditor.ModelChoicePlaceholders : e.NewItems?.Cast<object>() ?? Enumerable.Empty<object>());
        }
    }

    /// <summary>
    /// Holds one open document's model, view model and command handler, and forwards the host's
    /// calls to the view model.
    /// </summary>
    public class ComponentEditor
    {
        internal ComponentEditor(ComponentModel model, ComponentViewModel viewModel, ComponentLibraryCommandHandler commandHandler)
        {
            Model = model;
            ViewModel = viewModel;
            CommandHandler = commandHandler;
        }

        internal ComponentModel Model { get; }

        internal ComponentViewModel ViewModel { get; }

        public IComponentLibraryCommandHandler CommandHandler { get; }

        public object View { get; private set; }

        // The host's calls into the open editor.
        public void SaveComponentToConnectedWorkspace(string vaultGUID, string itemGUID, string revisionGUID) => ViewModel.SaveComponentToConnectedWorkspace(vaultGUID, itemGUID, revisionGUID);

        public void UpdateDataFromPartAcquisitionRequest(string requestId, string itemGuid) => ViewModel.UpdateDataFromPartAcquisitionRequest(requestId, itemGuid);

        public Task PopulateFromPartSearch(long manufacturerComponentId, bool loadModelsFromProvider, bool addPartChoice) =>
            ViewModel.PopulateFromPartSearch(manufacturerComponentId, loadModelsFromProvider, addPartChoice);

        /// <summary>
        /// Each call builds a new WPF view bound to the view model and keeps the latest one in
        /// View.
        /// </summary>
        internal object ShowView()
        {
            return View = new WpfView.ComponentEditorView { DataContext = ViewModel };
        }
    }
}
