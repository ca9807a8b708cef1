/*
 * Wraps one model choice of a library component: it reports whether the model is a local file, a
 * released Vault revision, or both, and keeps its name, revision and folder in step with the model
 * link and the open document. Released revisions are downloaded into a per-revision folder under
 * the component directory. The Fill methods repoint the link at a revision in the component's own
 * vault or in another vault. The client document at AltPath is opened, renamed, saved and closed
 * through the client API. Cached values (model name, revision, released file name) are dropped
 * whenever the link changes, and the ModifiedNotify, SavedNotify and ClosedNotify calls track
 * edits between a document being changed, saved and closed.
 */
using ComponentLib;
using DXP;
using EDP;
using Utils = DXP.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using SingleComponentEditor.Infrastructure.Exceptions;
using SingleComponentEditor.Infrastructure.Helpers;

namespace SingleComponentEditor.Model.ModelChoices
{
    /// <summary>
    /// Subclasses decide where the model name and description are stored; this class caches the
    /// name and drives the Vault and document work shared by all model kinds.
    /// </summary>
    public abstract class ModelChoiceModel : ModelChoiceModelBase, IModelChoiceModel
    {
        /// <summary>
        /// Used only to record failed downloads before they are rethrown as DownloadException.
        /// </summary>
        private static readonly ILogger log = ILogManagerHelper.CreateLogger(IClientAPI_InterfaceHelper.GetLogManager(IClientHelper.GetClientAPI(GlobalVars.Client)), nameof(SingleComponentEditor));
        /// <summary>
        /// Cache for GetReleasedFileName. Null means not yet looked up, and empty means looked up
        /// with no matching file. Every Fill method resets it to null.
        /// </summary>
        private string releasedFileName;
        /// <summary>
        /// Null forces the next ModelName read to call GetModelName. The ModelLink setter and
        /// ResetModelNameCache clear it.
        /// </summary>
        private string modelName;
        private IULB_ItemRevision revision;
        /// <summary>
        /// Set by ModifiedNotify, cleared by ClosedNotify, and checked by SavedNotify so that a
        /// save without edits changes nothing.
        /// </summary>
        private bool hasModifications;

        protected abstract string GetModelName();

        protected abstract void SetModelName(string newName);

        public abstract string ModelNameForPreview { get; }

        public abstract string Description { get; set; }

        public ModelChoiceModel(IModelChoice modelChoice, Infrastructure.LibraryComponent libraryComponent) : base(modelChoice, libraryComponent)
        {
        }

        /// <summary>
        /// With local meaning AltPath is non-empty and released meaning ItemGuid and RevisionGuid
        /// are both non-empty: local and released gives DownloadedFromVault, local only gives
        /// NeverReleased, released only gives InVault, and neither throws.
        /// </summary>
        public ModelState State
        {
            get
            {
                if (IsLocal)
                {
                    return IsReleased ? ModelState.DownloadedFromVault : ModelState.NeverReleased;
                }
                if (IsReleased)
                    return ModelState.InVault;
                throw new Exception($"{ModelKind} model is not a local file nor is linked to Vault.");
            }
        }

        public string Name
        {
            get
            {
                try
                {
                    // A model that exists only in Vault takes its name from the revision comment.
                    // Any exception, including the one State throws for a model that is neither
                    // local nor released, yields an empty name.
                    if (State == ModelState.InVault)
                    {
                        var rev = IEDMS_VaultHelper.ItemRevisionByGUID(Vault, RevisionGuid); 
                        return rev?.GetComment() ?? string.Empty;
                    }
                    return ModelName;
                }
                catch (Exception)
                {
                    return string.Empty;
                }
            }
            set
            {
                try
                {
                    // Writes through ModelName, which also updates the subclass store, and then
                    // renames the open document. A failure shows an error dialog instead of
                    // propagating.
                    ModelName = value;
                    SetDisplayName(value);
                }
                catch (Exception)
                {
                    Dialogs.ShowError("Cannot set " + ModelKind + " library name.");
                }
            }
        }

        public IULB_ItemRevision Revision
        {
            get
            {
                // The revision is loaded lazily and only when a RevisionGuid exists. A null lookup
                // result is not cached, so the next read queries again.
                if (this.revision == null && !string.IsNullOrEmpty(this.RevisionGuid))
                {
                    this.revision = IEDMS_VaultHelper.ItemRevisionByGUID(this.Vault, this.RevisionGuid);
                }
                return this.revision;
            }
            set => this.revision = value;
        }

        public string RequiredModelName => this.RequiredModel.GetID();

        public bool IsSystemModel => this.RequiredModel.GetIsSystemModel();

