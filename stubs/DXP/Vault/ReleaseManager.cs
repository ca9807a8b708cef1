// Stand-in for the host's EDesignData server and its release manager (DXP): prepares release scripts for the
// vault stand-in, gives revision ids from the revision naming schemes, and answers browse dialogs without UI.
using System;
using System.IO;
using System.Linq;

namespace DXP
{
    public interface IEDesignData_PreviewFrame
    {
        void SetState_Preview(string filePath, string modelName);
        void SetState_PreviewForReleasedFile(IEDMS_Vault vault, string itemRevisionGuid, string filePath, TULB_ReleasedFileType fileType);
    }

    public static class IEDesignData_PreviewFrameHelper
    {
        public static void SetState_PreviewForReleasedFile(IEDesignData_PreviewFrame frame, IEDMS_Vault vault, string itemRevisionGuid, string filePath, TULB_ReleasedFileType fileType) =>
            frame.SetState_PreviewForReleasedFile(vault, itemRevisionGuid, filePath, fileType);
    }

    public class PreviewFrame : IEDesignData_PreviewFrame
    {
        public string FilePath, ModelName;
        public void SetState_Preview(string filePath, string modelName) { FilePath = filePath; ModelName = modelName; }
        public void SetState_PreviewForReleasedFile(IEDMS_Vault vault, string itemRevisionGuid, string filePath, TULB_ReleasedFileType fileType) => FilePath = filePath;
    }

    public interface IEDesignData_GUIActions
    {
        bool BrowseFolders(IEDMS_Vault vault, string caption, string rootFolderGuid, object parent, ref IULB_Folder selectedFolder, ref string projectFolderGuid, string options);
    }

    public interface IEDesignData_ReleaseManager
    {
        bool PrepareScript(object directive, string documentPath, string documentKind, object script, out string errMsg);
        string GetNextRevision(object vault, int level, object revision);
        void ShowInVaultExplorer(string vaultGuid, string folderGuid, string itemGuid, string revisionGuid);
        bool BrowseReleasedItems(ref string vaultGuid, ref string itemGuid, ref string revisionGuid, string projectGuid, TBrowseItemsOptionSet options, string contentTypeGuid, string filter, string folderGuid);
        bool BrowseMultipleReleasedItems(ref string vaultGuid, ADStrings itemGuids, ADStrings revisionGuids, string projectGuid, TBrowseItemsOptionSet options, string contentTypeGuid, string filter, string folderGuid);
    }

    public static class IEDesignData_ReleaseManagerHelper
    {
        public static bool BrowseReleasedItems(IEDesignData_ReleaseManager manager, ref string vaultGuid, ref string itemGuid, ref string revisionGuid, string projectGuid, TBrowseItemsOptionSet options, string contentTypeGuid, string filter, string folderGuid) =>
            manager.BrowseReleasedItems(ref vaultGuid, ref itemGuid, ref revisionGuid, projectGuid, options, contentTypeGuid, filter, folderGuid);
        public static bool BrowseMultipleReleasedItems(IEDesignData_ReleaseManager manager, ref string vaultGuid, ADStrings itemGuids, ADStrings revisionGuids, string projectGuid, TBrowseItemsOptionSet options, string contentTypeGuid, string filter, string folderGuid) =>
            manager.BrowseMultipleReleasedItems(ref vaultGuid, itemGuids, revisionGuids, projectGuid, options, contentTypeGuid, filter, folderGuid);
    }

    public interface IEDesignData
    {
        IEDMS_Vault GetActiveVault();
        IEDesignData_ReleaseManager GetState_ReleaseManager();
        IEDesignData_GUIActions GetGUIActions();
        void SetInitialRevisionId(object revision, object revisionNamingScheme);
        bool ValidateNamingScheme(string scheme);
        IULB_ItemRevision PrepareRevisionForReleaseExt(IULB_ItemRevision revision, ref string paramList, IStrings errors, out bool cancel, out IInterfaceList revisions);
    }

