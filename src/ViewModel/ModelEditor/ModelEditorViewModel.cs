// Ignore Spelling: pref, pcblib

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DXP;
using EDP;
using SCH;
using SingleComponentEditor.Infrastructure;
using SingleComponentEditor.Infrastructure.Exceptions;
using SingleComponentEditor.Infrastructure.Helpers;
using SingleComponentEditor.Model.ModelChoices;
using SingleComponentEditor.ViewModel.Common;
using SingleComponentEditor.ViewModel.Messages;
using SingleComponentEditor.WpfView.ComponentModels;
using Altium.Controls.Wpf;
using Altium.Controls.Wpf.Dialogs;
using Application = System.Windows.Application;
using DataFormats = System.Windows.DataFormats;
using DragDropEffects = System.Windows.DragDropEffects;
using DragEventArgs = System.Windows.DragEventArgs;
using GlobalVars = DXP.GlobalVars;
using ICommand = System.Windows.Input.ICommand;
using MessageBox = Altium.Controls.Wpf.MessageBox;
using Pref = SingleComponentEditor.Infrastructure.Properties;
using SimpleCommand = Altium.Controls.Wpf.SimpleCommand;
using TaskDialogIcon = DXP.TaskDialogIcon;
using Utils = DXP.Utils;

namespace SingleComponentEditor.ViewModel.ModelEditor;

/// <summary>
/// View model for one model tile in the model-choices editor. It wraps a ModelChoiceModel and
/// exposes bindable name, revision and folder state, plus commands that edit, clone, rename,
/// replace, update or remove the model. UpdateCachedProperties recomputes the cached display values
/// at construction and on every Refresh, and several of those values arrive later through
/// asynchronous callbacks. Pin-mapping messages are received through the messenger until Dispose
/// unregisters the tile and clears the model.
/// </summary>
internal class ModelEditorViewModel : ViewModelBase, IModelEditorViewModel, IDisposable
{
    /// <summary>
    /// Used both to send requests to other view models (default model, document tree change,
    /// pin-mapping edit) and to receive pin-mapping change notices; the registration made with it
    /// must be undone in Dispose.
    /// </summary>
    readonly IMessenger mvvmMessenger;
    ModelChoiceModel model;
    string name;
    /// <summary>
    /// Draws the preview into PreviewHost; it is given the pin-to-pad converter so that selections
    /// pass through the model's pin map.
    /// </summary>
    private readonly PreviewPainter previewPainter;
    bool isUpdatingRevisionInfo;
    string noRevisionInfoReason;
    string revisionStateText;
    Color revisionStateColor;
    string revisionStatus;
    string folderPath;
    bool lifecycleLicenseAvailable;
    bool hasCustomPinMapping;

    /// <summary>
    /// Evaluated on every access; ChooseModel reads it to pick the browsing path.
    /// </summary>
    static IInternalOptions Manager => GlobalVars.Client.GetInternalOptions();

    public UserControl PreviewHost { get; } = new();

    /// <summary>
    /// Null when the parent is unset or is not a ModelChoicesEditorViewModel; the callers that use
    /// ?. tolerate that case.
    /// </summary>
    ModelChoicesEditorViewModel ModelChoicesEditor => ParentViewModel as ModelChoicesEditorViewModel;

    /// <summary>
    /// Leaves the messenger, model, commands and painter at their defaults; the members below that
    /// use them need the other constructor.
    /// </summary>
    public ModelEditorViewModel()
    {
    }

    /// <summary>
    /// Order matters: the commands and the painter must exist before UpdateCachedProperties runs,
    /// because the preview it schedules draws through previewPainter; message registration comes
    /// last.
    /// </summary>
    public ModelEditorViewModel(IMessenger messenger, ModelChoiceModel model, IModelEditorSelectionManager selectionManager)
    {
        mvvmMessenger = messenger;

        this.model = model;

        EditModelCommand = new SimpleCommand(EditModel, CanEditModel);
        RenameModelCommand = new SimpleCommand(RenameModel, CanRenameModel);
        EditPinMappingCommand = new SimpleCommand(EditPinMapping);

        // The lambda reads this.model each time it is called, so the map follows model replacement
        // and yields null after Dispose clears the model; the converter then passes selections
        // through untranslated.
        PinToPadSelectionConverter pinToPadSelectionManager = new(selectionManager, () => this.model?.ModelChoice.GetMapAsString());
        previewPainter = new PreviewPainter(PreviewHost, pinToPadSelectionManager);

        UpdateCachedProperties();

        mvvmMessenger.Register<ComponentPinMappingModifiedMessage>(this, OnComponentPinMappingModified);
    }

