// Stand-in for the host SDK's vault objects (DXP): plain in-memory folders, items, revisions, links, tags,
// lifecycles, naming schemes, data folders, lists and result objects of the vault stand-in.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace DXP
{
    public class InterfaceList<T> : IInterfaceList<T>
    {
        public readonly List<T> Items;
        public InterfaceList(IEnumerable<T> items = null) { Items = items?.ToList() ?? new List<T>(); }
        public int GetCount() => Items.Count;
        public object Get(int index) => Items[index];
        public void Add(object item) => Items.Add((T)item);
        public IEnumerator<T> GetEnumerator() => Items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => Items.GetEnumerator();
    }

    public class AsyncContext : IEDM_AsyncContext
    {
        private readonly Dictionary<string, string> values = new Dictionary<string, string>();
        public void SetParameter(string name, string value) => values[name] = value;
        public string GetParameter(string name) => values.TryGetValue(name, out var v) ? v : string.Empty;
    }

    public class VaultResult : IEDM_FileResult, IEDM_ScriptResult, IEDM_RawSearchResult
    {
        public bool Success = true;
        public List<string> Errors = new List<string>();
        public string FilePath = string.Empty;
        public int TotalHits;
        public VaultResult(string error = null) { if (error != null) { Success = false; Errors.Add(error); } }
        public bool GetSuccess() => Success;
        public string GetMessage() => Errors.Count == 0 ? string.Empty : string.Join("; ", Errors);
        public string GetFirstErrorMessage() => Errors.FirstOrDefault() ?? string.Empty;
        public string GetFilePath() => FilePath;
        public int GetTotalHits() => TotalHits;
        public override string ToString() => Success ? "Success" : GetMessage();
    }

    public class VaultResults : IULB_ItemsResult, IULB_ItemRevisionsResult, IULB_FoldersResult, IULB_DataFoldersResult, IULB_ContentTypesResult,
        IULB_TagsResult, IULB_ItemLinksResult, IULB_ItemRevisionLinksResult, IULB_LifeCycleDefinitionsResult, IULB_RevisionNamingSchemesResult,
        IULB_GUIDsResult, IULB_LifeCycleStateChangesResult, IEDM_AsyncFileResult, IEDM_AsyncScriptResult, IEDM_AsyncRawSearchResult
    {
        public VaultResult Result = new VaultResult();
        public List<object> Objects = new List<object>();
        public List<IULB_ItemRevision> Revisions = new List<IULB_ItemRevision>();
        public VaultResults(IEnumerable<object> objects = null, string error = null)
        {
            if (objects != null) Objects.AddRange(objects);
            if (error != null) Result = new VaultResult(error);
        }
        private InterfaceList<T> Of<T>() => new InterfaceList<T>(Objects.OfType<T>());
        public IEDM_Result GetResult() => Result;
        IEDM_FileResult IEDM_AsyncFileResult.GetResult() => Result;
        IEDM_ScriptResult IEDM_AsyncScriptResult.GetResult() => Result;
        IEDM_RawSearchResult IEDM_AsyncRawSearchResult.GetResult() => Result;
        public IInterfaceList<IULB_Item> GetItems() => Of<IULB_Item>();
        public IInterfaceList<IULB_ItemRevision> GetItemRevisions() => new InterfaceList<IULB_ItemRevision>(Revisions.Concat(Objects.OfType<IULB_ItemRevision>()));
        public IULB_Item GetFirstItem() => GetItems().FirstOrDefault();
        public IULB_ItemRevision GetFirstItemRevision() => GetItemRevisions().FirstOrDefault();
        public IULB_Item GetItemByGUID(string guid) => GetItems().FirstOrDefault(i => VaultServer.Same(i.GetGUID(), guid));
        public IInterfaceList<IULB_Folder> GetFolders() => Of<IULB_Folder>();
        public IInterfaceList<IULB_DataFolder> GetDataFolders() => Of<IULB_DataFolder>();
        public IULB_DataFolder GetFirstDataFolder() => GetDataFolders().FirstOrDefault();
        public IULB_ContentType GetFirstContentType() => Of<IULB_ContentType>().FirstOrDefault();
        public IInterfaceList<IULB_Tag> GetTags() => Of<IULB_Tag>();
        public IInterfaceList<IULB_ItemLink> GetItemLinks() => Of<IULB_ItemLink>();
        public IInterfaceList<IULB_ItemRevisionLink> GetItemRevisionLinks() => Of<IULB_ItemRevisionLink>();
        public IInterfaceList<IULB_LifeCycleDefinition> GetLifeCycleDefinitions() => Of<IULB_LifeCycleDefinition>();
        public IInterfaceList<IULB_RevisionNamingScheme> GetRevisionNamingSchemes() => Of<IULB_RevisionNamingScheme>();
        public IULB_LifeCycleStateChange GetFirstLifeCycleStateChange() => Objects.OfType<IULB_LifeCycleStateChange>().FirstOrDefault();
        public IStrings GetGUIDs()
        {
            var strings = new ADStrings();
            foreach (var s in Objects.OfType<string>()) strings.Add(s);
            return strings;
        }
    }

    public class ReservationResult : IReservationResult
    {
        public string HRID;
        public TReservationStatus Status;
        public string GetHRID() => HRID;
        public TReservationStatus GetResult() => Status;
    }

    public class UlbFolder : IULB_Folder
    {
        public VaultServer Vault;
        public string GUID = string.Empty, HRID = string.Empty, Description = string.Empty, NamingScheme = string.Empty;
        public string FolderTypeGUID = string.Empty, ParentFolderGUID = string.Empty;
        public int Attributes;
        public List<UlbFolderParameter> Parameters = new List<UlbFolderParameter>();
        public string GetGUID() => GUID;
        public void SetGUID(string value) => GUID = value ?? string.Empty;
        public string GetHRID() => HRID;
        public void SetHRID(string value) => HRID = value ?? string.Empty;
        public string GetDescription() => Description;
        public void SetDescription(string value) => Description = value ?? string.Empty;
        public int GetAttributes() => Attributes;
        public void SetAttributes(int value) => Attributes = value;
        public string GetNamingScheme() => NamingScheme;
        public void SetNamingScheme(string value) => NamingScheme = value ?? string.Empty;
        public string GetFolderTypeGUID() => FolderTypeGUID;
        public void SetFolderTypeGUID(string value) => FolderTypeGUID = value ?? string.Empty;
        public string GetParentFolderGUID() => ParentFolderGUID;
        public void SetParentFolderGUID(string value) => ParentFolderGUID = value ?? string.Empty;
        public bool GetCanCreate() => true;
        public int GetParameterCount() => Parameters.Count;
        public IULB_FolderParameter GetParameter(int index) => Parameters[index];
        private List<UlbFolder> SubFolders() => Vault?.SubFolders(GUID) ?? new List<UlbFolder>();
        public int GetSubFolderCount() => SubFolders().Count;
        public IULB_Folder GetSubFolder(int index) => SubFolders()[index];
    }

    public class UlbFolderParameter : IULB_FolderParameter
    {
        public string HRID, DefaultValue;
        public string GetHRID() => HRID;
        public string GetDefaultValue() => DefaultValue;
    }

    public class UlbItem : IULB_Item
    {
        public string GUID = string.Empty, HRID = string.Empty, FolderGUID = string.Empty, ContentTypeGUID = string.Empty;
        public string LifeCycleDefinitionGUID = string.Empty, RevisionNamingSchemeGUID = string.Empty;
        public string GetGUID() => GUID;
        public void SetGUID(string value) => GUID = value ?? string.Empty;
        public string GetHRID() => HRID;
        public void SetHRID(string value) => HRID = value ?? string.Empty;
        public string GetFolderGUID() => FolderGUID;
        public void SetFolderGUID(string value) => FolderGUID = value ?? string.Empty;
        public string GetContentTypeGUID() => ContentTypeGUID;
        public void SetContentTypeGUID(string value) => ContentTypeGUID = value ?? string.Empty;
        public string GetLifeCycleDefinitionGUID() => LifeCycleDefinitionGUID;
        public void SetLifeCycleDefinitionGUID(string value) => LifeCycleDefinitionGUID = value ?? string.Empty;
        public string GetRevisionNamingSchemeGUID() => RevisionNamingSchemeGUID;
        public void SetRevisionNamingSchemeGUID(string value) => RevisionNamingSchemeGUID = value ?? string.Empty;
        public bool GetCanUpdate() => true;
    }

    public class UlbItemRevision : IULB_ItemRevision
    {
        public string GUID = string.Empty, HRID = string.Empty, ItemGUID = string.Empty, ItemHRID = string.Empty, RevisionId = string.Empty;
        public string Name = string.Empty, Description = string.Empty, ContentTypeGUID = string.Empty, AncestorRevisionGUID = string.Empty;
        public string LifeCycleStateGUID = string.Empty, SourceVaultGUID, SourceGUID = string.Empty, ReleaseNotes = string.Empty, FolderGUID = string.Empty;
        public string Comment = string.Empty;
        public double ReleaseDate = System.DateTime.Now.ToOADate();
        public bool IsActive = true, IsApplicable = true;
        public Dictionary<string, string> Parameters = new Dictionary<string, string>(System.StringComparer.OrdinalIgnoreCase);
        public List<string> Files = new List<string>();
        public string GetGUID() => GUID;
        public void SetGUID(string value) => GUID = value ?? string.Empty;
        public string GetHRID() => HRID;
        public void SetHRID(string value) => HRID = value ?? string.Empty;
        public string GetItemGUID() => ItemGUID;
        public void SetItemGUID(string value) => ItemGUID = value ?? string.Empty;
        public string GetItemHRID() => ItemHRID;
        public void SetItemHRID(string value) => ItemHRID = value ?? string.Empty;
        public string GetRevisionId() => RevisionId;
        public void SetRevisionId(string value) => RevisionId = value ?? string.Empty;
        public string GetName() => Name;
        public void SetName(string value) => Name = value ?? string.Empty;
        public string GetDescription() => Description;
        public void SetDescription(string value) => Description = value ?? string.Empty;
        public string GetContentTypeGUID() => ContentTypeGUID;
        public void SetContentTypeGUID(string value) => ContentTypeGUID = value ?? string.Empty;
        public string GetAncestorRevisionGUID() => AncestorRevisionGUID;
        public void SetAncestorRevisionGUID(string value) => AncestorRevisionGUID = value ?? string.Empty;
        public string GetLifeCycleStateGUID() => LifeCycleStateGUID;
        public string GetSourceVaultGUID() => SourceVaultGUID;
        public bool GetIsActive() => IsActive;
        public bool GetIsApplicable() => IsApplicable && VaultServer.Instance.LifeCycleStateByGUID(LifeCycleStateGUID)?.GetIsApplicable() != false;
        public double GetReleaseDate() => ReleaseDate;
        public string GetComment() => Comment;
        public string GetSourceGUID() => SourceGUID;
        public string GetFolderGUID() => FolderGUID;
        public int GetParameterCount() => Parameters.Count;
        public IEDM_Parameter GetParameter(int index) => new UlbParameter { Name = Parameters.Keys.ElementAt(index), Value = Parameters.Values.ElementAt(index) };
        public UlbItemRevision Clone() => (UlbItemRevision)MemberwiseClone();
    }

    public class UlbItemLink : IULB_ItemLink
    {
        public string GUID = string.Empty, ParentItemGUID = string.Empty, ChildItemGUID = string.Empty, LinkTypeGUID = string.Empty;
        public string ParentVaultGUID = string.Empty, ChildVaultGUID = string.Empty;
        public Dictionary<string, string> Parameters = new Dictionary<string, string>(System.StringComparer.OrdinalIgnoreCase);
        public string GetGUID() => GUID;
        public void SetGUID(string value) => GUID = value ?? string.Empty;
        public string GetParentItemGUID() => ParentItemGUID;
        public void SetParentItemGUID(string value) => ParentItemGUID = value ?? string.Empty;
        public string GetChildItemGUID() => ChildItemGUID;
        public void SetChildItemGUID(string value) => ChildItemGUID = value ?? string.Empty;
        public string GetLinkTypeGUID() => LinkTypeGUID;
        public void SetLinkTypeGUID(string value) => LinkTypeGUID = value ?? string.Empty;
        public void SetParentVaultGUID(string value) => ParentVaultGUID = value ?? string.Empty;
        public void SetChildVaultGUID(string value) => ChildVaultGUID = value ?? string.Empty;
        public void SetParameter(string name, string value) => Parameters[name] = value ?? string.Empty;
    }

    public class UlbParameter : IEDM_Parameter
    {
        public string Name, Value;
        public string GetHRID() => Name;
        public string GetParameterName() => Name;
        public string GetParameterValue() => Value;
    }

    public class UlbLifeCycleStateChange : IULB_LifeCycleStateChange
    {
        public string Note;
        public string GetNote() => Note;
    }

    public class UlbItemRevisionLink : IULB_ItemRevisionLink
    {
        public string GUID = string.Empty, HRID = string.Empty, ParentVaultGUID = string.Empty, ParentItemRevisionGUID = string.Empty;
        public string ChildVaultGUID = string.Empty, ChildItemRevisionGUID = string.Empty, Data = string.Empty;
        public string GetGUID() => GUID;
        public void SetGUID(string value) => GUID = value ?? string.Empty;
        public string GetHRID() => HRID;
        public void SetHRID(string value) => HRID = value ?? string.Empty;
        public string GetParentVaultGUID() => ParentVaultGUID;
        public void SetParentVaultGUID(string value) => ParentVaultGUID = value ?? string.Empty;
        public string GetParentItemRevisionGUID() => ParentItemRevisionGUID;
        public void SetParentItemRevisionGUID(string value) => ParentItemRevisionGUID = value ?? string.Empty;
        public string GetChildVaultGUID() => ChildVaultGUID;
        public void SetChildVaultGUID(string value) => ChildVaultGUID = value ?? string.Empty;
        public string GetChildItemRevisionGUID() => ChildItemRevisionGUID;
        public void SetChildItemRevisionGUID(string value) => ChildItemRevisionGUID = value ?? string.Empty;
        public string GetData() => Data;
        public object MemberwiseCopy() => MemberwiseClone();
        public void SetData(string value) => Data = value ?? string.Empty;
    }

    public class UlbItemTag : IULB_ItemTag
    {
        public string ItemGUID = string.Empty, TagGUID = string.Empty;
        public string GetItemGUID() => ItemGUID;
        public void SetItemGUID(string value) => ItemGUID = value ?? string.Empty;
        public string GetTagGUID() => TagGUID;
        public void SetTagGUID(string value) => TagGUID = value ?? string.Empty;
    }

    public class UlbTag : IULB_Tag
    {
        public string GUID, HRID, ParentTagGUID, TagFamilyGUID; // a root tag has no parent: null
        public string GetGUID() => GUID;
        public string GetHRID() => HRID;
        public string GetParentTagGUID() => ParentTagGUID;
    }

    public class UlbAcquisitionPointer : IULB_AcquisitionPointer
    {
        public string GUID, HRID, SourceGUID, SourceVaultGUID;
        public int ObjectType;
        public void SetGUID(string value) => GUID = value;
        public void SetHRID(string value) => HRID = value;
        public void SetSourceGUID(string value) => SourceGUID = value;
        public void SetSourceVaultGUID(string value) => SourceVaultGUID = value;
        public void SetObjectType(int value) => ObjectType = value;
    }

    public class UlbContentType : IULB_ContentType, IULB_ContentTypeLink
    {
        public string GUID, HRID, Code;
        public string GetGUID() => GUID;
        public string GetHRID() => HRID;
        public string GetContentTypeGUID() => GUID;
    }

    public class UlbLifeCycleState : IULB_LifeCycleState
    {
        public string GUID, HRID, TextColor = "000000";
        public bool IsInitialState, IsApplicable = true;
        public string GetGUID() => GUID;
        public string GetHRID() => HRID;
        public string GetTextColor() => TextColor;
        public bool GetIsInitialState() => IsInitialState;
        public bool GetIsApplicable() => IsApplicable;
    }

    public class UlbContentTypeLinked
    {
        public string GUID, HRID;
        public bool ControlPerContentType;
        public List<UlbContentType> ContentTypes = new List<UlbContentType>();
        public string GetGUID() => GUID;
        public string GetHRID() => HRID;
        public bool GetControlPerContentType() => ControlPerContentType;
        public int GetContentTypeLinkCount() => ContentTypes.Count;
        public IULB_ContentTypeLink GetContentTypeLink(int index) => ContentTypes[index];
    }

    public class UlbLifeCycleDefinition : UlbContentTypeLinked, IULB_LifeCycleDefinition
    {
        public List<UlbLifeCycleState> States = new List<UlbLifeCycleState>();
    }

    public class UlbRevisionNamingScheme : UlbContentTypeLinked, IULB_RevisionNamingScheme
    {
        public string InitialRevision = "1";
    }

    public class UlbDataFile : IULB_DataFile
    {
        public string HRID;
        public string GetHRID() => HRID;
    }

    public class UlbDataFolder : IULB_DataFolder
    {
        public string HRID;
        public List<UlbDataFile> Files = new List<UlbDataFile>();
        public string GetHRID() => HRID;
        public int GetFileCount() => Files.Count;
        public IULB_DataFile GetFile(int index) => Files[index];
    }
}