    public static class IEDesignDataInterfaceHelper
    {
        public static IEDesignData_ReleaseManager GetState_ReleaseManager(IEDesignData data) => data.GetState_ReleaseManager();
        public static IEDesignData_PreviewFrame CreatePreviewFrame(IEDesignData data) => new PreviewFrame();
        public static IULB_ItemRevision GetRevisionForReleaseSilentExt2(IEDesignData data, string vaultGuid, string revisionGuid, string comment, string description,
            TRevisionLevel level, IULB_RevisionNamingScheme scheme, IULB_LifeCycleDefinition lifeCycle, out bool useExistingRevision, out string errorMessage) =>
            ((EDesignDataStub)data).GetRevisionForRelease(vaultGuid, revisionGuid, comment, description, scheme, out useExistingRevision, out errorMessage);
    }

    // Browse dialogs have no UI here: they answer with BrowseSelection (revision GUIDs) or FolderSelection, else "cancelled".
    public class EDesignDataStub : IEDesignData, IEDesignData_ReleaseManager, IEDesignData_GUIActions
    {
        public static readonly EDesignDataStub Instance = new EDesignDataStub();
        public static string[] BrowseSelection;
        public static string FolderSelection;
        private static VaultServer Vault => VaultServer.Instance;

        public IEDMS_Vault GetActiveVault() => Vault;
        public IEDesignData_ReleaseManager GetState_ReleaseManager() => this;
        public IEDesignData_GUIActions GetGUIActions() => this;
        public bool ValidateNamingScheme(string scheme) => VaultServer.IsValidNamingScheme(scheme);

        public void SetInitialRevisionId(object revision, object revisionNamingScheme) =>
            ((UlbItemRevision)revision).SetRevisionId(VaultServer.NextRevisionId(null, (revisionNamingScheme as UlbRevisionNamingScheme)?.InitialRevision));

        public string GetNextRevision(object vault, int level, object revision)
        {
            var rev = (IULB_ItemRevision)revision;
            var item = ((VaultServer)vault).Item(rev.GetItemGUID());
            return VaultServer.NextRevisionId(rev.GetRevisionId(), ((VaultServer)vault).Scheme(item?.RevisionNamingSchemeGUID)?.InitialRevision);
        }

        public IULB_ItemRevision GetRevisionForRelease(string vaultGuid, string revisionGuid, string comment, string description, IULB_RevisionNamingScheme scheme,
            out bool useExistingRevision, out string errorMessage)
        {
            useExistingRevision = false;
            errorMessage = string.Empty;
            var current = VaultServer.Same(vaultGuid, Vault.GUID) ? Vault.Revision(revisionGuid) : null;
            if (current == null)
            {
                errorMessage = "Item revision " + revisionGuid + " not found";
                return null;
            }
            var latest = Vault.LatestRevision(current.ItemGUID);
            var revisionId = VaultServer.NextRevisionId(latest.RevisionId, (scheme as UlbRevisionNamingScheme)?.InitialRevision);
            // true: the caller releases a new revision of the item (it reads the flag inverted)
            useExistingRevision = true;
            return new UlbItemRevision
            {
                GUID = Guid.NewGuid().ToString(), ItemGUID = current.ItemGUID, ItemHRID = current.ItemHRID, RevisionId = revisionId,
                HRID = current.ItemHRID + "-" + revisionId, Name = comment ?? string.Empty, Description = description ?? string.Empty,
                ContentTypeGUID = current.ContentTypeGUID, AncestorRevisionGUID = latest.GUID
            };
        }

        public IULB_ItemRevision PrepareRevisionForReleaseExt(IULB_ItemRevision revision, ref string paramList, IStrings errors, out bool cancel, out IInterfaceList revisions)
        {
            cancel = false;
            var skipItems = Enumerable.Range(0, errors?.GetCount() ?? 0).Select(errors.GetItem).ToList();
            var itemRevisions = Vault.Revisions.Where(r => VaultServer.Same(r.ItemGUID, revision.GetItemGUID())).Select(r => r.GUID).ToList();
            // the components whose latest revision uses the item: the dialog offers them all for update
            var users = Vault.RevisionLinks.Where(l => itemRevisions.Any(g => VaultServer.Same(g, l.ChildItemRevisionGUID)))
                .Select(l => Vault.Revision(l.ParentItemRevisionGUID))
                .Where(r => r != null && Vault.LatestRevision(r.ItemGUID) == r && !skipItems.Any(g => VaultServer.Same(g, r.ItemGUID)))
                .Distinct().Cast<IULB_ItemRevision>().ToList();
            revisions = users.Count == 0 ? null : new InterfaceList<IULB_ItemRevision>(users);
            return revision;
        }