    #region Colm3 bindings
    /// <summary>
    /// Display name, filled by UpdateName and RenameModel; the setter raises a change only when the
    /// value actually differs.
    /// </summary>
    public string Name
    {
        get => name;
        set
        {
            if (value == name)
            {
                return;
            }

            name = value;
            RaisePropertyChanged();
        }
    }

    /// <summary>
    /// Only PCB models take part in the default choice: IsDefault mirrors the model's system flag,
    /// and CanBeDefault is true for any PCB model that is not already the default.
    /// </summary>
    public bool IsDefault => model is PcbModel && model.IsSystemModel;
    public bool CanBeDefault => model is PcbModel && !IsDefault;

    public bool IsReleased => model.IsReleased;
    #endregion

    #region Revision info bindings
    /// <summary>
    /// Null and empty both mean "has info", which is why the async callback stores an empty reason
    /// on success.
    /// </summary>
    public bool HasRevisionInfo => string.IsNullOrEmpty(NoRevisionInfoReason);

    public string NoRevisionInfoReason
    {
        get => noRevisionInfoReason;
        set
        {
            if (value == noRevisionInfoReason)
            {
                return;
            }

            noRevisionInfoReason = value;

            // HasRevisionInfo is derived from this value, so both notifications are raised
            // together.
            RaisePropertiesChanged(nameof(NoRevisionInfoReason), nameof(HasRevisionInfo));
        }
    }

    public bool IsUpdatingRevisionInfo
    {
        get => isUpdatingRevisionInfo;
        set
        {
            if (value == isUpdatingRevisionInfo)
            {
                return;
            }

            isUpdatingRevisionInfo = value;
            RaisePropertyChanged();
        }
    }

    /// <summary>
    /// Hide lifecycle items (revision states) if user does not have lifecycle enterprise capabilities
    /// </summary>
    public bool LifecycleLicenseAvailable
    {
        get => lifecycleLicenseAvailable;
        set
        {
            // Unlike the other setters, this one raises a change on every assignment, even when
            // the value is the same.
            lifecycleLicenseAvailable = value;
            RaisePropertyChanged();
        }
    }

    public string RevisionStateText
    {
        get => revisionStateText;
        set
        {
            if (value == revisionStateText)
            {
                return;
            }

            revisionStateText = value;
            RaisePropertyChanged();
        }
    }

    public Color RevisionStateColor
    {
        get => revisionStateColor;
        set
        {
            if (value == revisionStateColor)
            {
                return;
            }

            revisionStateColor = value;
            RaisePropertyChanged();
        }
    }

    public string RevisionStatus
    {
        get => revisionStatus;
        set
        {
            if (value == revisionStatus)
            {
                return;
            }

            revisionStatus = value;
            RaisePropertyChanged();
        }
    }

    public string FolderPath
    {
        get => folderPath;
        set
        {
            if(value == folderPath)
            {
                return;
            }

            folderPath = value;
            // IsFolderPathVisible depends on this value, so it is notified as well.
            RaisePropertiesChanged(nameof(FolderPath), nameof(IsFolderPathVisible));
        }
    }

    /// <summary>
    /// Stays false for released models, and also while the path is empty, which includes the
    /// interval before the asynchronous path lookup returns.
    /// </summary>
    public bool IsFolderPathVisible => !IsReleased && !string.IsNullOrEmpty(FolderPath);
    #endregion

