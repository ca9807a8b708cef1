// Stand-in for the host SDK's item name generator, vault drag-drop object and dictionaries (DXP): the generator
// gives the next free item ids of a folder's naming scheme on the vault stand-in.
using System.Collections.Generic;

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

    public interface IDragDropVaultObject
    {
        IInterfaceList<IULB_ItemRevision> GetSelectedRevisions();
    }

    public static class IDragDropVaultObjectHelper
    {
        public static IInterfaceList<IULB_ItemRevision> GetSelectedRevisions(IDragDropVaultObject vaultObject) => vaultObject.GetSelectedRevisions();
    }

    public interface IEDMS_DictionaryWrapper
    {
    }
}

namespace DXP.Filters { internal static class NamespaceMarker { } }
namespace DXP.Event { internal static class NamespaceMarker { } }
namespace DXP.WebClient.UI.Deprecated { internal static class NamespaceMarker { } }
namespace DxpServerSdk.Helpers { internal static class NamespaceMarker { } }
namespace DxpServerSDK.Services { internal static class NamespaceMarker { } }
