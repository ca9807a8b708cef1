// Stand-in for the host SDK's item name generator, vault drag-drop objects, dictionaries (DXP) and component search
// panel (EDP): the generator gives the next free item ids of a folder's naming scheme on the vault stand-in; the
// search panel has no UI and picks the first revision of EDesignDataStub.BrowseSelection, else is cancelled.
using System.Collections.Generic;
using System.Linq;

namespace DXP
{
    public interface IBatchItemNameGenerator
    {
        void RegisterSimpleScheme(IEDMS_Vault vault, string namingScheme, int start);
        void RetrieveNew(bool isSynchronous);
        bool IsRunning();
        void ClearAll();
        string GetNextItemHRID(IEDMS_Vault vault, string namingScheme);
    }

    // Each call gives the next id that is neither used nor reserved in the vault nor already given by this generator.
    public class BatchItemNameGenerator : IBatchItemNameGenerator
    {
        private readonly string contentTypeGuid;
        private readonly HashSet<string> given = new HashSet<string>(System.StringComparer.OrdinalIgnoreCase);
        public BatchItemNameGenerator(IEDMS_Vault vault, IULB_Folder folder, IULB_ContentType contentType) { contentTypeGuid = contentType?.GetGUID(); }
        public void RegisterSimpleScheme(IEDMS_Vault vault, string namingScheme, int start) { }
        public void RetrieveNew(bool isSynchronous) { }
        public bool IsRunning() => false;
        public void ClearAll() => given.Clear();
        public string GetNextItemHRID(IEDMS_Vault vault, string namingScheme)
        {
            var hrid = (vault as VaultServer)?.NextFreeHrid(namingScheme, contentTypeGuid, given) ?? string.Empty;
            given.Add(hrid);
            return hrid;
        }
    }

    public enum CursorIndex { eCursor_No, eCursor_Drag, eCursor_MultiDrag }

    public interface IDragDropObject
    {
        void SetCursorIndex(int index);
        void SetCursor(uint cursor);
    }

    public interface IDragDropServerModel : IDragDropObject
    {
        string GetVaultGUID();
        object Internal_GetRevision();
    }

    public interface IDragDropVaultObject : IDragDropObject
    {
        string GetVaultGUID();
        IInterfaceList<IULB_ItemRevision> GetSelectedRevisions();
    }

    public static class IDragDropVaultObjectHelper
    {
        public static IInterfaceList<IULB_ItemRevision> GetSelectedRevisions(IDragDropVaultObject vaultObject) => vaultObject.GetSelectedRevisions();
    }

    public interface IEDMS_DictionaryWrapper
    {
        IStrings GetItems();
    }

    public interface IEDMS_DictionariesManagerWrapper
    {
        bool HasManagementPermissions();
        void OpenManagementPage();
        IEDMS_DictionaryWrapper GetDictionary(string dictionaryGuid);
        bool ValidateValue(string dictionaryGuid, string value);
    }
}

namespace EDP
{
    public interface IModelIdentifier
    {
        string GetVaultGUID();
        string GetItemGUID();
        string GetRevisionGUID();
    }

    public interface IComponentSearch
    {
        bool TrySelectModel(string modelKind, out IModelIdentifier modelIdentifier);
    }

    public class ComponentSearchStub : IComponentSearch, IModelIdentifier
    {
        private readonly DXP.UlbItemRevision revision;
        private ComponentSearchStub(DXP.UlbItemRevision revision) { this.revision = revision; }
        public string GetVaultGUID() => DXP.VaultServer.Instance.GUID;
        public string GetItemGUID() => revision.ItemGUID;
        public string GetRevisionGUID() => revision.GUID;

        public static readonly IComponentSearch Instance = new ComponentSearchStub(null);

        public bool TrySelectModel(string modelKind, out IModelIdentifier modelIdentifier)
        {
            var picked = (DXP.EDesignDataStub.BrowseSelection ?? new string[0]).Select(DXP.VaultServer.Instance.Revision).FirstOrDefault(r => r != null);
            modelIdentifier = picked == null ? null : new ComponentSearchStub(picked);
            return picked != null;
        }
    }
}

namespace DXP.Filters { internal static class NamespaceMarker { } }
namespace DXP.Event { internal static class NamespaceMarker { } }
namespace DXP.WebClient.UI.Deprecated { internal static class NamespaceMarker { } }
namespace DxpServerSdk.Helpers { internal static class NamespaceMarker { } }
namespace DxpServerSDK.Services { internal static class NamespaceMarker { } }