    public bool HasCustomPinMapping
    {
        get => hasCustomPinMapping;
        set
        {
            if (value == hasCustomPinMapping)
            {
                return;
            }
            hasCustomPinMapping = value;
            RaisePropertyChanged();
        }
    }
    /// <summary>
    /// Pin-map editing is offered only for symbol models, the same test that IsSymbol uses.
    /// </summary>
    public bool IsEditPinMappingAvailable => model.ModelKind == "SCHLIB";
    

    internal ModelChoiceModel ModelChoiceModel => model;
    internal string FilePath => model.AltPath;

    internal string ModelKind => model.ModelKind;

    internal string KindHrid => model.KindHrid;
    internal bool IsSymbol => ModelKind == "SCHLIB";

    /// <summary>
    /// Queried from the model's required-model entry on every read, with no caching.
    /// </summary>
    private bool IsReadOnly => model.RequiredModel.GetIsReadOnly() ;

    /// <summary>
    /// The comparison ignores case, so GUIDs that differ only in letter case cause no reload; a
    /// real change is written to the model and then starts the asynchronous folder-path lookup.
    /// </summary>
    string FolderGuid
    {
        get => model.FolderGuid;
        set
        {
            if (string.Equals(value, model.FolderGuid, StringComparison.OrdinalIgnoreCase))
            {
                return;
            }
            model.FolderGuid = value;
            UpdateFolderPath();
        }
    }

    #region Feature implementation
    /// <summary>
    /// Only sends a message carrying this tile; the receiver performs the actual switch.
    /// </summary>
    [Command]
    public void SetDefaultModel()
    {
        mvvmMessenger.Send(new SetDefaultModelMessage(this));
        MonitorHelper.TrackFeature("SingleComponentEditorTileActions", "SetDefault");
    }

    public bool CanSetDefaultModel() => model != null && CanBeDefault && !model.RequiredModel.GetIsReadOnly();

    [Command]
    public void ChooseModel()
    {
        // itemGuid and revisionGuid start empty, and vaultGuid starts as the model's vault; in the
        // release-manager path they are passed by ref, so the browser opens there and writes the
        // selection back.
        string vaultGuid = model.VaultGuid;
        string itemGuid = string.Empty;
        string revisionGuid = string.Empty;

        // The option is read only once it exists; a missing option falls back to the
        // release-manager browser.
        if (Manager.OptionExists("ComponentSearch.UseForModelsBrowsing") && Manager.ReadBoolean("ComponentSearch.UseForModelsBrowsing"))
        {
            IModelIdentifier modelIdentifier;
            // Either a cancelled search or a null identifier leaves the model unchanged.
            if (!Utils.GetComponentSearch().TrySelectModel(model.ModelKind, out modelIdentifier))
            {
                return;
            }
            if (modelIdentifier == null)
            {
                return;
            }
            vaultGuid = modelIdentifier.GetVaultGUID();
            revisionGuid = modelIdentifier.GetRevisionGUID();
            itemGuid = modelIdentifier.GetItemGUID();
        }
        else
        {
            IEDesignData_ReleaseManager releaseManager = GlobalVars.EDesignData.GetState_ReleaseManager();
            string projectItemGuid = string.Empty;
            // Limits browsing to revisions in the released state, filtered by the content type of
            // this model kind and opened at the model's folder.
            var browseOptions = new TBrowseItemsOptionSet {TBrowseItemsOption.eBrowse_RevisionsInReleasedState};
            var contentTypeGuid = ModelHelper.GetModelHelper(model.ModelKind).ContentTypeGuid;
            if (!releaseManager.BrowseReleasedItems(ref vaultGuid, ref itemGuid, ref revisionGuid, projectItemGuid, browseOptions, contentTypeGuid, string.Empty,model.FolderGuid))
            {
                return;
            }
        }

        ReplaceModelCore(vaultGuid, itemGuid, revisionGuid);
    }

    public bool CanChooseModel() => model != null && !model.RequiredModel.GetIsReadOnly();

