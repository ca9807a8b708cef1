// Stand-in for the host SDK's vault interfaces (DXP): the vault, its objects (folders, items, revisions, links, tags,
// content types, lifecycles, revision naming schemes, data files), result objects and scripts.
using System.Collections;
using System.Collections.Generic;

namespace DXP
{
    public interface IInterfaceList : IEnumerable
    {
        int GetCount();
        object Get(int index);
        void Add(object item);
    }

    public interface IInterfaceList<T> : IInterfaceList, IEnumerable<T>
    {
    }

    public interface IEDM_AsyncCallback
    {
        void ReceiveResult(object argResult);
    }

    public interface IEDM_AsyncContext
    {
        void SetParameter(string name, string value);
        string GetParameter(string name);
    }

    public interface IEDM_Result
    {
        bool GetSuccess();
        string GetMessage();
        string GetFirstErrorMessage();
    }

    public interface IEDM_FileResult : IEDM_Result
    {
        string GetFilePath();
    }

    public interface IEDM_ScriptResult : IEDM_Result
    {
    }

    public interface IEDM_RawSearchResult : IEDM_Result
    {
        int GetTotalHits();
    }

    public interface IEDM_AsyncBasicResult
    {
        IEDM_Result GetResult();
    }

    public interface IEDM_AsyncFileResult { IEDM_FileResult GetResult(); }
    public interface IEDM_AsyncScriptResult { IEDM_ScriptResult GetResult(); }
    public interface IEDM_AsyncRawSearchResult { IEDM_RawSearchResult GetResult(); }

    public interface IULB_ItemsResult : IEDM_AsyncBasicResult
    {
        IInterfaceList<IULB_Item> GetItems();
        IInterfaceList<IULB_ItemRevision> GetItemRevisions();
        IULB_Item GetFirstItem();
        IULB_ItemRevision GetFirstItemRevision();
        IULB_Item GetItemByGUID(string guid);
    }

    public interface IULB_ItemRevisionsResult : IEDM_AsyncBasicResult
    {
        IInterfaceList<IULB_ItemRevision> GetItemRevisions();
        IULB_ItemRevision GetFirstItemRevision();
    }

    public interface IULB_FoldersResult : IEDM_AsyncBasicResult { IInterfaceList<IULB_Folder> GetFolders(); }
    public interface IULB_DataFoldersResult : IEDM_AsyncBasicResult
    {
        IInterfaceList<IULB_DataFolder> GetDataFolders();
        IULB_DataFolder GetFirstDataFolder();
    }
    public interface IULB_ContentTypesResult : IEDM_AsyncBasicResult { IULB_ContentType GetFirstContentType(); }
    public interface IULB_TagsResult : IEDM_AsyncBasicResult { IInterfaceList<IULB_Tag> GetTags(); }
    public interface IULB_ItemLinksResult : IEDM_AsyncBasicResult { IInterfaceList<IULB_ItemLink> GetItemLinks(); }
    public interface IULB_ItemRevisionLinksResult : IEDM_AsyncBasicResult { IInterfaceList<IULB_ItemRevisionLink> GetItemRevisionLinks(); }
    public interface IULB_LifeCycleDefinitionsResult : IEDM_AsyncBasicResult { IInterfaceList<IULB_LifeCycleDefinition> GetLifeCycleDefinitions(); }
    public interface IULB_RevisionNamingSchemesResult : IEDM_AsyncBasicResult { IInterfaceList<IULB_RevisionNamingScheme> GetRevisionNamingSchemes(); }
    public interface IULB_GUIDsResult : IEDM_AsyncBasicResult { IStrings GetGUIDs(); }
    public interface IULB_LifeCycleStateChangesResult : IEDM_AsyncBasicResult { IULB_LifeCycleStateChange GetFirstLifeCycleStateChange(); }

    public interface IReservationResult
    {
        string GetHRID();
        TReservationStatus GetResult();
    }

    public interface IULB_Folder
    {
        string GetGUID();
        void SetGUID(string value);
        string GetHRID();
        void SetHRID(string value);
        string GetDescription();
        void SetDescription(string value);
        int GetAttributes();
        void SetAttributes(int value);
        string GetNamingScheme();
        void SetNamingScheme(string value);
        string GetFolderTypeGUID();
        void SetFolderTypeGUID(string value);
        string GetParentFolderGUID();
        void SetParentFolderGUID(string value);
        bool GetCanCreate();
        int GetParameterCount();
        IULB_FolderParameter GetParameter(int index);
        int GetSubFolderCount();
        IULB_Folder GetSubFolder(int index);
    }

    public interface IULB_FolderParameter
    {
        string GetHRID();
        string GetDefaultValue();
    }