        public bool PrepareScript(object directive, string documentPath, string documentKind, object script, out string errMsg)
        {
            errMsg = string.Empty;
            if (!(script is VaultScript vaultScript) || !(directive is IScriptDirective scriptDirective))
            {
                errMsg = "Unknown script or directive";
                return false;
            }
            if ((TScriptAction)scriptDirective.Internal_GetAction() != TScriptAction.Action_SkipRevision && !File.Exists(documentPath))
            {
                errMsg = "Document " + documentPath + " not found";
                return false;
            }
            vaultScript.AddRelease(scriptDirective, documentPath, documentKind);
            // a component library gives the revision the parameters of the released component
            if (string.Equals(documentKind, "CmpLib", StringComparison.OrdinalIgnoreCase) && scriptDirective.Internal_GetRevision() is UlbItemRevision revision)
            {
                var hrid = ((IULB_Item)scriptDirective.Internal_GetItem())?.GetHRID();
                var component = ComponentLib.ComponentLibraryDocument.Load(documentPath).ComponentSet?.AllComponents().FirstOrDefault(c => c.ItemHrid == hrid);
                foreach (var parameter in component?.Parameters.Items ?? Enumerable.Empty<ComponentLib.IParameter>())
                    revision.Parameters[parameter.GetName()] = parameter.GetValue();
            }
            // a model's library file gives the revision the name of the model it holds
            var modelName = ModelName(documentPath, documentKind);
            if (modelName != null && scriptDirective.Internal_GetRevision() is UlbItemRevision modelRevision)
                modelRevision.Name = modelName;
            return true;
        }

        private static string ModelName(string path, string kind)
        {
            switch (kind?.ToUpperInvariant())
            {
                case "SCHLIB":
                    var schLib = new SCH.SchLib();
                    schLib.LoadFromFile(path);
                    return schLib.Components.FirstOrDefault()?.GetState_LibReference();
                case "PCBLIB":
                    var pcbLib = new PCB.PcbLibrary();
                    new PCB.PcbLibraryLoaderSaver().LoadFromFile(pcbLib, path);
                    return pcbLib.Components.FirstOrDefault()?.GetState_Pattern();
                case "SIMMODEL":
                    return SCH.SimImplementationFile.Load(path).GetModelName();
                default:
                    return null;
            }
        }

        public void ShowInVaultExplorer(string vaultGuid, string folderGuid, string itemGuid, string revisionGuid)
        {
        }

        public bool BrowseReleasedItems(ref string vaultGuid, ref string itemGuid, ref string revisionGuid, string projectGuid, TBrowseItemsOptionSet options, string contentTypeGuid, string filter, string folderGuid)
        {
            var rev = Vault.Revision(BrowseSelection?.FirstOrDefault());
            if (rev == null) return false;
            vaultGuid = Vault.GUID;
            itemGuid = rev.ItemGUID;
            revisionGuid = rev.GUID;
            return true;
        }

        public bool BrowseMultipleReleasedItems(ref string vaultGuid, ADStrings itemGuids, ADStrings revisionGuids, string projectGuid, TBrowseItemsOptionSet options, string contentTypeGuid, string filter, string folderGuid)
        {
            var revs = (BrowseSelection ?? new string[0]).Select(Vault.Revision).Where(r => r != null).ToList();
            if (revs.Count == 0) return false;
            vaultGuid = Vault.GUID;
            foreach (var rev in revs)
            {
                itemGuids.Add(rev.ItemGUID);
                revisionGuids.Add(rev.GUID);
            }
            return true;
        }

        public bool BrowseFolders(IEDMS_Vault vault, string caption, string rootFolderGuid, object parent, ref IULB_Folder selectedFolder, ref string projectFolderGuid, string options)
        {
            selectedFolder = vault?.FolderByGUID(FolderSelection);
            return selectedFolder != null;
        }
    }

    public static partial class GlobalVars
    {
        public static IEDesignData EDesignData => EDesignDataStub.Instance;
    }
}