    /// <summary>
    /// Relinks the model to the chosen revision, reloads its data from the vault, refreshes every
    /// binding and cached value, and then notifies the document tree. A download or vault failure
    /// is reported to the user and stops the sequence, but any earlier step that already succeeded
    /// stays applied.
    /// </summary>
    internal void ReplaceModelCore(string vaultGuid, string itemGuid, string revisionGuid)
    {
        try
        {
            model.ReplaceModelLink(vaultGuid, revisionGuid);

            model.FillFromVaultRevisionGUID(vaultGuid, revisionGuid);
            Refresh();
            mvvmMessenger.Send(new DocumentTreeChangedMessage());

            MonitorHelper.TrackFeature("SingleComponentEditorTileActions", $"Choose.{KindHrid}");
        }
        catch (DownloadException dex)
        {
            Dialogs.ShowError(dex.Message);
        }
        catch (VaultException ex)
        {
            VaultErrorMessageBox.Show(ex);
        }
    }

    /// <summary>
    /// Built in the constructor; edit and rename use CanEditModel as their enable test, while
    /// pin-mapping editing has none.
    /// </summary>
    public ICommand EditModelCommand { get; }
    public ICommand RenameModelCommand { get; }
    public ICommand EditPinMappingCommand { get; }

    /// <summary>
    /// Shows a wait cursor during the download, and shows an error only when the download fails and
    /// also returns a non-empty message; the caller receives only the success flag.
    /// </summary>
    private static bool TryToDownloadFromVault(ModelChoiceModel model, string newFileName = null)
    {
        bool result;
        string message;
        using (new WaitCursor())
        {
            result = model.TryToDownloadFromVault(out message, newFileName);
        }

        if (!result && !string.IsNullOrEmpty(message))
        {
            MessageBox.ShowError(message, @"Error");
        }
        return result;
    }

    private void EditModel()
    {
        try
        {
            // Local models skip the vault handling and open directly.
            if (!model.IsLocal)
            {
                // A read-only model is never offered a copy; it goes straight to the
                // download-and-open path.
                var editModelMode = IsReadOnly
                    ? EditModelModeDialogResult.Modify
                    : AskEditMode();
                switch (editModelMode)
                {
                    case EditModelModeDialogResult.Cancel:
                        return;
                    case EditModelModeDialogResult.Clone:
                        // The clone path returns here because CloneModel opens the copy itself.
                        CloneModel(false);
                        return;
                    default:
                        // A failed download aborts the edit before anything is opened.
                        if (!TryToDownloadFromVault(model))
                        {
                            return;
                        }
                        break;
                }
            }

            model.OpenDocument();
            MonitorHelper.TrackFeature("SingleComponentEditorTileActions", $"Edit.{KindHrid}");
        }
        catch (System.InvalidOperationException ioe)
        {
            Dialogs.ShowError(ioe.Message);
        }
        catch (VaultException ex)
        {
            VaultErrorMessageBox.Show(ex);
        }
    }

    /// <summary>
    /// Counts where-used references under a wait cursor; a count of zero means Modify without
    /// showing any dialog. Otherwise a three-button task dialog is shown, for example "... is being
    /// used by 3 other components." The first button maps to Clone, the second to Modify, and
    /// anything else, including closing the dialog, maps to Cancel.
    /// </summary>
    private EditModelModeDialogResult AskEditMode()
    {
        int whereIsUsedCount;
        using (new WaitCursor())
        {
            whereIsUsedCount = model.GetWhereUsedCount();
        }

        if (whereIsUsedCount == 0)
        {
            return EditModelModeDialogResult.Modify;
        }

        var dialogResult = Dialogs.RunTaskDialog("Edit model", $"{KindHrid} {Name} is being used by {whereIsUsedCount} other components.", 
            new List<string>
            {
                $@"Make a copy\nMake a copy of the {Name} and continue modification. No other component will be affected.",
                $@"Edit shared model\nModify {Name} used in {whereIsUsedCount} components and update them later.",
                "Cancel"
            }, TaskDialogIcon.Question);

        return dialogResult switch
        {
            TaskDialogResult.Nr1 => EditModelModeDialogResult.Clone,
            TaskDialogResult.Nr2 => EditModelModeDialogResult.Modify,
            _ => EditModelModeDialogResult.Cancel,
        };
    }

