/*
 * Backs one component editor tab. It exposes the component's name, description, id, folder,
 * template and type from a ComponentModel, and hosts the parameter, model-choice and part-choice
 * sub-editors, which share one private messenger with it. It also reacts to application-wide
 * messages about vault connection, documents, pin mappings and parameter lists. The constructor
 * loads the lists and starts id generation when no id exists, and OnRemoved undoes the global
 * registrations and background work. Imports from a supply-chain part or a vault revision disable
 * the editor, load data into the model and then reload the sub-editors. Release waits for any
 * pending id generation first.
 */
using Altium.Controls.Wpf;
using Altium.Controls.Wpf.Dialogs;
using Altium.Edp.PartSearch.Interfaces;
using Altium.Edp.SupplyChain.Contracts.Dto;
using ComponentLib;
using DevExpress.Mvvm;
using DevExpress.Mvvm.Native;
using DevExpress.Mvvm.POCO;
using DevExpress.Xpf.Grid;
using DXP;
using SingleComponentEditor.Infrastructure;
using SingleComponentEditor.Infrastructure.Exceptions;
using SingleComponentEditor.Infrastructure.Helpers;
using SingleComponentEditor.Infrastructure.Interfaces;
using SingleComponentEditor.Infrastructure.PartsProvider;
using SingleComponentEditor.Infrastructure.Services;
using SingleComponentEditor.Model;
using SingleComponentEditor.Model.ModelChoices;
using SingleComponentEditor.Model.ModelChoices.Collections;
using SingleComponentEditor.Model.PartSearch;
using SingleComponentEditor.ViewModel.Common;
using SingleComponentEditor.ViewModel.Messages;
using SingleComponentEditor.ViewModel.ModelEditor;
using SingleComponentEditor.ViewModel.PartSearch;
using SingleComponentEditor.ViewModel.Services;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;

namespace SingleComponentEditor.ViewModel
{
    class ComponentViewModel : ViewModelBase
    {
        /// <summary>
        /// Used as a count of one-second sleeps in WaitForPartChoiceEditor, so the wait there lasts
        /// at most about 60 seconds.
        /// </summary>
        private const int MaxWaitTime = 60;
        /// <summary>
        /// Notification code sent with the DocumentNotification broadcast by
        /// NotifyDocumentTreeChanged.
        /// </summary>
        private const int DocumentTreeChangedNotificationCode = 11;
        private readonly IDialogsService dialogsService;
        private readonly ComponentModel model;
        private readonly Dispatcher dispatcher;

        #region Private Fields

        /// <summary>
        /// Resolved through GetService on every access rather than cached, so each call uses
        /// whatever focus service is currently attached.
        /// </summary>
        private IFocusService EditorFocusService => GetService<IFocusService>();

        /// <summary>Is template and component type lists loaded.</summary>
        private bool isTemplatesAndComponentTypesLoaded;

        /// <summary>Is value set via PartSearch control.</summary>
        private bool isNameFromSearch;

        /// <summary>Token source for generate id task.</summary>
        /// <remarks>
        /// As single component editor supports tabs, a few editors can run parallel id generation.
        /// Before creating a new task, currently running one must be cancelled.
        /// </remarks>
        private CancellationTokenSource generateIdTokenSource;

        /// <summary>Operation after id was generated.</summary>
        /// <remarks>
        /// Even if task was cancelled, it is not completed immediately (actually it takes some time).
        /// So it is possible, the task will finish after new one is started.
        /// This can lead to false termination of generate id mode.
        /// To prevent this, after the finishGenerateIdOperation async operation is set,
        /// before starting any new one, existing operation must be aborted.
        /// </remarks>
        private DispatcherOperation finishGenerateIdOperation;
        /// <summary>
        /// Task of the latest id generation run; ReleaseToVault awaits it when it has not yet
        /// completed.
        /// </summary>
        private Task generateIdTask;

        /// <summary>Logic part of id value model property.</summary>
        private bool isWaitingForGeneratedId;
        /// <summary>
        /// Backing field; each time its property changes, the setter also calls
        /// ReloadTemplatesAndComponentTypes.
        /// </summary>
        private bool areAdvancedPropertiesVisible;
        private bool isVaultConnected;
        /// <summary>
        /// True only while ReleaseToVaultCore is inside model.Release; ReloadComponentSet does
        /// nothing while it is set.
        /// </summary>
        private bool isReleasing;
        /// <summary>
        /// Set true by GenerateId and cleared by CancelGeneratingId or FinishGenerateId.
        /// </summary>
        private bool isGeneratingId;
        private bool isEnabled = true;

        #endregion

        #region Constructors

        /// <summary>
        /// Leaves model, dispatcher, dialogsService and the sub-editors unset; members that read
        /// them need the other constructor.
        /// </summary>
        public ComponentViewModel()
        {

        }

