// Stand-in for the host SDK's vault helper classes (DXP): static *Helper forwarders over the vault interfaces,
// the script directive interface, raw search options and DxpUtils (released-file names, parameter strings).
using System.Collections.Generic;
using System.Linq;

namespace DXP
{
    public interface IScriptDirective
    {
        int Internal_GetAction();
        void SetAction(int argValue);
        object Internal_GetVault();
        void SetVault(object argValue);
        object Internal_GetItem();
        void SetItem(object argValue);
        object Internal_GetRevision();
        void SetRevision(object argValue);
        object Internal_GetItemTags();
        void SetItemTags(object argValue);
        object Internal_GetAddItemLinks();
        void SetAddItemLinks(object argValue);
        object Internal_GetDeleteItemLinks();
        void SetDeleteItemLinks(object argValue);
        object Internal_GetRevisionLinks();
        void SetRevisionLinks(object argValue);
        string GetReleaseNotes();
        void SetReleaseNotes(string argValue);
    }

    public static class IScriptDirectiveHelper
    {
        public static IInterfaceList GetAddItemLinks(IScriptDirective directive) => (IInterfaceList)directive.Internal_GetAddItemLinks();
        public static IInterfaceList GetDeleteItemLinks(IScriptDirective directive) => (IInterfaceList)directive.Internal_GetDeleteItemLinks();
    }

    public static class IEDMS_VaultHelper
    {
        public static IInterfaceList CreateInterfaceList(IEDMS_Vault vault) => vault.CreateInterfaceList();
        public static IULB_Folder CreateFolder(IEDMS_Vault vault) => vault.CreateFolder();
        public static IULB_Item CreateItem(IEDMS_Vault vault) => vault.CreateItem();
        public static IULB_ItemRevision CreateItemRevision(IEDMS_Vault vault) => vault.CreateItemRevision();
        public static IULB_ItemLink CreateItemLink(IEDMS_Vault vault) => vault.CreateItemLink();
        public static IULB_ItemRevisionLink CreateItemRevisionLink(IEDMS_Vault vault) => vault.CreateItemRevisionLink();
        public static IULB_ItemTag CreateItemTag(IEDMS_Vault vault) => vault.CreateItemTag();
        public static IULB_AcquisitionPointer CreateAcquisitionPointer(IEDMS_Vault vault) => vault.CreateAcquisitionPointer();
        public static IEDM_Script CreateScript(IEDMS_Vault vault) => vault.CreateScript();
        public static IEDM_AsyncScriptResult ExecuteScript(IEDMS_Vault vault, string name, IEDM_Script script, TEDMS_VaultFlagSet flags, IEDM_AsyncCallback callback, IEDM_AsyncContext context) =>
            vault.ExecuteScript(name, script, flags, callback, context);
        public static IULB_Folder FolderByGUID(IEDMS_Vault vault, string guid) => vault.FolderByGUID(guid);
        public static IULB_Folder FolderByHRID(IEDMS_Vault vault, string hrid, string parentFolderGuid) => vault.FolderByHRID(hrid, parentFolderGuid);
        public static IULB_ItemRevision ItemRevisionByGUID(IEDMS_Vault vault, string guid) => vault.ItemRevisionByGUID(guid);
        public static IULB_ItemRevision GetLastItemRevision(IEDMS_Vault vault, string itemGuid) => vault.GetLastItemRevision(itemGuid);
        public static IULB_ItemRevisionsResult GetItemRevisionsByGUID(IEDMS_Vault vault, string guids, TEDMS_VaultFlagSet flags, IEDM_AsyncCallback callback, IEDM_AsyncContext context) =>
            vault.GetItemRevisionsByGUID(guids, flags, callback, context);
        public static IULB_DataFoldersResult GetDataFilesForItemRevision(IEDMS_Vault vault, string revisionGuid, TULB_ReleasedFileTypeSet types, TEDMS_VaultFlagSet flags, IEDM_AsyncCallback callback, IEDM_AsyncContext context) =>
            vault.GetDataFilesForItemRevision(revisionGuid, types, flags, callback, context);
    }

    public static class IEDM_AsyncBasicResultHelper
    {
        public static IEDM_Result GetResult(IEDM_AsyncBasicResult result) => result.GetResult();
    }

    public static class IEDM_AsyncScriptResultHelper
    {
        public static IEDM_ScriptResult GetResult(IEDM_AsyncScriptResult result) => result.GetResult();
    }

    public static class IULB_DataFoldersResultHelper
    {
        public static IInterfaceList<IULB_DataFolder> GetDataFolders(IULB_DataFoldersResult result) => result.GetDataFolders();
    }

    public static class IULB_DataFolderHelper
    {
        public static IULB_DataFile GetFile(IULB_DataFolder folder, int index) => folder.GetFile(index);
    }

    public static class IULB_ItemRevisionsResultHelper
    {
        public static IInterfaceList<IULB_ItemRevision> GetItemRevisions(IULB_ItemRevisionsResult result) => result.GetItemRevisions();
    }

    public static class IULB_ItemsResultHelper
    {
        public static IULB_ItemRevision GetFirstItemRevision(IULB_ItemsResult result) => result.GetFirstItemRevision();
    }