    /// <summary>
    /// Null model gives false and a local model gives true. For vault models, only an explicit
    /// false from the parent's CanUpdateItem blocks editing, so a missing parent (null result)
    /// still allows it.
    /// </summary>
    private bool CanEditModel()
    {
        if (model == null)
        {
            return false;
        }

        if (model.IsLocal)
        {
            return true;
        }

        return ModelChoicesEditor?.CanUpdateItem(model.Vault, model.ItemGuid) != false;
    }

    public void EditPinMapping()
    {
        // Carries the parent's selection manager, which is null when there is no parent.
        var message = new EditPinMappingMessage(ModelChoicesEditor?.SelectionManager);

        mvvmMessenger.Send(message);
        MonitorHelper.TrackFeature("SingleComponentEditorTileActions", "EditPinMapping");
    }
    #region Clone model
    /// <summary>
    /// The same model object is turned into the copy: its path, released state and name are
    /// overwritten. For that reason the original name, kind, GUIDs, path and default flag are
    /// captured first. When keepOriginalModel is set, those captured values recreate a separate
    /// tile for the original revision.
    /// </summary>
    private static void CloneModel(ModelEditorViewModel modelEditor, bool keepOriginalName, bool keepOriginalModel)
    {
        string modelName = modelEditor.model.Name;
        string modelKind = modelEditor.model.ModelKind;
        string vaultGuid = modelEditor.model.VaultGuid;
        string revisionGuid = modelEditor.model.RevisionGuid;
        string altPath = modelEditor.model.AltPath;
        bool isDefault = modelEditor.IsDefault;

        string newModelName = modelName;
        // Naming starts with "Copy of X". While that name is taken, the counter is raised,
        // producing "Copy 2 of X", then "Copy 3 of X", and so on. Example: if "Copy of R1" and
        // "Copy 2 of R1" both exist, the result is "Copy 3 of R1". The comparison is ordinal and
        // case-sensitive.
        if (!keepOriginalName)
        {
            newModelName = $"Copy of {modelName}";

            int iter = 1;
            while (modelEditor.ModelChoicesEditor.ModelChoices.Any(choice => string.Equals(choice.Name, newModelName)))
            {
                ++iter;
                newModelName = $"Copy {iter} of {modelName}";
            }
        }

        // The local file is copied next to the original, using the new name and the original
        // extension. For example, C:\lib\R1.PcbLib with the name "Copy of R1" becomes C:\lib\Copy
        // of R1.PcbLib. File.Copy does not overwrite, so an existing target throws an IOException,
        // which the caller shows.
        if (keepOriginalModel && !string.IsNullOrEmpty(altPath) && File.Exists(altPath))
        {
            FileInfo fi = new FileInfo(altPath);
            string newAltPath = Path.ChangeExtension(newModelName, fi.Extension);
            newAltPath = Path.Combine(fi.DirectoryName, newAltPath);
            File.Copy(altPath, newAltPath);
            modelEditor.model.AltPath = newAltPath;
        }
        else if (!modelEditor.model.IsLocal && !TryToDownloadFromVault(modelEditor.model, newModelName))
        {
            return;
        }

        // Revision info is recomputed straight after the released state is cleared, so the tile
        // reflects the copy's state.
        modelEditor.model.ClearReleasedState();
        UpdateRevisionInfo(modelEditor);

        if (!keepOriginalName)
        {
            modelEditor.model.Name = newModelName;
        }
        modelEditor.model.OpenDocument();

        // The original revision is re-added as a new tile and given the original name. A captured
        // local path is restored and marked modified on that tile. The default flag moves to it
        // through a SetDefaultModel message.
        if (keepOriginalModel)
        {
            var replacement = modelEditor.ModelChoicesEditor.AddModelViewModel.AddExistingModelCore(modelKind, vaultGuid, revisionGuid);
            replacement.Name = modelName;
            if(!string.IsNullOrEmpty(altPath))
            {
                replacement.model.AltPath = altPath;
                replacement.model.ModelModified = true;
            }
            if (isDefault)
            {
                replacement.SetDefaultModel();
            }
        }
    }