        /// <summary>
        /// The order matters: the sub-editors must exist before Refresh, because Name and
        /// Description read their values from ParametersEditor, and
        /// ExpandAdvancedPropertiesIfNeeded must run after Refresh so it sees the loaded Id, folder
        /// and template.
        /// </summary>
        public ComponentViewModel(ComponentModel model, Dispatcher dispatcher, IDialogsService dialogsService)
        {
            this.model = model;
            // Id changes made inside the model, such as by the id generator, reach the view only
            // through this event.
            this.model.IdUpdated += OnModelIdUpdated;

            this.dispatcher = dispatcher;
            this.dialogsService = dialogsService;

            // All three sub-editors get the same private messenger, so messages they send reach
            // the handlers registered further down in this constructor.
            ParametersEditor = new ParametersEditorViewModel(mvvmMessenger, model);
            ModelChoicesEditor = new ModelChoicesEditorViewModel(mvvmMessenger, model);
            PartChoicesEditor = new PartChoicesEditorViewModel(mvvmMessenger, model);

            // Set before Refresh because GenerateId returns early when IsVaultConnected is false.
            IsVaultConnected = VaultManager.IsConnected(model.VaultGuid);

            Refresh();

            ExpandAdvancedPropertiesIfNeeded();

            ChooseComponentFolderCommand = new DelegateCommand(ChooseComponentFolder);
            SaveCommand = new DelegateCommand(Save);
            // Passes reloadsPartChoices true, so applying a part from the command also rebuilds
            // the part-choice list.
            ApplyFromSupplyChainCommand = new AsyncCommand<PartModel>(part => ApplyPartFromSupplyChainAsync(part, reloadsPartChoices: true));
            SearchPartCommand = new DelegateCommand(StartPartSearch);
            ComponentTypePreferencesCommand = new DelegateCommand(ShowComponentTypePreferences);

            // Messenger.Default is shared by every open editor, so handlers that act on the
            // component compare the message's component with this model's before acting.
            Messenger.Default.Register<VaultConnectionChangedMessage>(this, OnVaultConnectionChangedMessage);
            // Registrations on the private messenger are held by weak reference and are not
            // removed in UnregisterGlobalMessages.
            mvvmMessenger.Register<DocumentTreeChangedMessage>(this, OnDocumentTreeChangedMessage);
            mvvmMessenger.Register<SetFocusToEditorMessage>(this, OnSetFocusToEditorMessage);
            mvvmMessenger.Register<SetDefaultModelMessage>(this, OnSetDefaultModelMessage);
            mvvmMessenger.Register<AddPartChoiceDataMessage>(this, OnAddPartChoiceDataMessage);
            mvvmMessenger.Register<PartSearchDataMessage>(this, OnPartSearchDataMessage);
            mvvmMessenger.Register<ParameterChangedMessage>(this, OnComponentParameterChanged);
            mvvmMessenger.Register<EditPinMappingMessage>(this, OnEditPinMappingMessage);
            mvvmMessenger.Register<ImportComponentFromVaultMessage>(this, OnImportFromVaultMessage);
            Messenger.Default.Register<DocumentNameChangedMessage>(this, OnDocumentNameChangedMessage);
            Messenger.Default.Register<DocumentModifiedMessage>(this, OnDocumentModifiedMessage);
            Messenger.Default.Register<DocumentSavedMessage>(this, OnDocumentSavedMessage);
            Messenger.Default.Register<ComponentTypesChangedMessage>(this, OnComponentTypesChanged);
            Messenger.Default.Register<DocumentActivatingMessage>(this, OnDocumentActivating);
            Messenger.Default.Register<DocumentClosedMessage>(this, OnDocumentClosedMessage);
            Messenger.Default.Register<ComponentFileSaveRequestedMessage>(this, OnComponentFileSaveRequested);
            Messenger.Default.Register<ComponentPinMappingModifiedMessage>(this, OnComponentPinMappingModified);
            Messenger.Default.Register<ComponentParameterListChangedMessage>(this, OnComponentParameterListChanged);

            // Trim User input
            Name = Name?.Trim();
            // Each setter returns early when the trimmed text equals the current text, so a write
            // happens only when there was surrounding whitespace.
            Description = Description?.Trim();
            model.UpdateTabText(Name);
        }

        /// <summary>
        /// Call this when the tab is removed; otherwise the shared messenger keeps delivering
        /// global messages to this instance, and id generation or part-choice loading keeps
        /// running.
        /// </summary>
        public void OnRemoved()
        {
            UnregisterGlobalMessages();
            CancelBackgroundProcesses();
            ModelChoicesEditor.DisposeModelChoices();
        }

        /// <summary>
        /// Covers only the Messenger.Default registrations made in the constructor.
        /// </summary>
        private void UnregisterGlobalMessages()
        {
            Messenger.Default.Unregister<VaultConnectionChangedMessage>(this);
            Messenger.Default.Unregister<DocumentNameChangedMessage>(this);
            Messenger.Default.Unregister<DocumentModifiedMessage>(this);
            Messenger.Default.Unregister<DocumentSavedMessage>(this);
            Messenger.Default.Unregister<DocumentActivatingMessage>(this);
            Messenger.Default.Unregister<DocumentClosedMessage>(this);
            Messenger.Default.Unregister<ComponentFileSaveRequestedMessage>(this);
            Messenger.Default.Unregister<ComponentPinMappingModifiedMessage>(this);
            Messenger.Default.Unregister<ComponentTypesChangedMessage>(this);
            Messenger.Default.Unregister<ComponentParameterListChangedMessage>(this);
        }

        /// <summary>
        /// Only ever opens the advanced section and never closes it. For example, an empty Id while
        /// IsGeneratingId is true does not open it by itself; an empty folder path does. Opening it
        /// also triggers ReloadTemplatesAndComponentTypes through the property setter.
        /// </summary>
        private void ExpandAdvancedPropertiesIfNeeded()
        {
            if ((!IsGeneratingId && string.IsNullOrEmpty(Id))
                || string.IsNullOrEmpty(FolderPath)
                || Template is null)
            {
                AreAdvancedPropertiesVisible = true;
            }
        }

        /// <summary>
        /// Used both on removal and on vault disconnect.
        /// </summary>
        private void CancelBackgroundProcesses()
        {
            // Cancel loading ids
            CancelGeneratingId();

            // Cancel loading part choices
            PartChoicesEditor.CancelLoading();
        }

        /// <summary>
        /// The pending finish operation is aborted first, so that a cancelled run's
        /// FinishGenerateId cannot clear IsGeneratingId after a newer run has started. The token
        /// source is then cancelled, disposed and cleared, so the next GenerateId creates a fresh
        /// one.
        /// </summary>
        private void CancelGeneratingId()
        {
            finishGenerateIdOperation?.Abort();
            finishGenerateIdOperation = null;

            if (generateIdTokenSource != null)
            {
                generateIdTokenSource.Cancel();
                generateIdTokenSource.Dispose();
                generateIdTokenSource = null;
            }

            IsGeneratingId = false;
        }
        #endregion

        /// <summary>
        /// Raises change notification on every set, even when the value is unchanged.
        /// </summary>
        public bool IsEnabled
        {
            get => isEnabled;
            set
            {
                isEnabled = value;
                RaisePropertyChanged(nameof(IsEnabled));
            }
        }
        /// <summary>
        /// Re-evaluated on every read from the model's vault feature check; it decides
        /// MaintainDefaultFolder and whether the template's override rules apply.
        /// </summary>
        public bool AllowSelectionComponentTemplate
        {
            get
            {
                return DXP.Utils.IsFeatureAllowed(model.Vault, "Altium_AFS_Component_Templates");
            }
        }

        /// <summary>
        /// The field initializer runs before the constructor body, so the messenger exists when the
        /// sub-editors are created.
        /// </summary>
        private readonly IMessenger mvvmMessenger = new Messenger(true, ActionReferenceType.WeakReference);

        /// <summary>Templates</summary>
        public ObservableCollectionEx<NameGuidViewModel> Templates { get; } = new();

        /// <summary>Component Types</summary>
        public ObservableCollectionEx<ComponentTypeViewModel> ComponentTypes { get; } = new();

        /// <summary>Parameters editor</summary>
        public ParametersEditorViewModel ParametersEditor { get; }

        /// <summary>Models editor</summary>
        public ModelChoicesEditorViewModel ModelChoicesEditor { get; }

        /// <summary>PartChoices editor.</summary>
        public PartChoicesEditorViewModel PartChoicesEditor { get; }