    public interface IULB_Item
    {
        string GetGUID();
        void SetGUID(string value);
        string GetHRID();
        void SetHRID(string value);
        string GetFolderGUID();
        void SetFolderGUID(string value);
        string GetContentTypeGUID();
        void SetContentTypeGUID(string value);
        string GetLifeCycleDefinitionGUID();
        void SetLifeCycleDefinitionGUID(string value);
        string GetRevisionNamingSchemeGUID();
        void SetRevisionNamingSchemeGUID(string value);
        bool GetCanUpdate();
    }

    public interface IEDM_Record
    {
        string GetGUID();
    }

    public interface IEDM_Parameter
    {
        string GetHRID();
        string GetParameterName();
        string GetParameterValue();
    }

    public interface IULB_LifeCycleStateChange
    {
        string GetNote();
    }

    public interface IULB_ItemRevision : IEDM_Record
    {
        void SetGUID(string value);
        string GetHRID();
        void SetHRID(string value);
        string GetItemGUID();
        void SetItemGUID(string value);
        string GetItemHRID();
        void SetItemHRID(string value);
        string GetRevisionId();
        string GetName();
        void SetName(string value);
        string GetDescription();
        void SetDescription(string value);
        string GetContentTypeGUID();
        void SetContentTypeGUID(string value);
        string GetAncestorRevisionGUID();
        void SetAncestorRevisionGUID(string value);
        string GetLifeCycleStateGUID();
        string GetSourceVaultGUID();
        bool GetIsActive();
        bool GetIsApplicable();
        double GetReleaseDate();
        string GetComment();
        string GetSourceGUID();
        string GetFolderGUID();
        int GetParameterCount();
        IEDM_Parameter GetParameter(int index);
    }

    public interface IULB_ItemLink
    {
        string GetGUID();
        void SetGUID(string value);
        string GetParentItemGUID();
        void SetParentItemGUID(string value);
        string GetChildItemGUID();
        void SetChildItemGUID(string value);
        string GetLinkTypeGUID();
        void SetLinkTypeGUID(string value);
        void SetParentVaultGUID(string value);
        void SetChildVaultGUID(string value);
        void SetParameter(string name, string value);
    }

    public interface IULB_ItemRevisionLink
    {
        string GetGUID();
        void SetGUID(string value);
        string GetHRID();
        void SetHRID(string value);
        string GetParentVaultGUID();
        void SetParentVaultGUID(string value);
        string GetParentItemRevisionGUID();
        void SetParentItemRevisionGUID(string value);
        string GetChildVaultGUID();
        void SetChildVaultGUID(string value);
        string GetChildItemRevisionGUID();
        void SetChildItemRevisionGUID(string value);
        string GetData();
        void SetData(string value);
    }

    public interface IULB_ItemTag
    {
        string GetItemGUID();
        void SetItemGUID(string value);
        string GetTagGUID();
        void SetTagGUID(string value);
    }

    public interface IULB_Tag
    {
        string GetGUID();
        string GetHRID();
        string GetParentTagGUID();
    }

    public interface IULB_AcquisitionPointer
    {
        void SetGUID(string value);
        void SetHRID(string value);
        void SetSourceGUID(string value);
        void SetSourceVaultGUID(string value);
        void SetObjectType(int value);
    }

    public interface IULB_ContentType
    {
        string GetGUID();
        string GetHRID();
    }

    public interface IULB_ContentTypeLink
    {
        string GetContentTypeGUID();
    }

    public interface IULB_LifeCycleDefinition
    {
        string GetGUID();
        string GetHRID();
        bool GetControlPerContentType();
        int GetContentTypeLinkCount();
        IULB_ContentTypeLink GetContentTypeLink(int index);
    }

    public interface IULB_LifeCycleState
    {
        string GetGUID();
        string GetHRID();
        string GetTextColor();
        bool GetIsInitialState();
        bool GetIsApplicable();
    }

    public interface IULB_RevisionNamingScheme
    {
        string GetGUID();
        string GetHRID();
        bool GetControlPerContentType();
        int GetContentTypeLinkCount();
        IULB_ContentTypeLink GetContentTypeLink(int index);
    }

    public interface IULB_DataFile
    {
        string GetHRID();
    }

    public interface IULB_DataFolder
    {
        string GetHRID();
        int GetFileCount();
        IULB_DataFile GetFile(int index);
    }

    public interface IEDM_Script
    {
        void StartAtomicGroup(string name);
        void AddOption(string option);
        void AddFolder(IULB_Folder folder);
        void AssignItemTags(IInterfaceList itemTags);
        void AddAcquisitionPointer(IULB_AcquisitionPointer pointer);
        void UpdateModelToLatestEx(string modelRevisionGuid, bool value);
    }