    private void CloneModel(bool keepOriginalModel)
    {
        try
        {
            // Only symbol and footprint copies get a new name; every other kind keeps its name.
            var keepOriginalName = model.ModelKind is not ("SCHLIB" or "PCBLIB");
            // Read before cloning, because the clone alters the model.
            var kindHRID = KindHrid;
            CloneModel(this, keepOriginalName, keepOriginalModel);
            MonitorHelper.TrackFeature("SingleComponentEditorTileActions", $"Clone.{kindHRID}");
        }
        catch (IOException ex)
        {
            Dialogs.ShowError(ex.Message);
        }
        catch (VaultException ex)
        {
            VaultErrorMessageBox.Show(ex);
        }
    }

    [Command]
    public void CloneModel()
    {
        // Only footprint models ask whether to keep the original. No is the default button and
        // Cancel aborts; every other kind is copied in place of the original.
        bool keepOriginalModel = false;
        if(string.Equals(model.ModelKind, "PCBLIB"))
        {
            var cloneMsgBoxResult = MessageBox.Show("Do you want to keep original model?", "Single Component Editor", MessageBoxButton.YesNoCancel, MessageBoxImage.Question, MessageBoxResult.No);
            if (cloneMsgBoxResult == MessageBoxResult.Cancel)
            {
                return;
            }
            keepOriginalModel = (cloneMsgBoxResult == MessageBoxResult.Yes);
        }

        CloneModel(keepOriginalModel);
    }

    [Command]
    public bool CanCloneModel() => model != null && !IsReadOnly && CanEditModel();
    #endregion 
    [Command]
    public void ShowInExplorer()
    {
        // Uses the vault and the current model link to locate the item revision in the vault
        // explorer.
        string vaultGuid = model.Vault.GetVaultGUID();
        string itemGuid = model.ModelLink.GetItemGUID();
        string revisionGuid = model.ModelLink.GetRevisionGUID();
        GlobalVars.EDesignData.GetState_ReleaseManager().ShowInVaultExplorer(vaultGuid, string.Empty, itemGuid, revisionGuid);
        MonitorHelper.TrackFeature("SingleComponentEditorTileActions", $"ShowInExplorer.{KindHrid}");
    }

    [Command]
    public void SelectTargetFolder()
    {
        // A cancelled folder browse leaves the folder unchanged; assigning through FolderGuid also
        // refreshes the displayed path.
        IULB_Folder selectedFolder = null;
        string projectFolderGuid = string.Empty;
        if (!GlobalVars.EDesignData.GetGUIActions().BrowseFolders(model.Vault, string.Empty, string.Empty, null, ref selectedFolder, ref projectFolderGuid, string.Empty))
        {
            return;
        }
        FolderGuid = selectedFolder.GetGUID();
        MonitorHelper.TrackFeature("SingleComponentEditorTileActions", $"SelectTargetFolder.{KindHrid}");
    }

    [Command]
    public void UpdateToLatest()
    {
        try
        {
            // Compares the linked revision with the item's last revision, ignoring case. A missing
            // last revision or the same GUID leaves the model untouched.
            string itemGuid = model.ModelLink.GetItemGUID();
            var itemRevision = model.Vault.GetLastItemRevision(itemGuid);
            if (itemRevision == null)
            {
                return;
            }
            string oldRevisionGuid = model.ModelLink.GetRevisionGUID();
            string newRevisionGuid = itemRevision.GetGUID();

            if (string.Equals(oldRevisionGuid, newRevisionGuid, StringComparison.OrdinalIgnoreCase))
            {
                return;
            }

            // Unlike ReplaceModelCore, this path only reloads through FillFromVaultRevisionGUID
            // and does not call ReplaceModelLink.
            model.FillFromVaultRevisionGUID(model.VaultGuid, newRevisionGuid);
            Refresh();
            mvvmMessenger.Send(new DocumentTreeChangedMessage());
            MonitorHelper.TrackFeature("SingleComponentEditorTileActions", $"UpdateToLatest.{KindHrid}");
        }
        catch (DownloadException dex)
        {
            Dialogs.ShowError(dex.Message);
        }
        catch (VaultException ex)
        {
            VaultErrorMessageBox.Show(ex);
        }
    }