        /// <summary>Name</summary>
        public string Name
        {
            // Backed by the comment parameter; reads as empty when there is no comment parameter.
            get => ParametersEditor.CommentParameter?.Value ?? string.Empty;
            // Writes straight to ParametersEditor.CommentParameter and then updates the tab text.
            // The feature tracking records whether the call came through SetNameSetFromSearch.
            set
            {
                if (Name == value)
                    return;

                // Set name is triggered by setting name from PartSearch control object.
                ParametersEditor.CommentParameter.Value = value;
                model.UpdateTabText(Name);
                RaisePropertyChanged(nameof(Name));

                // Track whether the name was set from the part search.
                MonitorHelper.TrackFeatureBoolean("SingleComponentEditor", "NameFromSearch", isNameFromSearch);
            }
        }

        /// <summary>Description</summary>
        public string Description
        {
            // Backed by the description parameter; reads as empty when that parameter is absent.
            get => ParametersEditor.DescriptionParameter?.Value ?? string.Empty;
            set
            {
                if (Description == value)
                    return;
                ParametersEditor.DescriptionParameter.Value = value;
                RaisePropertyChanged(nameof(Description));
            }
        }

        /// <summary>Ref Des</summary>
        public string Id
        {
            // The setter cancels any running generation before storing the value, so a manually
            // typed id is not followed by a late FinishGenerateId from the generator.
            get => model.Id;
            set
            {
                if (model.Id == value)
                    return;

                CancelGeneratingId();
                model.Id = value;

                // Track custom id assignment
                MonitorHelper.TrackFeature("SingleComponentEditor", "SetManuallyId");
            }
        }

        /// <summary>
        /// Raised for CanEditId as well, because CanEditId depends on whether Id is empty.
        /// </summary>
        private void OnModelIdUpdated(object sender, EventArgs e)
        {
            RaisePropertyChanged(nameof(Id));
            RaisePropertyChanged(nameof(CanEditId));
        }

        public bool HasId => !string.IsNullOrEmpty(Id);

        public bool HasFolderPath => !string.IsNullOrEmpty(FolderPath);

        public bool IsGeneratingId
        {
            get => isGeneratingId;
            set
            {
                if (isGeneratingId == value)
                    return;

                isGeneratingId = value;
                RaisePropertyChanged(nameof(IsGeneratingId));
            }
        }

        /// <summary>Folder path</summary>
        public string FolderPath => model.FolderPath;

        /// <summary>
        /// One shared instance across all editors represents "no template". Because it always heads
        /// the Templates list, the Template getter can fall back to it.
        /// </summary>
        private static readonly NameGuidViewModel templateNone = new TemplateNoneViewModel();

        /// <summary>Linked template. Null identifies none.</summary>
        public NameGuidViewModel Template
        {
            // Matches by Guid against the loaded Templates, so it returns templateNone whenever
            // the list is not loaded or has no match.
            get => Templates.FirstOrDefault(t => t.Guid == model.TemplateRevisionGuid) ?? templateNone;
            set
            {
                // Null and re-selecting the current guid are ignored, so neither reloads the
                // editors nor records tracking.
                if (value is null || value.Guid == model.TemplateRevisionGuid)
                    return;

                model.TemplateRevisionGuid = value.Guid;
                OnTemplateChanged();

                // Track custom template assignment
                MonitorHelper.TrackFeature("SingleComponentEditor", "SetManuallyTemplate");
            }
        }

        /// <summary>
        /// Part choices are not reloaded here. Raising PropertyChanged with an empty name tells WPF
        /// bindings that every property may have changed.
        /// </summary>
        private void OnTemplateChanged()
        {
            ReloadComponentSet(reloadsPartChoices: false);
            model.UpdateTabText(Name);
            RaisePropertyChanged(string.Empty);
        }

        /// <summary>
        /// Shared instance representing "no component type"; it is always the first root entry of
        /// ComponentTypes.
        /// </summary>
        private static readonly ComponentTypeViewModel componentTypeNone = new ComponentTypeNoneViewModel();

        /// <summary>Component type. Null identifies none.</summary>
        public ComponentTypeViewModel ComponentType
        {
            // Searches the whole type tree, descending through each node's Children, for the
            // model's type guid, and falls back to componentTypeNone.
            get => ComponentTypes.FirstOrDefault(x => x.Children?.Cast<ComponentTypeViewModel>(), t => t.Guid == model.ComponentTypeGuid) ?? componentTypeNone;
            set
            {
                if (value is null || value.Guid == model.ComponentTypeGuid)
                    return;

                model.ComponentTypeGuid = value.Guid;
                // When the folder is maintained automatically, a new type also brings its template
                // and default folder. The template is set before SetDefaultFolder, and
                // OnTemplateChanged reloads the editors in between.
                if (MaintainDefaultFolder)
                {
                    using (new WaitCursor())
                    {
                        model.SetTemplateFromComponentType();
                        OnTemplateChanged();
                        SetDefaultFolder();
                    }
                }

                RaisePropertyChanged(nameof(ComponentType));
            }
        }

        public bool CanChangeComponentType => !model.IsComponentTypeReadOnly;

        public bool IsComponentReleased => model.IsComponentReleased;

        /// <summary>
        /// For example, an unreleased component whose template forbids override can still take an
        /// id while Id is empty, but cannot change it once set.
        /// </summary>
        public bool CanEditId => !IsComponentReleased && (AllowOverrideId() || string.IsNullOrEmpty(Id));

        public bool CanEditFolder => !IsComponentReleased && (AllowOverrideDefaultFolder() || string.IsNullOrEmpty(FolderPath));

        /// <summary>
        /// True only for unreleased components when template selection is not allowed. Only then do
        /// a type change or Refresh pick the default folder.
        /// </summary>
        private bool MaintainDefaultFolder => !IsComponentReleased && !AllowSelectionComponentTemplate;

        /// <summary>
        /// Id is overridden only if a license is allowed and the template enables override.
        /// If it is not allowed, auto id is always used.
        /// </summary>
        /// <returns></returns>
        private bool AllowOverrideId()
        {
            if (AllowSelectionComponentTemplate && model.HasTemplate)
            {
                var namingTemplate = model.Template?.GetItemNamingTemplate();

                if (namingTemplate is not null)
                    return namingTemplate.GetAllowOverride();
            }
            return true;
        }

        /// <summary>
        /// Folder is overridden(selected) only if a license is allowed and the template enables override.
        /// If it is not allowed, the folder is always selected from the template always.
        /// </summary>
        private bool AllowOverrideDefaultFolder()
        {
            if (AllowSelectionComponentTemplate && model.HasTemplate)
            {
                var defaultFolder = model.Template?.GetDefaultFolder();
                if (defaultFolder is not null)
                    return defaultFolder.GetAllowOverride();
            }
            return true;
        }