    public static class IULB_LifeCycleDefinitionHelper
    {
        public static IULB_ContentTypeLink FindContentTypeLink(IULB_LifeCycleDefinition definition, string contentTypeGuid) =>
            Enumerable.Range(0, definition.GetContentTypeLinkCount()).Select(definition.GetContentTypeLink).FirstOrDefault(l => VaultServer.Same(l.GetContentTypeGUID(), contentTypeGuid));
    }

    public static class IULB_RevisionNamingSchemeHelper
    {
        public static IULB_ContentTypeLink FindContentTypeLink(IULB_RevisionNamingScheme scheme, string contentTypeGuid) =>
            Enumerable.Range(0, scheme.GetContentTypeLinkCount()).Select(scheme.GetContentTypeLink).FirstOrDefault(l => VaultServer.Same(l.GetContentTypeGUID(), contentTypeGuid));
    }

    public static partial class DxpUtils
    {
        public static string ULB_ReleasedFileTypeToString(TULB_ReleasedFileType type) => type == TULB_ReleasedFileType._rftPDF ? "PDF" : "Released";
        public static void SetParameterValue(ref string parameters, string name, string value) => Utils.SetParamterValue(ref parameters, name, value);
    }

    public interface IEDM_RawSearchOptions
    {
        void SetPageSize(int size);
        void SetSearchOrder(string order);
        IEDM_SearchConditionBooleanQuery CreateBooleanCondition();
    }

    public interface IEDM_SearchConditionBooleanQuery { IEDM_SearchConditionBooleanQueryItem AddItem(); }

    public interface IEDM_SearchConditionBooleanQueryItem
    {
        void SetOccur(TEDM_SearchConditionOccur occur);
        IEDM_SearchConditionStrict CreateStrictCondition();
        IEDM_SearchConditionBooleanQuery CreateBooleanCondition();
    }

    public interface IEDM_SearchConditionStrict { IEDM_SearchConditionTerm GetTerm(); }

    public interface IEDM_SearchConditionTerm
    {
        void SetField(string field);
        void SetValue(string value);
    }

    // Raw search over revisions: fields are named by prefix (ContentTypeGUID, LatestRevision, Id "r_<guid>", ItemGUID).
    public class RawSearchOptions : IEDM_RawSearchOptions
    {
        public int PageSize;
        public string Order;
        public RawQuery Query;
        public void SetPageSize(int size) => PageSize = size;
        public void SetSearchOrder(string order) => Order = order;
        public IEDM_SearchConditionBooleanQuery CreateBooleanCondition() => Query = new RawQuery();
    }

    public class RawQuery : IEDM_SearchConditionBooleanQuery, IEDM_SearchConditionBooleanQueryItem, IEDM_SearchConditionStrict, IEDM_SearchConditionTerm
    {
        public readonly List<RawQuery> Items = new List<RawQuery>();
        public TEDM_SearchConditionOccur Occur = TEDM_SearchConditionOccur.TEDM_SearchConditionOccur_Must;
        public RawQuery Sub;
        public string Field, Value;
        public IEDM_SearchConditionBooleanQueryItem AddItem()
        {
            var item = new RawQuery();
            Items.Add(item);
            return item;
        }
        public void SetOccur(TEDM_SearchConditionOccur occur) => Occur = occur;
        public IEDM_SearchConditionStrict CreateStrictCondition() => this;
        public IEDM_SearchConditionBooleanQuery CreateBooleanCondition() => Sub = new RawQuery();
        public IEDM_SearchConditionTerm GetTerm() => this;
        public void SetField(string field) => Field = field;
        public void SetValue(string value) => Value = value;

        public bool Matches(VaultServer vault, UlbItemRevision r)
        {
            if (Sub != null) return Sub.Matches(vault, r);
            if (Field != null) return string.Equals(FieldValue(vault, r), Value, System.StringComparison.OrdinalIgnoreCase);
            var should = Items.Where(i => i.Occur == TEDM_SearchConditionOccur.TEDM_SearchConditionOccur_Should).ToList();
            return Items.Where(i => i.Occur == TEDM_SearchConditionOccur.TEDM_SearchConditionOccur_Must).All(i => i.Matches(vault, r))
                && !Items.Where(i => i.Occur == TEDM_SearchConditionOccur.TEDM_SearchConditionOccur_Not).Any(i => i.Matches(vault, r))
                && (should.Count == 0 || should.Any(i => i.Matches(vault, r)));
        }

        private string FieldValue(VaultServer vault, UlbItemRevision r)
        {
            if (Field.StartsWith("ContentTypeGUID")) return r.ContentTypeGUID.Trim('{', '}');
            if (Field.StartsWith("LatestRevision")) return ReferenceEquals(vault.LatestRevision(r.ItemGUID), r) ? "1" : "0";
            if (Field.StartsWith("ItemGUID")) return VaultServer.Same(r.ItemGUID, Value) ? Value : r.ItemGUID;
            if (Field.StartsWith("Id")) return VaultServer.Same(r.GUID, Value.Substring(System.Math.Min(2, Value.Length))) ? Value : "r_" + r.GUID;
            return null;
        }
    }
}