    [Command]
    public void RemoveModel()
    {
        try
        {
            // Tracking happens before removal, so it is recorded even when the parent's removal
            // throws.
            MonitorHelper.TrackFeature("SingleComponentEditorTileActions", $"Remove.{KindHrid}");
            ModelChoicesEditor.RemoveModelPlaceholder(this);
        }
        catch (VaultException ex)
        {
            VaultErrorMessageBox.Show(ex);
        }
    }

    /// <summary>
    /// With no model the tile counts as removable; otherwise a required or read-only model cannot
    /// be removed.
    /// </summary>
    public bool CanRemoveModel()
    {
        if (model == null)
        {
            return true;
        }
        return !model.RequiredModel.GetIsRequired() && !model.RequiredModel.GetIsReadOnly();
    }

    private bool CanRenameModel() => CanEditModel();
    /// <summary>
    /// The download must succeed before the dialog opens. Only the fields the dialog reports as
    /// changed are written back, and Name is copied from model.Name after the write so the view
    /// shows the value the model holds.
    /// </summary>
    private void RenameModel()
    {
        if (!TryToDownloadFromVault(model))
        {
            return;
        }

        RenameModelViewModel viewModel;
        using (new WaitCursor())
        {
            viewModel = new RenameModelViewModel(model);
        }
        var renameCtrl = new RenameComponentModel {DataContext = viewModel};

        if (!DialogContentPresenter.Show(renameCtrl, viewModel.Title, validate: viewModel.CanAccept )) return;

        if (viewModel.IsNameChanged)
        {
            model.Name = viewModel.Name;
            Name = model.Name;
        }
        if (viewModel.IsDescriptionChanged)
        {
            model.Description = viewModel.Description;
        }
    }
    #endregion

    #region Cached properties
    /// <summary>
    /// The name is cleared first and stays empty unless the model has a local path or its vault is
    /// connected.
    /// </summary>
    public void UpdateName()
    {
        Name = string.Empty;
        if (!string.IsNullOrEmpty(FilePath) || VaultManager.IsConnected(model.VaultGuid))
        {
            Name = model.Name;
        }
    }
    public void ResetInnerModelNameCache()
    {
        model.ResetModelNameCache();
    }
    /// <summary>
    /// The model is checked because this runs later from the dispatcher, and Dispose may have
    /// cleared the model by then. No preview is drawn without a path or a vault connection; local
    /// models draw from their file, and others draw the original released file of their revision.
    /// </summary>
    public void UpdatePreview()
    {
        if (model == null)
        {
            return;
        }

        if (!string.IsNullOrEmpty(FilePath) || VaultManager.IsConnected(model.VaultGuid))
        {
            if (model.IsLocal)
            {
                previewPainter.SetLocalFile(model.AltPath, model.ModelNameForPreview);
            }
            else
            {
                previewPainter.SetReleasedFile(model.Vault, model.RevisionGuid, model.GetReleasedFileName(), TULB_ReleasedFileType.eReleasedFileType_Original);
            }
        }
    }
    private void UpdateHasCustomPinMapping()
    {
        // Only footprint and simulation models report a custom map; ModelChoiceModel is the same
        // object as model.
        HasCustomPinMapping = (model.ModelKind == "PCBLIB" || model.ModelKind == "SIM") && ModelChoiceModel.GetHasCustomMap();
    }
    /// <summary>
    /// Static so that CloneModel can call it for any tile. Checks run in order: license flag, then
    /// "Not released", then "Not available" when the vault is disconnected; only after all three
    /// does the asynchronous lookup start. IsUpdatingRevisionInfo stays true until the callback
    /// reaches one of its three branches.
    /// </summary>
    private static void UpdateRevisionInfo(ModelEditorViewModel modelEditor)
    {
        // Hide lifecycle items (revision states) if user does not have lifecycle enterprise capabilities
        modelEditor.LifecycleLicenseAvailable = Utils.GetDXPServerManager()?.GetUserInfo()?.FeatureAllowed("Altium_AFS_Lifecycle") == true;

        if (!modelEditor.IsReleased)
        {
            modelEditor.NoRevisionInfoReason = "Not released";
            return;
        }

        if (!VaultManager.IsConnected(modelEditor.model.VaultGuid))
        {
            modelEditor.NoRevisionInfoReason = "Not available";
            return;
        }

        modelEditor.IsUpdatingRevisionInfo = true;
        VaultHelper.UpdateRevisionInfoAsync(modelEditor.model.Vault, modelEditor.model.RevisionGuid, modelEditor.model.ItemGuid, revisionInfo => 
        {
            if (modelEditor.model?.ModelLink == null)
            {
                return; // model is removed, viewmodel are waiting for garbage collector
            }
            
            // A deleted revision takes precedence over any lifecycle state and is shown in red.
            if (revisionInfo.RevisionStatus == ItemRevisionStatus.Deleted)
            {
                modelEditor.RevisionStateText = "Deleted";
                modelEditor.RevisionStateColor = Colors.Red;
                modelEditor.RevisionStatus = string.Empty; // set as empty string instead of null because it does not fire property update event if is set null
                modelEditor.NoRevisionInfoReason = string.Empty;
            }
            else if (!string.IsNullOrEmpty(revisionInfo.LifeCycleStateHrid))
            {
                modelEditor.RevisionStateText = revisionInfo.LifeCycleStateHrid;
                modelEditor.RevisionStateColor = revisionInfo.LifeCycleStateColor.PcbColorToColor();
                modelEditor.RevisionStatus = revisionInfo.RevisionStatus.GetDescriptionFromEnumValue();
                modelEditor.NoRevisionInfoReason = string.Empty;
            }
            else
            {
                modelEditor.NoRevisionInfoReason = "Not available";
            }
            modelEditor.IsUpdatingRevisionInfo = false;
        });
    }