        public bool AreAdvancedPropertiesVisible
        {
            get => areAdvancedPropertiesVisible;
            set
            {
                // Both showing and hiding call ReloadTemplatesAndComponentTypes, which does
                // nothing once the lists are marked as loaded.
                if (areAdvancedPropertiesVisible == value)
                    return;

                areAdvancedPropertiesVisible = value;
                RaisePropertyChanged(nameof(AreAdvancedPropertiesVisible));

                // Entire template list and component types' lists have unloaded.
                // It has to reload when the advanced properties become visible.
                ReloadTemplatesAndComponentTypes();

                MonitorHelper.TrackFeature("SingleComponentEditor", value ? "AdvancedSetting.Show" : "AdvancedSetting.Hide");
            }
        }

        public bool IsWaitingForGeneratedId
        {
            get => isWaitingForGeneratedId;
            set
            {
                // Set by ReleaseToVault while it awaits id generation; a second release request
                // during that wait returns without releasing.
                if (value == isWaitingForGeneratedId)
                    return;

                isWaitingForGeneratedId = value;
                RaisePropertyChanged(nameof(IsWaitingForGeneratedId));
            }
        }

        public bool IsVaultConnected
        {
            get => isVaultConnected;
            set
            {
                // If a vault is selected and connected to other contentView, then it reconnects and the connection state is changing.
                if (isVaultConnected == value)
                    return;

                isVaultConnected = value;
                RaisePropertyChanged(nameof(IsVaultConnected));
            }
        }

        public SupplyChainProvider SupplyChainProvider => model.SupplyChainProvider;

        /// <summary>
        /// Name and description are copied only when the loader returns an IULB_ItemRevision. On a
        /// load failure the benchmark is cancelled so the failed attempt is not timed, and the
        /// exception is rethrown. The finally block re-enables the editor and closes the progress
        /// dialog whatever the outcome.
        /// </summary>
        private async Task ApplyComponentFromVaultAsync(string vaultGUID, string itemGUID, string revisionGUID)
        {
            using (var benchmark = MonitorHelper.TrackPerformance("SCE.ApplyComponentFromVault"))
            {
                try
                {
                    IsEnabled = false;

                    dialogsService.StartLoadingProgressDialog(Properties.Resources.Title_Loading, string.Empty); 
                    try
                    {
                        if (await model.LoadComponentFromVaultAsync(vaultGUID, itemGUID, revisionGUID) is IULB_ItemRevision componentRevision)
                        {
                            Name = componentRevision.GetName();
                            Description = componentRevision.GetDescription();
                        }
                    }
                    catch
                    {
                        benchmark.CancelAction();
                        throw;
                    }

                    // After a successful load, the document is reloaded into the editors,
                    // announced to the document tree, saved, and then given focus.
                    ReloadComponentSet(reloadsPartChoices: true);
                    NotifyDocumentTreeChanged();
                    SaveDocument();
                    EditorFocusService.SetFocus();
                }
                finally
                {
                    IsEnabled = true;
                    dialogsService.StopLoadingProgressDialog();
                }
            }
        }

        /// <summary>
        /// When GetImportData returns false, nothing changes and no progress dialog is shown. Name
        /// and description are applied before the provider data is loaded, and reloadsPartChoices
        /// lets callers skip the part-choice reload when they reload it themselves.
        /// </summary>
        private async Task ApplyPartFromSupplyChainAsync(PartModel part, bool reloadsPartChoices)
        {
            var dataManager     = new PartImportManager();
            if (!dataManager.GetImportData(model, part, out var  importData))
                return;

            using (var benchmark = MonitorHelper.TrackPerformance("SCE.ApplyPartFromSupplyChain"))
            {
                try
                {
                    IsEnabled = false;

                    dialogsService.StartLoadingProgressDialog(Properties.Resources.Title_Loading, string.Empty);

                    // NOTE: comment will become name eventually
                    if (!string.IsNullOrWhiteSpace(importData.Name))
                        SetNameSetFromSearch(importData.Name);
                    if (!string.IsNullOrWhiteSpace(importData.Description))
                        Description = importData.Description.ReplaceTabChar();

                    try
                    {
                        await model.LoadFromProviderAsync(importData);
                    }
                    catch (Exception)
                    {
                        // The failed load is not recorded as a timing; the exception still
                        // propagates to the caller after the finally block runs.
                        benchmark.CancelAction();
                        dialogsService.StopLoadingProgressDialog();
                        throw;
                    }

                    ReloadComponentSet(reloadsPartChoices);
                    NotifyDocumentTreeChanged();
                    EditorFocusService.SetFocus();
                }
                finally
                {
                    IsEnabled = true;
                    dialogsService.StopLoadingProgressDialog();
                }
            }
        }

        /// <summary>
        /// True only when all four kinds of data exist. For example, a description and models but
        /// only predefined parameters give false, so OnAddPartChoiceDataMessage then fills the
        /// component from the part.
        /// </summary>
        private bool HasAllData =>
            !string.IsNullOrWhiteSpace(Description)
            && ModelChoicesEditor.ModelChoices.Any()
            && ParametersEditor.Parameters.Any(param => !param.IsPredefined)
            && PartChoicesEditor.PartChoices.Any();

        public DelegateCommand SaveCommand { get; }
        public DelegateCommand ChooseComponentFolderCommand { get; }
        public AsyncCommand<PartModel> ApplyFromSupplyChainCommand { get; }
        public DelegateCommand SearchPartCommand { get; }
        public DelegateCommand ComponentTypePreferencesCommand { get; }

        /// <summary>
        /// A cancelled picker changes nothing. A picked folder may also carry a template, in which
        /// case the editors are reloaded. Vault errors are shown as an error dialog instead of
        /// propagating.
        /// </summary>
        private void ChooseComponentFolder()
        {
            try
            {
                var result = dialogsService.PickVaultFolder(model.Vault);
                if (!result.IsPicked)
                    return;

                model.SetFolder(result.Folder);
                RaisePropertyChanged(nameof(FolderPath));

                // Track folder selected
                MonitorHelper.TrackFeature("SingleComponentEditor", "SetManuallyFolder");

                if (model.ApplyTemplateFromFolder(result.Folder))
                    OnTemplateChanged();
            }
            catch (VaultException e)
            {
                Dialogs.ShowError(e.Message);
            }
        }

        /// <summary>
        /// The preferences command takes its arguments by reference, so they are held in a local
        /// first.
        /// </summary>
        private void ShowComponentTypePreferences()
        {
            var args = "Server=Altium.Edp.ComponentSearch.Plugin|PageName=ComponentTypesSettingsForm";
            DXP.Utils.MessageRouterSendCommandToModule("Client:SetupPreferences", ref args, DXP.GlobalVars.Client.GetCurrentView());
        }

        /// <summary>
        /// The commit message goes out first so that edits still open in the grid cells reach the
        /// model before it saves.
        /// </summary>
        private void Save()
        {
            // Save changes in the grids.
            Messenger.Default.Send(new CommitEditsMessage());

            model.Save();
        }