    public interface IEDMS_Vault
    {
        string GetVaultGUID();
        string GetHRID();
        string GetDescription();
        bool GetEnabled();
        TEDMS_VaultMode GetMode();
        string GetCatalogURL();
        string GetServiceURL();
        string GetSessionHandle();
        bool IsFeatureSupported(string feature);
        IInterfaceList CreateInterfaceList();
        IEDM_AsyncContext CreateAsyncContext();
        IULB_Folder CreateFolder();
        IULB_Item CreateItem();
        IULB_ItemRevision CreateItemRevision();
        IULB_ItemLink CreateItemLink();
        IULB_ItemRevisionLink CreateItemRevisionLink();
        IULB_ItemTag CreateItemTag();
        IULB_AcquisitionPointer CreateAcquisitionPointer();
        IEDM_Script CreateScript();
        IEDM_AsyncScriptResult ExecuteScript(string name, IEDM_Script script, TEDMS_VaultFlagSet flags, IEDM_AsyncCallback callback = null, IEDM_AsyncContext context = null);
        IULB_Folder FolderByGUID(string guid);
        IULB_Folder FolderByHRID(string hrid, string parentFolderGuid);
        IULB_ItemRevision ItemRevisionByGUID(string guid);
        IULB_ItemRevision GetLastItemRevision(string itemGuid);
        IULB_LifeCycleState LifeCycleStateByGUID(string guid);
        IULB_LifeCycleStateChangesResult GetStateChangesForItemRevision(string revisionGuid, TEDMS_VaultFlagSet flags, IEDM_AsyncCallback callback = null, IEDM_AsyncContext context = null);
        IULB_FoldersResult GetFolders(string parentFolderGuid, string hrid, bool recursive, TEDMS_VaultFlagSet flags, IEDM_AsyncCallback callback = null, IEDM_AsyncContext context = null);
        IULB_FoldersResult GetFolderParentsHierarchy(string folderGuid, TEDMS_VaultFlagSet flags, IEDM_AsyncCallback callback = null);
        IULB_FoldersResult AddFolders(IInterfaceList folders, TEDMS_VaultFlagSet flags);
        IULB_ItemsResult GetItemsByGUID(string itemGuids, TEDMS_GetOptionSet options, TEDMS_VaultFlagSet flags, IEDM_AsyncCallback callback = null, IEDM_AsyncContext context = null);
        IULB_ItemsResult SearchItems(string hrid, string folderGuid, string contentTypeGuid, string name, string parameterName, string parameterValue, int maxCount, TEDMS_GetOptionSet options, TEDMS_VaultFlagSet flags);
        IULB_ItemRevisionsResult GetItemRevisionsByGUID(string revisionGuids, TEDMS_VaultFlagSet flags, IEDM_AsyncCallback callback = null, IEDM_AsyncContext context = null);
        IULB_ItemRevisionsResult GetItemRevisionsBySourceGUID(string sourceGuids, TEDMS_VaultFlagSet flags);
        IULB_GUIDsResult GetItemRevisionGUIDsByParameter(string parameterName, string parameterValue, TEDMS_VaultFlagSet flags);
        IULB_DataFoldersResult GetDataFilesForItemRevision(string revisionGuid, TULB_ReleasedFileTypeSet fileTypes, TEDMS_VaultFlagSet flags, IEDM_AsyncCallback callback = null, IEDM_AsyncContext context = null);
        IULB_ContentTypesResult GetContentTypesByGUID(string guids, TEDMS_VaultFlagSet flags);
        IULB_TagsResult GetTagsForTagFamily(string tagFamilyGuid, TEDMS_VaultFlagSet flags);
        IULB_ItemLinksResult GetItemLinks(string parentItemGuid, string childItemGuid, TEDMS_VaultFlagSet flags);
        IULB_ItemLinksResult GetItemLinksByType(string linkTypeGuid, TEDMS_VaultFlagSet flags, IEDM_AsyncCallback callback, IEDM_AsyncContext context, string parentItemGuid, string childItemGuid);
        IULB_ItemRevisionLinksResult GetItemRevisionLinks(string parentRevisionGuid, string childRevisionGuid, TEDMS_VaultFlagSet flags);
        IULB_LifeCycleDefinitionsResult GetAllLifeCycleDefinitions(TEDMS_VaultFlagSet flags);
        IULB_RevisionNamingSchemesResult GetAllRevisionNamingSchemes(TEDMS_VaultFlagSet flags);
        IEDM_AsyncRawSearchResult RawSearchVault(IEDM_RawSearchOptions options, TEDMS_VaultFlagSet flags);
        IInterfaceList<IReservationResult> ReserveItemHRIDs(string hrids);
    }
}