    private void UpdateFolderPath()
    {
        // The path is cleared first, so the old path and IsFolderPathVisible disappear while the
        // lookup runs; without a vault connection the path stays empty.
        FolderPath = string.Empty;
        if (VaultManager.IsConnected(model.VaultGuid))
        {
            var folder = model.Vault.FolderByGUID(model.FolderGuid);
            VaultHelper.GetFullPathAsync(model.Vault, folder, fullPath =>
            {
                // A cleared model or link means Dispose has run, so the late result is dropped.
                if (model?.ModelLink == null)
                {
                    return; // model is removed, viewmodel are waiting for garbage collector
                }
                FolderPath = fullPath;
            });
        }
    }

    private void UpdateCachedProperties()
    {
        UpdateName();
        // The preview is queued at SystemIdle priority on the current thread's dispatcher, so
        // drawing waits until other pending work on that thread is done; callers are expected to
        // be on the UI thread.
        Dispatcher.CurrentDispatcher.BeginInvoke(new Action(UpdatePreview), DispatcherPriority.SystemIdle);
        // Revision info and folder path may complete later through callbacks; name and pin-mapping
        // flag are set synchronously.
        UpdateRevisionInfo(this);
        UpdateFolderPath();
        UpdateHasCustomPinMapping();
    }
    #endregion
    private void OnComponentPinMappingModified(ComponentPinMappingModifiedMessage message)
    {
        UpdateHasCustomPinMapping();
    }

    public void Refresh()
    {
        // After all bindings are notified, the cached values are recomputed, which can start new
        // asynchronous lookups.
        RaisePropertyChanged(string.Empty); //update all bindings
        UpdateCachedProperties();
    }

    public void Dispose()
    {
        // Unregistering first stops messages from arriving after the model is cleared. Clearing
        // the model makes pending async callbacks return early and makes the converter's map
        // source yield null.
        mvvmMessenger.Unregister<ComponentPinMappingModifiedMessage>(this);
        previewPainter?.Dispose();
        PreviewHost?.Dispose();
        model = null;
    }
}