        /// <summary>
        /// Does nothing for an unsaved component or when the client has no open document for the
        /// path.
        /// </summary>
        private void NotifyDocumentTreeChanged()
        {
            if (string.IsNullOrEmpty(model?.FilePath))
                return;

            var serverDoc = GlobalVars.Client.GetDocumentByPath(model.FilePath);
            if (serverDoc != null)
            {
                var notification = new DocumentNotification(DocumentTreeChangedNotificationCode, serverDoc);
                GlobalVars.Client?.BroadcastNotification(notification);
            }
        }

        private void OnSetFocusToEditorMessage(SetFocusToEditorMessage message)
        {
            EditorFocusService.SetFocus();
        }

        /// <summary>
        /// Asks the workspace manager to save the component file by path; does nothing when the
        /// model has no file path.
        /// </summary>
        private void SaveDocument()
        {
            var fileName = model?.FilePath;
            if (string.IsNullOrEmpty(fileName))
                return;

            Utils.MessageRouterSendCommandToModule("WorkspaceManager:SaveObject", $"ObjectKind=DocumentList|SaveMode=Standard|Document1={fileName}", GlobalVars.Client?.GetCurrentView());
        }


        /// <summary>
        /// A successful selection goes out on the private messenger and is handled by
        /// OnPartSearchDataMessage, which applies the part and saves the document.
        /// </summary>
        public void StartPartSearch()
        {
            var partSearchModel = PartSearchEntry.Instance.ShowSelectPartDialog();

            if (partSearchModel.IsSuccess)
                mvvmMessenger.Send(new PartSearchDataMessage(partSearchModel));

        }

        public void UpdateDataFromPartAcquisitionRequest(string requestId, string itemGuid)
        {
            var partSearchModel = PartSearchEntry.Instance.GetPartByAcquisitionRequest(requestId);

            // We need to call this method explicitly before sending the PartSearchDataMessage.
            // If we depend on RequestRequestPartId directly then it will be not up to date.
            model.Component.SetGUID(itemGuid);

            if (partSearchModel.IsSuccess)
                mvvmMessenger.Send(new PartSearchDataMessage(partSearchModel));

        }

        /// <summary>
        /// Routed through the messenger so that OnImportFromVaultMessage wraps any failure in a
        /// ComponentImportException.
        /// </summary>
        public void SaveComponentToConnectedWorkspace(string vaultGUID, string itemGUID, string revisionGUID)
        {
            mvvmMessenger.Send(new ImportComponentFromVaultMessage(vaultGUID, itemGUID, revisionGUID));

        }

        /// <summary>
        /// The All mode also clears datasheets; apart from that, both modes clear parameters unless
        /// only blank ones are to be filled, and clear part choices unless they are skipped. Any
        /// other mode clears nothing.
        /// </summary>
        private void CleanUpBeforeLoadFromPartProvider(PartImportSettings importSettings)
        {
            switch (importSettings.Mode)
            {
                case PartProviderOverwriteModeDialogResult.All:
                    model.ClearDatasheets();
                    if (!importSettings.IsFillOnlyExistingBlankParameters)
                    {
                        model.ClearParameters();
                        ParametersEditor.Reload();
                    }
                    if (!importSettings.IsSkipPartChoices)
                    {
                        model.ClearPartChoices();
                        PartChoicesEditor.PartChoices.Clear();
                    }
                    break;

                case PartProviderOverwriteModeDialogResult.ParametersAndPartChoices:
                    if (!importSettings.IsFillOnlyExistingBlankParameters)
                    {
                        model.ClearParameters();
                        ParametersEditor.Reload();
                    }
                    if (!importSettings.IsSkipPartChoices)
                    {
                        model.ClearPartChoices();
                        PartChoicesEditor.PartChoices.Clear();
                    }
                    break;
            }
        }

        /// <summary>
        /// With addPartChoice, existing part choices are removed from both the model and the editor
        /// before population. The finally block reloads the editors, notifies the tree and
        /// refocuses even when population fails. An AggregateException without a VaultException
        /// inside is rethrown.
        /// </summary>
        public async Task PopulateFromPartSearch(long manufacturerComponentId, bool loadModelsFromProvider, bool addPartChoice)
        {
            // If load from part search, and with Partchoce, will delete old partChoices first.
            if (addPartChoice)
            {
                model.ClearPartChoices();
                PartChoicesEditor.PartChoices.Clear();
            }

            try
            {
                using (new WaitCursor())
                {
                    // Blocks the calling thread while the part-choice editor finishes loading, so
                    // its loader cannot race the model population.
                    WaitForPartChoiceEditor();
                    await model.PopulateFromPartSearch(manufacturerComponentId, loadModelsFromProvider, addPartChoice);
                }
            }
            catch (VaultException e)
            {
                VaultErrorMessageBox.Show(e);
            }
            catch (AggregateException aggregateException)
            {
                var vaultException = aggregateException.InnerExceptions.OfType<VaultException>().FirstOrDefault();
                if (vaultException is not null)
                    VaultErrorMessageBox.Show(vaultException);
                else
                    throw;
            }
            finally
            {
                ReloadComponentSet(true);
                NotifyDocumentTreeChanged();
                EditorFocusService.SetFocus();
            }
        }

        /// <summary>
        /// Polls once per second. For example, if loading ends after three seconds, the loop exits
        /// on its fourth check. Loading is then cancelled in every case, including when it had
        /// already finished.
        /// </summary>
        private void WaitForPartChoiceEditor()
        {
            for (var elapsedTime = 0; elapsedTime < MaxWaitTime && PartChoicesEditor.IsLoading; elapsedTime++)
                Thread.Sleep(TimeSpan.FromSeconds(1));

            PartChoicesEditor.CancelLoading();
        }

        /// <summary>
        /// Parameter names are matched case-sensitively, so only "Comment" and "Description"
        /// refresh the bound Name and Description.
        /// </summary>
        private void OnComponentParameterChanged(ParameterChangedMessage message)
        {
            switch (message.ParameterName)
            {
                case "Comment":
                    RaisePropertyChanged(nameof(Name));
                    break;
                case "Description":
                    RaisePropertyChanged(nameof(Description));
                    break;
            }
        }

        private void OnEditPinMappingMessage(EditPinMappingMessage message)
        {
            PinMappingEditService.SetActiveComponent(model.Component, message.SelectionManager);
            PinMappingEditService.ShowEditor();
        }

        /// <summary>
        /// Tells the pin-mapping service the component changed before broadcasting the tree change.
        /// </summary>
        private void OnDocumentTreeChangedMessage(DocumentTreeChangedMessage message)
        {
            PinMappingEditService.OnComponentChanged(model.Component);
            NotifyDocumentTreeChanged();
        }