        public string ModelName
        {
            get => this.modelName ?? (this.modelName = GetModelName());
            set
            {
                // An unchanged value skips SetModelName, so reassigning the same name does not
                // touch the subclass store.
                if (value == this.modelName)
                    return;

                this.modelName = value;
                SetModelName(value);
            }
        }

        public override IModelLink ModelLink
        {
            get => base.ModelLink;
            set {
                base.ModelLink = value;
                // The new link may describe a different model, so the cached name is dropped and
                // reloaded from GetModelName on the next read.
                this.modelName = null;
            }
        }

        public string KindHrid => ModelHelper.GetModelHelper(this.ModelKind).KindHrid;

        public string FileExtension => ModelHelper.GetModelHelper(this.ModelKind).FileExtension;

        public string FolderGuid
        {
            get => this.ModelLink.GetFolderGUID();
            set
            {
                // Any folder change, including the ones made by the Fill and ClearReleasedState
                // methods, marks the owning component modified.
                this.ModelLink.SetFolderGUID(value);
                LibraryComponent.SetModified(true);
            }
        }

        /// <summary>
        /// Get count of another components with links to this component models.
        /// </summary>
        public int GetWhereUsedCount()
        {
            // Collects the parent revision GUIDs of every link that has this revision as its child
            // and skips links without a parent GUID.
            var parentGuidsRaw = VaultHelper
                .GetChildItemRevisionLinks(this.Vault, this.RevisionGuid)
                .Select(rl => rl.GetParentItemRevisionGUID())
                .Where(guid => !string.IsNullOrEmpty(guid));

            // With no parents the count is 0 and no counting query is sent.
            if (!parentGuidsRaw.Any())
                return 0;

            // Duplicates are merged case-insensitively, so "abc" and "ABC" are counted as one
            // parent.
            var parentGuids = new HashSet<string>(parentGuidsRaw, StringComparer.OrdinalIgnoreCase);

            return VaultHelper.CountLatestComponentRevisions(this.Vault, parentGuids, this.LibraryComponent.ItemGuid);
        }

        internal bool GetHasCustomMap() => this.ModelChoice.HasCustomPinMapping();

        internal void OpenDocument()
        {
            // Opens the local file at AltPath. If the result is not an IServerDocument2, nothing
            // is shown.
            var document = IClientHelper.OpenNewDocument(GlobalVars.Client, this.DocumentKind, this.AltPath, this.AltPath, true) as IServerDocument2;
            if (document != null)
            {
                this.ShowDocument(document);
            }
        }

        /// <summary>
        /// Sets the display name to Name before showing, so the tab shows the model name rather
        /// than the file name.
        /// </summary>
        protected virtual void ShowDocument(IServerDocument2 document)
        {
            document.SetDisplayName(this.Name);
            GlobalVars.Client.ShowDocument(document);
        }


        internal void CloseDocument()
        {
            // Only a local model has a file at AltPath that could be open.
            if (!this.IsLocal)
                return;

            var document = IClientHelper.GetDocumentByPath(GlobalVars.Client, this.AltPath);
            if (document != null)
                GlobalVars.Client.CloseDocument(document);
        }

        internal void SetDisplayName(string name)
        {
            var doc = IClientHelper.GetDocumentByPath(GlobalVars.Client, this.AltPath) as IServerDocument2;
            if (doc != null)
            {
                doc.SetDisplayName(name);
            }
            // The last argument is true when no open document was found for AltPath.
            this.LibraryComponent.CmpLibDoc.SetModelDisplayName(this.AltPath, name, null == doc);
        }

        internal bool Save()
        {
            var doc = IClientHelper.GetDocumentByPath(GlobalVars.Client, this.AltPath) as IServerDocument2;
            if (doc == null)
                return false;

            // On a failed save the method returns false and leaves the stored display name
            // unchanged.
            if (!doc.DoFileSave(this.DocumentKind))
                return false;

            this.LibraryComponent.CmpLibDoc.SetModelDisplayName(this.AltPath, this.Name, true);

            return true;
        }

        internal bool TryToDownloadFromVault(out string errorMessage, string newFileName = null)
        {
            // The message stays empty on success. DownloadFromVault turns every failure except
            // DataFolderException into DownloadException, so both catches together cover all
            // failures.
            errorMessage = string.Empty;
            try
            {
                this.DownloadFromVault(this.Vault, this.RevisionGuid, newFileName);
                return true;
            }
            catch (DataFolderException ex)
            {
                errorMessage = ex.Message;
            }
            catch (DownloadException ex)
            {
                errorMessage = ex.Message;
            }
            return false;
        }