        /// <summary>
        /// Paths are compared case-insensitively; the result is null when there are no model
        /// choices or no match.
        /// </summary>
        private ModelEditorViewModel GetViewModelByFileName(string fileName) =>
            ModelChoicesEditor.ModelChoices?.FirstOrDefault(vm => string.Equals(vm.FilePath, fileName, StringComparison.OrdinalIgnoreCase));

        private void OnDocumentNameChangedMessage(DocumentNameChangedMessage message)
        {
            // Ignore components since changes for them will be handled when pin mapping is edited.
            bool isComponent = Path.GetExtension(message.FileName).Equals(".CmpLib", StringComparison.OrdinalIgnoreCase);
            if (isComponent)
                return;

            var vm = GetViewModelByFileName(message.FileName);
            if (vm != null)
            {
                vm.ResetInnerModelNameCache();
                vm.UpdateName();
            }
        }

        private void OnDocumentModifiedMessage(DocumentModifiedMessage message)
        {
            var modelChoices = model.ModelChoices;
            if (modelChoices == null)
                return;

            // Only the first model choice whose AltPath matches, ignoring case, is notified.
            var modelChoice = modelChoices.FirstOrDefault(mc => string.Equals(message.FileName, mc.AltPath, StringComparison.OrdinalIgnoreCase));
            modelChoice?.ModifiedNotify();
        }

        private void OnDocumentSavedMessage(DocumentSavedMessage message)
        {
            var modelChoices = model.ModelChoices;
            if (modelChoices != null)
            {
                var modelChoice = modelChoices.FirstOrDefault(mc => string.Equals(message.FileName, mc.AltPath, StringComparison.OrdinalIgnoreCase));
                modelChoice?.SavedNotify();
            }

            // After a save, a matching editor item also refreshes its preview in addition to its
            // cached name.
            var vm = GetViewModelByFileName(message.FileName);
            if (vm != null)
            {
                vm.ResetInnerModelNameCache();
                vm.UpdateName();
                vm.UpdatePreview();
            }
        }

        private void OnDocumentClosedMessage(DocumentClosedMessage message)
        {
            var modelChoices = model.ModelChoices;
            if (modelChoices == null)
                return;

            // Same first-match lookup by AltPath as for modified and saved documents.
            var modelChoice = modelChoices.FirstOrDefault(mc => string.Equals(message.FileName, mc.AltPath, StringComparison.OrdinalIgnoreCase));
            modelChoice?.ClosedNotify();
        }

        private void OnSetDefaultModelMessage(SetDefaultModelMessage message)
        {
            // The editor is reloaded so every item reflects the new default before focus returns.
            model.SetDefaultModelChoice(message.ModelChoiceViewModel.ModelChoiceModel);
            ModelChoicesEditor.Reload();
            EditorFocusService.SetFocus();
        }

        /// <summary>
        /// As an async void handler, any exception is wrapped in a PartChoiceException and raised
        /// on the captured context, not returned to the sender. Only the first selected part is
        /// used to fill in data, and only when HasAllData is false.
        /// </summary>
        private async void OnAddPartChoiceDataMessage(AddPartChoiceDataMessage message)
        {
            try
            {
                using (new WaitCursor())
                {
                    model.AddPartChoicesFromParts(message.Model.SelectedParts);
                }

                // If this component has no Datasheets, Parameters, Models, Description,,of which are all available from the SupplyChainProvider,
                // the user is saying they want to replace all this information with the information on the part.
                var part = message.Model.SelectedParts.FirstOrDefault();
                if (part != null && !HasAllData)
                {
                    // Part choices are not reloaded here because ReloadAsync follows.
                    await ApplyPartFromSupplyChainAsync(new PartModel(part), reloadsPartChoices: false);
                }

                await PartChoicesEditor.ReloadAsync();
                EditorFocusService.SetFocus();
            }
            catch (Exception e)
            {
                throw new PartChoiceException("Failed to add component part choices: " + e.Message, e);
            }
        }

        /// <summary>
        /// Applies the selected part and then saves the document; failures are wrapped in a
        /// PartSearchException and raised on the captured context.
        /// </summary>
        private async void OnPartSearchDataMessage(PartSearchDataMessage message)
        {
            try
            {
                var part = message.Model.SelectedPart;
                if (part != null)
                {
                    await ApplyPartFromSupplyChainAsync(new PartModel(part), true);
                    SaveDocument();
                }
            }
            catch (Exception e)
            {
                throw new PartSearchException("Failed to load component: " + e.Message, e);
            }
        }

        private async void OnImportFromVaultMessage(ImportComponentFromVaultMessage message)
        {
            try
            {
                // Failures are wrapped in a ComponentImportException and raised on the captured
                // context.
                await ApplyComponentFromVaultAsync(message.VaultGUID, message.ItemGUID, message.RevisionGUID);
            }
            catch (Exception e)
            {
                throw new ComponentImportException("Failed to import component from Server: " + e.Message, e);
            }
        }

        /// <summary>
        /// Acts only on a real change of this model's vault connection. On connect it generates a
        /// missing id, forces the template and type lists to reload by clearing the loaded flag,
        /// and reloads every editor and the template. On disconnect it cancels id generation and
        /// part-choice loading.
        /// </summary>
        private void OnVaultConnectionChangedMessage(VaultConnectionChangedMessage message)
        {
            var wasConnected = IsVaultConnected;
            IsVaultConnected = VaultManager.IsConnected(model.VaultGuid);

            if (wasConnected == IsVaultConnected)
                return;

            ModelHelper.Initialize(dispatcher);

            if (IsVaultConnected)
            {
                if (!HasId)
                    TaskHelper.FireAndForget(GenerateId(), continueOnCapturedContext: false);

                isTemplatesAndComponentTypesLoaded = false;
                ReloadTemplatesAndComponentTypes();
                ModelChoicesEditor.Reload();
                PartChoicesEditor.Reload();
                model.RefreshTemplate();
                ParametersEditor.Reload();
            }
            else
            {
                CancelBackgroundProcesses();
            }
        }

        private void OnComponentTypesChanged(ComponentTypesChangedMessage message)
        {
            // The loaded flag is cleared so the reload below is not skipped.
            isTemplatesAndComponentTypesLoaded = false;
            ReloadTemplatesAndComponentTypes();
         }

        /// <summary>
        /// Points the pin-mapping service at this component only when the document being activated
        /// is this model's CmpLibDoc.
        /// </summary>
        private void OnDocumentActivating(DocumentActivatingMessage message)
        {
            if (message.Document == model.CmpLibDoc)
                PinMappingEditService.SetActiveComponent(model.Component, ModelChoicesEditor.SelectionManager);
        }

        /// <summary>
        /// Saves only when the request names this model's component.
        /// </summary>
        private void OnComponentFileSaveRequested(ComponentFileSaveRequestedMessage message)
        {
            if (message.ComponentDefinition == model.Component)
                Save();
        }