        private void DownloadFromVault(IEDMS_Vault sourceVault, string revisionGuid, string newFileName = null)
        {
            try
            {
                // Both argument checks run inside the try block, so the general catch below
                // rethrows them as DownloadException.
                if (string.IsNullOrEmpty(this.LibraryComponent.ComponentDir))
                    throw new ArgumentNullException("ComponentDir");

                if (string.IsNullOrEmpty(revisionGuid))
                    throw new ArgumentNullException(nameof(revisionGuid));

                // The target folder is ComponentDir joined with the revision GUID, for example
                // "C:\comp" and "R1" give "C:\comp\R1". An existing folder is deleted recursively
                // so the download starts from an empty folder.
                var modelDir = System.IO.Path.Combine(this.LibraryComponent.ComponentDir, revisionGuid);
                if (System.IO.Directory.Exists(modelDir))
                    System.IO.Directory.Delete(modelDir, true);

                System.IO.Directory.CreateDirectory(modelDir);

                var path = VaultHelper.DownloadItemRevisionFromVault(sourceVault, revisionGuid, modelDir, this.FileExtension, newFileName);

                // Setting AltPath makes IsLocal true, so a model that was InVault becomes
                // DownloadedFromVault.
                this.ModelLink.SetAltPath(path);
                this.Revision = IEDMS_VaultHelper.ItemRevisionByGUID(sourceVault, revisionGuid);
                this.LibraryComponent.SetModified(true);
            }
            catch (DataFolderException)
            {
                // Rethrown unchanged so callers get the original exception type and message.
                throw;
            }
            catch (Exception ex)
            {
                log.Error($"Cannot download item: '{ex}'");
                throw new DownloadException("Cannot download item: " + ex.Message, ex);
            }
        }

        /// <summary>
        /// Points the link at a revision in the component's own vault. A null revision throws at
        /// GetItemGUID.
        /// </summary>
        public void FillFromLocalRevision(IULB_ItemRevision revision)
        {
            this.Revision = revision;
            this.ItemGuid = revision.GetItemGUID();
            this.RevisionGuid = revision.GetGUID();
            this.Id = revision.GetItemHRID();
            this.RevisionId = revision.GetRevisionId();
            this.FolderGuid = revision.GetFolderGUID();

            // The source link and AltPath are cleared, so the model ends up InVault with no local
            // file.
            this.SourceVaultGUID = null;
            this.SourceItemGUID = null;
            this.SourceRevisionGUID = null;

            this.AltPath = null;
        }

        public void FillFromVaultRevisionGUID(string sourceVaultGuid, string revisionGuid)
        {
            // VaultGuid is copied from the component first so that Vault resolves to the
            // component's vault for the comparison and lookup below.
            this.VaultGuid = this.LibraryComponent.VaultGuid;

            // The GUIDs are compared case-insensitively. A revision from another vault is not
            // linked; the identifiers are cleared and the file is downloaded, which leaves a
            // NeverReleased local model. Download errors go to a dialog, and the component is
            // still marked modified.
            if (string.Equals(sourceVaultGuid, this.VaultGuid, StringComparison.OrdinalIgnoreCase))
                this.FillFromLocalRevision(IEDMS_VaultHelper.ItemRevisionByGUID(this.Vault, revisionGuid));
            else
            {
                var sourceVault = IEDMS_VaultManagerHelper.GetInstalledVaultByGUID(Utils.GetVaultManager(), sourceVaultGuid);
                this.ItemGuid = null;
                this.RevisionGuid = null;
                this.Id = null;
                this.RevisionId = null;
                this.FolderGuid = null;
                try
                {
                    this.DownloadFromVault(sourceVault, revisionGuid, null);
                }
                catch (DataFolderException ex)
                {
                    Dialogs.ShowError(ex.Message);
                }
                catch (DownloadException ex)
                {
                    Dialogs.ShowError(ex.Message);
                }
            }

            // The revision has changed, so the cached released file name no longer applies.
            this.releasedFileName = null;
            this.LibraryComponent.SetModified(true);
        }

        /// <summary>
        /// Turns a downloaded copy into an unreleased local model by clearing every identifier.
        /// When setLinkToSourceRevision is false, the Source GUIDs keep their previous values.
        /// </summary>
        internal void FillFromDownloadedItemRevision(IULB_ItemRevision itemRevision, string sourceVaultGUID, string modelFilePath, bool setLinkToSourceRevision = true)
        {
            this.Revision = itemRevision;
            this.ItemGuid = null;
            this.RevisionGuid = null;
            this.Id = null;
            this.RevisionId = null;
            this.FolderGuid = null;
            if (setLinkToSourceRevision)
            {
                this.SourceVaultGUID = sourceVaultGUID;
                this.SourceItemGUID = itemRevision.GetItemGUID();
                this.SourceRevisionGUID = itemRevision.GetGUID();
            }
            this.ModelLink.SetAltPath(modelFilePath);
            // The cache is set directly, bypassing SetModelName, so the subclass store is not
            // written. Because the model is now NeverReleased, Name returns this value to
            // SetDisplayName.
            this.modelName = itemRevision.GetName();
            this.SetDisplayName(this.Name);
            this.releasedFileName = null;
            this.LibraryComponent.SetModified(true);
        }

        /// <summary>
        /// Goes through the ModelLink setter so the cached model name is dropped.
        /// </summary>
        internal void ReplaceModelLink(string vaultGuid, string revisionGuid) => this.ModelLink = this.LibraryComponent.GetOrCreateModelLink(this.ModelKind, vaultGuid, revisionGuid);

        public string GetReleasedFileName()
        {
            // Downloaded and never-released models return empty without querying the server.
            if (this.State != ModelState.InVault)
                return string.Empty;

            if (this.releasedFileName != null)
                return this.releasedFileName;


            // Asks for the data files of the default released-file type. On failure an error
            // dialog is shown and nothing is cached, so the next call queries again.
            var dataFoldersResult = IEDMS_VaultHelper.GetDataFilesForItemRevision(this.Vault, this.RevisionGuid, new TULB_ReleasedFileTypeSet(TULB_ReleasedFileType.ERFT_Default), new TEDMS_VaultFlagSet(new TEDMS_VaultFlag[1]), null, null);
            if (!IEDM_AsyncBasicResultHelper.GetResult(dataFoldersResult).GetSuccess())
            {
                Dialogs.ShowError("Error loading data files from server: " + IEDM_AsyncBasicResultHelper.GetResult(dataFoldersResult).GetMessage());
                return string.Empty;
            }

            // Set to empty before scanning so that a lookup with no match is cached and not
            // repeated.
            this.releasedFileName = string.Empty;
            var itemFolderFileType = DxpUtils.ULB_ReleasedFileTypeToString(TULB_ReleasedFileType.ERFT_Default);
            // The extension is the client's default extension for DocumentKind with a leading dot
            // added, for example "x" becomes ".x", and it is compared case-insensitively.
            var localFileExt = "." + GlobalVars.Client.GetDefaultExtensionForDocumentKind(this.DocumentKind);
            for (int iDataFolder = 0; iDataFolder < IULB_DataFoldersResultHelper.GetDataFolders(dataFoldersResult).GetCount(); iDataFolder++)
            {
                // Only the first folder whose HRID matches the default type is scanned, and the
                // first file with a matching extension wins. The outer break ends the search after
                // that folder even if none of its files matched.
                if (IULB_DataFoldersResultHelper.GetDataFolders(dataFoldersResult).Get(iDataFolder) is IULB_DataFolder df &&
                    string.Equals(df.GetHRID(), itemFolderFileType, StringComparison.OrdinalIgnoreCase))
                {
                    for(int iFile = 0; iFile < df.GetFileCount(); iFile++)
                    {
                        var fname = IULB_DataFolderHelper.GetFile(df, iFile).GetHRID();
                        if (string.Equals(System.IO.Path.GetExtension(fname), localFileExt, StringComparison.OrdinalIgnoreCase))
                        { 
                            this.releasedFileName = fname;
                            break;
                        }
                    }
                    break;
                }
            }

            return this.releasedFileName;
        }

        /// <summary>
        /// Empty strings make IsReleased false. Id is left as it is, and the FolderGuid setter
        /// marks the component modified.
        /// </summary>
        public void ClearReleasedState()
        {
            this.ItemGuid = string.Empty;
            this.RevisionGuid = string.Empty;
            this.RevisionId = string.Empty;
            this.FolderGuid = string.Empty;
        }

        public void ResetModelNameCache() => this.modelName = null;

        internal void ModifiedNotify() => this.hasModifications = true;

        public void SavedNotify()
        {
            // Without a ModifiedNotify since the last ClosedNotify, a save leaves every flag
            // untouched.
            if (!this.hasModifications) 
                return;

            // The component is marked modified only when the model flag was not yet set or a
            // source link still existed. A saved edit then sets ModelModified and clears the link
            // to the source revision.
            if (!this.ModelModified || !string.IsNullOrEmpty(this.SourceVaultGUID) || !string.IsNullOrEmpty(this.SourceItemGUID) || !string.IsNullOrEmpty(this.SourceRevisionGUID))
            {
                this.LibraryComponent.SetModified(true);
            }
            this.ModelModified = true;
            this.SourceVaultGUID = string.Empty;
            this.SourceItemGUID = string.Empty;
            this.SourceRevisionGUID = string.Empty;
        }


        /// <summary>
        /// Called when the document closes; later saves are ignored until the next ModifiedNotify.
        /// </summary>
        public void ClosedNotify() => this.hasModifications = false;

    }
}