        /// <summary>
        /// The change is marked on the document and forwarded unchanged on the private messenger
        /// for the sub-editors.
        /// </summary>
        private void OnComponentPinMappingModified(ComponentPinMappingModifiedMessage message)
        {
            if (message.ComponentDefinition == model.Component)
            {
                model.CmpLibDoc.SetModified(true);
                mvvmMessenger.Send(message);
            }
        }

        /// <summary>
        /// Parameters are matched by name, ignoring case. Added entries are created only when
        /// absent, while Removed and Changed entries act only on an existing match. For example,
        /// adding "Value" when "value" already exists does nothing.
        /// </summary>
        private void OnComponentParameterListChanged(ComponentParameterListChangedMessage message)
        {
            if (message.ComponentDefinition == model.Component)
            {
                foreach (var param in message.Parameters)
                {
                    var viewModel = ParametersEditor.Parameters.FirstOrDefault(x => string.Equals(x.Name, param.Name, StringComparison.OrdinalIgnoreCase));
                    switch (param.ChangeType)
                    {
                        case ComponentParameterListChangedMessage.ChangeType.Added:
                            if (viewModel is null)
                            {
                                var newVm = ParametersEditor.AddParameter(-1);
                                newVm.Name = param.Name;
                                newVm.Value = param.Value;
                            }

                            break;

                        case ComponentParameterListChangedMessage.ChangeType.Removed:
                            if (viewModel is not null)
                                ParametersEditor.RemoveParameter(viewModel);
                            break;

                        case ComponentParameterListChangedMessage.ChangeType.Changed:
                            if (viewModel is not null)
                            {
                                viewModel.Name = param.Name;
                                viewModel.Value = param.Value;
                            }

                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Runs on the dispatcher and does nothing when CancelGeneratingId has already cleared
        /// IsGeneratingId.
        /// </summary>
        private void FinishGenerateId()
        {
            if (IsGeneratingId)
            {
                IsGeneratingId = false;
                RaisePropertyChanged(nameof(Id));
                ExpandAdvancedPropertiesIfNeeded();
            }
        }

        /// <summary>
        /// GenerateFirstAvailableId is a time-consuming method.Thus it has to be processed asynchronously in the background.
        /// </summary>
        /// <returns></returns>
        private async Task GenerateId()
        {
            CancelGeneratingId();

            if (!IsVaultConnected)
                return;

            var token = (generateIdTokenSource = new CancellationTokenSource()).Token;
            try
            {
                IsGeneratingId = true;
                // Stored for ReleaseToVault, which waits on it before releasing.
                generateIdTask =model.GenerateIdAsync(token)   ;

                await generateIdTask.ConfigureAwait(continueOnCapturedContext: false);

            }
            catch (Exception ex)
            {
                dispatcher.Invoke(new Action(() => Dialogs.ShowError(ex.Message)));
            }
            finally
            {
                if (!token.IsCancellationRequested)
                    finishGenerateIdOperation = dispatcher.BeginInvoke((Action)FinishGenerateId);
            }
        }

        /// <summary>
        /// Sets and announces the folder only when a default folder is found or created.
        /// </summary>
        private void SetDefaultFolder()
        {
            if (ComponentDefaultFolder.TryFindOrCreate(model, out var folder))
            {
                model.SetFolder(folder);
                RaisePropertyChanged(nameof(FolderPath));
            }
        }


        /// <summary>
        /// Any call made while the model is releasing does nothing. Part choices are reloaded only
        /// on request, and afterwards every bound property is announced.
        /// </summary>
        private void ReloadComponentSet(bool reloadsPartChoices)
        {
            if (isReleasing)
                return;

            using (new WaitCursor())
            {
                ParametersEditor.Reload();
                ModelChoicesEditor.Reload();

                if (reloadsPartChoices)
                    PartChoicesEditor.Reload();

                RaisePropertyChanged(string.Empty);
            }
        }

        /// <summary>
        /// Runs once until isTemplatesAndComponentTypesLoaded is cleared. Both lists always start
        /// with their "none" entry; when disconnected that entry is all they hold. Templates are
        /// sorted by name, and component types are built into a tree from parent guids after
        /// ordering by HRID.
        /// </summary>
        private void ReloadTemplatesAndComponentTypes()
        {
            if (isTemplatesAndComponentTypesLoaded)
                return;

            try
            {
                using (new WaitCursor())
                {
                    var groupedTemplates = new List<NameGuidViewModel> { templateNone };
                    var groupedComponentTypes = new List<ComponentTypeViewModel> { componentTypeNone };

                    if (VaultManager.IsConnected(model.VaultGuid))
                    {
                        foreach (var item in model.GetTemplates())
                            groupedTemplates.Add(new TemplateViewModel(item));

                        var componentTypes = TreeItemViewModelFactory.GenerateTree<IULB_Tag, ComponentTypeViewModel>(model.GetComponentTypes().OrderBy(x => x.GetHRID()), x => x.GetGUID(), x => x.GetParentTagGUID(), (x, children) => new ComponentTypeViewModel(x, children));
                        groupedComponentTypes.AddRange(componentTypes);
                    }

                    Templates.ReplaceAllSuppressChangeEvents(groupedTemplates.OrderBy(item => item.Name));
                    ComponentTypes.ReplaceAllSuppressChangeEvents(groupedComponentTypes);

                    // The lists were replaced without change events, so the selected template and
                    // type are re-announced to rebind them to the new items.
                    RaisePropertiesChanged(nameof(Template), nameof(AllowSelectionComponentTemplate));
                    RaisePropertiesChanged(nameof(ComponentType), nameof(CanChangeComponentType));
               }
            }
            catch (Exception ex)
            {
                // The exception is rethrown later on the current dispatcher's loop, not here.
                Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() => throw ex));
            }
            finally
            {
                // Marked loaded even after a failure, so later calls skip reloading until a
                // handler clears the flag.
                isTemplatesAndComponentTypesLoaded = true;
            }
        }

        /// <summary>
        /// Release the component.
        /// </summary>
        /// <param name="silentMode"></param>
        /// <param name="elapsedTime">Total time waiting for the id and checking queued.</param>
        public async Task ReleaseToVault(bool silentMode, int elapsedTime)
        {
            if (generateIdTask is null || generateIdTask.IsCompleted)
            {
                ReleaseToVaultCore(silentMode, elapsedTime);
                return;
            }

            // A release requested while an earlier one is already waiting for the id is dropped.
            if (IsWaitingForGeneratedId)
                return;

            var totalElapsedTime    = elapsedTime;
            try
            {
                var sw = Stopwatch.StartNew();

                IsWaitingForGeneratedId = true;

                EditorFocusService.SetFocus();
                await generateIdTask.ConfigureAwait(continueOnCapturedContext: true);   // Releasing component can only trigger from thed UI thread.

                sw.Stop();
                totalElapsedTime    += Convert.ToInt32(sw.ElapsedMilliseconds);
            }
            catch (TaskCanceledException)
            {
                return;
            }
            finally
            {
                IsWaitingForGeneratedId = false;
            }

            if (HasId)
            {
                ReleaseToVaultCore(silentMode, totalElapsedTime);
            }
         }

        /// <summary>
        /// The stopwatch is paused around model.Release, so the release dialogs are not timed, and
        /// the model's own releaseDuration is added instead. For example, 1700 passed in plus 300
        /// ms here plus 5000 ms release gives 5300+1700=7000.
        /// </summary>
        private void ReleaseToVaultCore(bool silentMode, int elapsedTime)
        {
            var sw    = Stopwatch.StartNew();

            // Save changes in the grids.
            Messenger.Default.Send(new CommitEditsMessage());

            TrackReleaseFeatures();

            bool   released;
            int    releaseDuration;
            try
            {
                // Stops ReloadComponentSet from running while the model releases; cleared in
                // finally even if Release throws.
                isReleasing = true;

                // Part choices are sent to the release only when the part-choice editor reports
                // them as updated.
                var releasePartChoices  = PartChoicesEditor.IsPartChoicesUpdated;

                sw.Stop();
                // The time spent in the release dialogs is not tracked.
                released                = model.Release(silentMode, releasePartChoices, out releaseDuration);
                sw.Start();
            }
            finally
            {
                isReleasing = false;
                dialogsService.StopLoadingProgressDialog();
            }

            if (released)
            {
                sw.Stop();
                elapsedTime += Convert.ToInt32(sw.ElapsedMilliseconds) + releaseDuration; 
                
                EDP.PerformanceAnalytics.TrackFeatureValuePerformance("SCE.ReleaseComponent", elapsedTime);
            }
            else
            {
                // After a failed or declined release, the editors are reloaded, except for part
                // choices, so they show the model's current state.
                ReloadComponentSet(reloadsPartChoices: false);
            }
        }

        /// <summary>
        /// Sends usage counts at release time. Non-symbol models are counted per kind, unreleased
        /// models are counted per kind as new, and one event is sent for each model with a custom
        /// pin mapping.
        /// </summary>
        private void TrackReleaseFeatures()
        {
            MonitorHelper.TrackFeatureValue("SingleComponentEditor", "PCL.Count", PartChoicesEditor.PartChoices.Count());

            // Counts only items that are ParameterViewModel instances, not other entries in the
            // parameter list.
            MonitorHelper.TrackFeatureValue("SingleComponentEditor", "Parameters.Count", ParametersEditor.Parameters.Where(parameter => parameter is ParameterViewModel).Count());
            MonitorHelper.TrackFeatureValue("SingleComponentEditor", "Datasheets.Count", ParametersEditor.DataSheets.Count());
            MonitorHelper.TrackFeatureValue("SingleComponentEditor", "Links.Count", ParametersEditor.ComponentLinks.Count());

            foreach (var modelGroup in ModelChoicesEditor.ModelChoices.Where(mc => !mc.IsSymbol).GroupBy(mc => mc.KindHrid))
            {
                MonitorHelper.TrackFeatureValue("SingleComponentEditor", $"Models.{modelGroup.Key}.Count", modelGroup.Count());
            }

            foreach (var modelGroup in ModelChoicesEditor.ModelChoices.Where(mc => !mc.IsReleased).GroupBy(mc => mc.KindHrid))
            {
                MonitorHelper.TrackFeatureValue("SingleComponentEditor", $"Release.NewModel.{modelGroup.Key}.Count", modelGroup.Count());
            }

            // Track models with custom pin mappings
            var pinMappingOccurs = model.ModelChoices.AsEnumerable()
                .Where(modelChoice => modelChoice.ModelChoice.SupportsPinMapping() && modelChoice.ModelChoice.HasCustomPinMapping())
                .Count();
            for (var i = 0; i < pinMappingOccurs; i++)
                MonitorHelper.TrackFeature("SingleComponentEditor", "CustomPinMappingOccurs");

            foreach (var modelChoice in ModelChoicesEditor.ModelChoices)
                MonitorHelper.TrackFeatureBoolean("SingleComponentEditorModelReuse", $"New{modelChoice.KindHrid}", !modelChoice.IsReleased);

            // A template or type counts as used unless it is the "none" entry.
            MonitorHelper.TrackFeatureBoolean("SingleComponentEditorTemplate", "ReleasedWithTemplate", !(Template is TemplateNoneViewModel));
            MonitorHelper.TrackFeatureBoolean("SingleComponentEditorTemplate", "ReleasedWithComponentType", !(ComponentType is ComponentTypeNoneViewModel));
        }

        internal void LinkToVault(string parameters)
        {
            model.LinkToVault(parameters);
        }

        internal void RefreshModelLink(string filePath)
        {
            GetViewModelByFileName(filePath)?.Refresh();
        }

        /// <summary>
        /// Edits are committed first, then the lists and every editor are reloaded. A missing id
        /// starts background generation, and a missing folder is filled with the default only when
        /// folders are maintained automatically. Vault errors, including ones wrapped in an
        /// AggregateException, and InvalidOperationException are shown as dialogs; other aggregate
        /// failures propagate.
        /// </summary>
        internal void Refresh()
        {
            try
            {
                // Save changes in the grids.
                Messenger.Default.Send(new CommitEditsMessage());

                // Templates list, component types' list need to reload before save as the vault connection will change.
                ReloadTemplatesAndComponentTypes();
                ReloadComponentSet(true);

                // Not awaited: generation continues in the background and ends through
                // FinishGenerateId on the dispatcher.
                if (!HasId)
                    TaskHelper.FireAndForget(GenerateId(), continueOnCapturedContext: false);

                if (!HasFolderPath && MaintainDefaultFolder)
                    SetDefaultFolder();
            }
            catch (VaultException e)
            {
                VaultErrorMessageBox.Show(e);
            }
            catch (AggregateException aggregateException)
            {
                var vaultException = aggregateException.InnerExceptions.OfType<VaultException>().FirstOrDefault();
                if (vaultException is not null)
                    VaultErrorMessageBox.Show(vaultException);
                else
                    throw ;
            }
            catch (InvalidOperationException e)
            {
                Dialogs.ShowError(e.Message);
            }
        }

        /// <summary>
        /// The flag is true only for the duration of the Name setter, so its tracking records a
        /// search-sourced name. The finally block resets the flag even if setting the name throws.
        /// </summary>
        private void SetNameSetFromSearch(string name)
        {
            isNameFromSearch = true;
            try
            {
                Name = name;
            }
            finally
            {
                isNameFromSearch = false;
            }
        }
    }
}
