using ComponentLib;
using DXP;
using SingleComponentEditor.Infrastructure.Callbacks;
using SingleComponentEditor.Infrastructure.Exceptions;
using SingleComponentEditor.Model.ModelChoices;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace SingleComponentEditor.Infrastructure.Helpers;

public static class VaultHelper
{
    private const int ComponentTemplateCountAll = 0;

    private const string DatasheetFolderName = "Datasheets";

    private const string ComponentTemplateVaultGUIDParameter = "TemplateVaultGUID";

    private const string ComponentTemplateRevisionGUIDParameter = "TemplateRevisionGUID";

    private const string ComponentTemplateItemGUIDParameter = "TemplateItemGUID";

    private static char[] pathDelimiters = new char[2] { '\\', '/' };

    public static SCH.IPartCatalog2 GetPartCatalogService(this IEDMS_Vault vault)
    {
        return EDP.Utils.GetPartCatalog(vault.GetVaultGUID());
    }

    public static bool GetPartCatalogServiceSafe(this IEDMS_Vault vault, out SCH.IPartCatalog2 partCatalog, bool showError)
    {
        partCatalog = null;
        if (!vault.GetEnabled())
        {
            if (showError)
            {
                string message = "Сonnection required to the " + vault.GetHRID();
                IClientAPI_InterfaceHelper.GetUIDialogManager(IClientHelper.GetClientAPI(GlobalVars.Client))?.ShowError(message, "Error");
            }

            return false;
        }

        partCatalog = EDP.Utils.GetPartCatalog(vault.GetVaultGUID());
        return partCatalog != null;
    }

    public static bool GetPartChoicesServiceSafe(this IEDMS_Vault vault, out SCH.IPartChoicesClient partChoices, bool showError)
    {
        partChoices = null;
        if (!vault.GetEnabled())
        {
            if (showError)
            {
                string message = "Сonnection required to the " + vault.GetHRID();
                IClientAPI_InterfaceHelper.GetUIDialogManager(IClientHelper.GetClientAPI(GlobalVars.Client))?.ShowError(message, "Error");
            }

            return false;
        }

        partChoices = EDP.Utils.GetPartChoicesClient(vault.GetVaultGUID());
        return partChoices != null;
    }

    public static IComponentLibraryManager LibraryManager
    {
        get
        {
            if (!(IClientHelper.GetServerModuleByName(GlobalVars.Client, "UnifiedComponent") is IComponentLibraryManager result))
            {
                throw new InvalidOperationException("Cannot get Component Library Manager");
            }

            return result;
        }
    }

    public static IServerInternalOptions ServerOptionsModule
    {
        get
        {
            if (!(IClientHelper.GetServerModuleByName(GlobalVars.Client, "IntegratedLibrary") is IServerInternalOptions result))
            {
                throw new InvalidOperationException("Cannot get Component Integrated Library");
            }

            return result;
        }
    }

    private static IEDMS_VaultFileCache VaultFileCache
    {
        get
        {
            IEDMS_VaultFileCache eDMS_VaultFileCache = EDP.Utils.GetEDMS_VaultFileCache();
            if (eDMS_VaultFileCache == null)
            {
                throw new InvalidOperationException("Cannot get Vault File Cache");
            }

            return eDMS_VaultFileCache;
        }
    }

    public static IULB_DataFolder GetDataFolderForItemRevision(IEDMS_Vault vault, string revisionGuid)
    {
        IULB_DataFoldersResult result = vault.GetDataFilesForItemRevision(revisionGuid, new TULB_ReleasedFileTypeSet(new TULB_ReleasedFileType[1] { TULB_ReleasedFileType.ULB_ReleasedFileTypeReleasedFiles }), new TEDMS_VaultFlagSet(new TEDMS_VaultFlag[1] { TEDMS_VaultFlag.EDMS_VaultFlag_NoOptions }));
        if (!result.GetResult().GetSuccess())
        {
            throw VaultExceptionFactory.Create("Cannot get data files for item revision " + revisionGuid + ": " + result.GetResult().GetFirstErrorMessage(), result);
        }

        return result.GetFirstDataFolder();
    }

    public static IULB_ItemsResult GetItemsByGuid(this IEDMS_Vault vault, string itemGUIDs)
    {
        IULB_ItemsResult iULB_ItemsResult = vault.GetItemsByGUID(itemGUIDs, new TEDMS_GetOptionSet(new TEDMS_GetOption[1] { TEDMS_GetOption.EDMS_GetOption_GetLatestRevisionOnly }), new TEDMS_VaultFlagSet(new TEDMS_VaultFlag[1] { TEDMS_VaultFlag.EDMS_VaultFlag_NoOptions }));
        if (!iULB_ItemsResult.GetResult().GetSuccess())
        {
            throw VaultExceptionFactory.Create("Cannot get items: " + iULB_ItemsResult.GetResult().GetMessage(), iULB_ItemsResult);
        }

        return iULB_ItemsResult;
    }

    public static IULB_ItemRevision[] GetRevisionsByGUIDs(this IEDMS_Vault vault, string revisionGUIDs)
    {
        IULB_ItemRevisionsResult iULB_ItemRevisionsResult = vault.GetItemRevisionsByGUID(revisionGUIDs, new TEDMS_VaultFlagSet(new TEDMS_VaultFlag[1] { TEDMS_VaultFlag.EDMS_VaultFlag_NoOptions }));
        if (!iULB_ItemRevisionsResult.GetResult().GetSuccess())
        {
            throw VaultExceptionFactory.Create("Cannot get item revisions: " + iULB_ItemRevisionsResult.GetResult().GetMessage(), iULB_ItemRevisionsResult);
        }

        return iULB_ItemRevisionsResult.GetItemRevisions().AsEnumerable().ToArray();
    }

    public static IULB_ItemRevision[] GetRevisionsByItemGUIDs(this IEDMS_Vault vault, string itemGUIDs, bool allRevisions = false, bool useCached = false)
    {
        TEDMS_GetOptionSet tEDMS_GetOptionSet = new TEDMS_GetOptionSet(new TEDMS_GetOption[1] { (!allRevisions) ? TEDMS_GetOption.EDMS_GetOption_GetLatestRevisionOnly : TEDMS_GetOption.EDMS_GetOption_NoOptions });
        TEDMS_VaultFlagSet tEDMS_VaultFlagSet = new TEDMS_VaultFlagSet(new TEDMS_VaultFlag[1] { TEDMS_VaultFlag.EDMS_VaultFlag_NoOptions });
        if (!useCached)
        {
            tEDMS_VaultFlagSet.Add(TEDMS_VaultFlag.EDMS_VaultFlag_RefreshData);
        }

        IULB_ItemsResult iULB_ItemsResult = vault.GetItemsByGUID(itemGUIDs, tEDMS_GetOptionSet, tEDMS_VaultFlagSet);
        if (!iULB_ItemsResult.GetResult().GetSuccess())
        {
            throw VaultExceptionFactory.Create("Cannot get item revisions by item GUIDs: " + iULB_ItemsResult.GetResult().GetMessage(), iULB_ItemsResult);
        }

        return iULB_ItemsResult.GetItemRevisions().AsEnumerable().ToArray();
    }

    public static IULB_ItemRevision[] GetRevisionsBySourceGUIDs(this IEDMS_Vault vault, string sourceGUIDs, bool useCached = false)
    {
        TEDMS_VaultFlagSet tEDMS_VaultFlagSet = new TEDMS_VaultFlagSet(new TEDMS_VaultFlag[1] { TEDMS_VaultFlag.EDMS_VaultFlag_NoOptions });
        if (!useCached)
        {
            tEDMS_VaultFlagSet.Add(TEDMS_VaultFlag.EDMS_VaultFlag_RefreshData);
        }

        IULB_ItemRevisionsResult iULB_ItemRevisionsResult = vault.GetItemRevisionsBySourceGUID(sourceGUIDs, tEDMS_VaultFlagSet);
        if (!iULB_ItemRevisionsResult.GetResult().GetSuccess())
        {
            throw VaultExceptionFactory.Create("Cannot get item revisions by source guids: " + iULB_ItemRevisionsResult.GetResult().GetMessage(), iULB_ItemRevisionsResult);
        }

        return iULB_ItemRevisionsResult.GetItemRevisions().AsEnumerable().ToArray();
    }

    public static IULB_ItemRevision[] GetRevisionsBySourceGUIDs(this IEDMS_Vault vault, string sourceVaultGUID, string sourceGUIDs, bool useCached = false)
    {
        IULB_ItemRevision[] revisionsBySourceGUIDs = vault.GetRevisionsBySourceGUIDs(sourceGUIDs, useCached);
        if (revisionsBySourceGUIDs == null)
        {
            return null;
        }

        IEnumerable<IULB_ItemRevision> enumerable = (from revision in revisionsBySourceGUIDs
                                                     where revision.GetSourceVaultGUID()?.Equals(sourceVaultGUID, StringComparison.OrdinalIgnoreCase) ?? true
                                                     select revision);
        if (enumerable == null)
        {
            return null;
        }

        return enumerable.ToArray();
    }

    public static string GetCachedFilesForItemRevision(IEDMS_Vault vault, string itemRevisionGuid)
    {
        IEDM_AsyncFileResult cachedFilesForItemRevision = VaultFileCache.GetCachedFilesForItemRevision(vault, itemRevisionGuid, new TEDMS_VaultFlagSet(new TEDMS_VaultFlag[2]
        {
            TEDMS_VaultFlag.EDMS_VaultFlag_RefreshData,
            TEDMS_VaultFlag.EDMS_VaultFlag_NoOptions
        }));
        if (!cachedFilesForItemRevision.GetResult().GetSuccess())
        {
            throw VaultExceptionFactory.Create("Cannot get cached files: " + cachedFilesForItemRevision.GetResult().GetMessage(), cachedFilesForItemRevision);
        }

        return cachedFilesForItemRevision.GetResult().GetFilePath();
    }

    public static string FindFirstFilePath(IEDMS_Vault vault, IULB_ItemRevision lastRevision, string fileExtension)
    {
        IEDM_FileResult iEDM_FileResult = VaultFileCache.FindFirstFilePath(vault, lastRevision, TULB_ReleasedFileType.ULB_ReleasedFileTypeReleasedFiles, fileExtension);
        if (!iEDM_FileResult.GetSuccess())
        {
            throw VaultExceptionFactory.Create("Cannot find cached file: " + iEDM_FileResult.GetMessage(), iEDM_FileResult);
        }

        return iEDM_FileResult.GetFilePath();
    }

    public static IULB_ContentType GetContentType(this IEDMS_Vault vault, string contentTypeGuid)
    {
        IULB_ContentTypesResult iULB_ContentTypesResult = vault.GetContentTypesByGUID(contentTypeGuid, new TEDMS_VaultFlagSet(new TEDMS_VaultFlag[2]
        {
            TEDMS_VaultFlag.EDMS_VaultFlag_NoOptions,
            TEDMS_VaultFlag.EDMS_VaultFlag_UseTransactionMode
        }));
        if (!iULB_ContentTypesResult.GetResult().GetSuccess())
        {
            throw VaultExceptionFactory.Create("Cannot get content type " + contentTypeGuid + ": " + iULB_ContentTypesResult.GetResult().GetFirstErrorMessage(), iULB_ContentTypesResult);
        }

        return iULB_ContentTypesResult.GetFirstContentType();
    }

    public static IEnumerable<IULB_Tag> GetTagsForTagFamily(this IEDMS_Vault vault, string tagFamilyGuid)
    {
        IULB_TagsResult iULB_TagsResult = vault.GetTagsForTagFamily(tagFamilyGuid, new TEDMS_VaultFlagSet(new TEDMS_VaultFlag[2]
        {
            TEDMS_VaultFlag.EDMS_VaultFlag_NoOptions,
            TEDMS_VaultFlag.EDMS_VaultFlag_RefreshData
        }));
        if (!iULB_TagsResult.GetResult().GetSuccess())
        {
            throw VaultExceptionFactory.Create("Cannot get tags for tag family " + tagFamilyGuid + ": " + iULB_TagsResult.GetResult().GetMessage(), iULB_TagsResult);
        }

        return iULB_TagsResult.GetTags().AsEnumerable();
    }

    public static IEnumerable<IULB_ItemRevision> SearchTemplateRevisions(this IEDMS_Vault vault)
    {
        IULB_ItemsResult iULB_ItemsResult = vault.SearchItems(string.Empty, string.Empty, "D26647D6-2546-4945-852E-CDE06B7E55AD", string.Empty, string.Empty, string.Empty, 0, new TEDMS_GetOptionSet(new TEDMS_GetOption[1] { TEDMS_GetOption.EDMS_GetOption_GetLatestRevisionOnly }), new TEDMS_VaultFlagSet(new TEDMS_VaultFlag[1] { TEDMS_VaultFlag.EDMS_VaultFlag_NoOptions }));
        if (!iULB_ItemsResult.GetResult().GetSuccess())
        {
            throw VaultExceptionFactory.Create("Cannot search template revisions: " + iULB_ItemsResult.GetResult().GetFirstErrorMessage(), iULB_ItemsResult);
        }

        return iULB_ItemsResult.GetItemRevisions().AsEnumerable().Where((IULB_ItemRevision r) => vault.IsUsableRevision(r));
    }

    public static bool IsUsableRevision(this IEDMS_Vault vault, IULB_ItemRevision itemRevision)
    {
        IULB_LifeCycleState iULB_LifeCycleState = vault.LifeCycleStateByGUID(itemRevision.GetLifeCycleStateGUID());
        if (iULB_LifeCycleState == null)
        {
            return true;
        }

        return !iULB_LifeCycleState.GetIsInitialState() && iULB_LifeCycleState.GetIsApplicable();
    }

    public static IULB_ItemLinksResult GetItemLinks(IEDMS_Vault vault, string itemGuid)
    {
        IULB_ItemLinksResult iULB_ItemLinksResult = vault.GetItemLinks(itemGuid, string.Empty, new TEDMS_VaultFlagSet(new TEDMS_VaultFlag[2]
        {
            TEDMS_VaultFlag.EDMS_VaultFlag_RefreshData,
            TEDMS_VaultFlag.EDMS_VaultFlag_NoOptions
        }));
        if (!iULB_ItemLinksResult.GetResult().GetSuccess())
        {
            throw VaultExceptionFactory.Create($"Cannot get item links from Vault: {iULB_ItemLinksResult.GetResult()}", iULB_ItemLinksResult);
        }

        return iULB_ItemLinksResult;
    }

    public static IEnumerable<IULB_ItemLink> GetItemLinksByType(this IEDMS_Vault vault, string itemGuid, string linkTypeGuid)
    {
        IULB_ItemLinksResult iULB_ItemLinksResult = vault.GetItemLinksByType(linkTypeGuid, new TEDMS_VaultFlagSet(new TEDMS_VaultFlag[2]
        {
            TEDMS_VaultFlag.EDMS_VaultFlag_RefreshData,
            TEDMS_VaultFlag.EDMS_VaultFlag_NoOptions
        }), null, null, itemGuid, string.Empty);
        if (!iULB_ItemLinksResult.GetResult().GetSuccess())
        {
            throw VaultExceptionFactory.Create($"Cannot get item links from Vault: {iULB_ItemLinksResult.GetResult()}", iULB_ItemLinksResult);
        }

        return iULB_ItemLinksResult.GetItemLinks().AsEnumerable();
    }

    public static IEnumerable<IULB_ItemRevisionLink> GetItemRevisionLinks(this IEDMS_Vault vault, string revisionGuid)
    {
        IULB_ItemRevisionLinksResult iULB_ItemRevisionLinksResult = vault.GetItemRevisionLinks(revisionGuid, string.Empty, new TEDMS_VaultFlagSet(new TEDMS_VaultFlag[2]
        {
            TEDMS_VaultFlag.EDMS_VaultFlag_RefreshData,
            TEDMS_VaultFlag.EDMS_VaultFlag_NoOptions
        }));
        if (!iULB_ItemRevisionLinksResult.GetResult().GetSuccess())
        {
            throw VaultExceptionFactory.Create($"Cannot get item revision links from Vault: {iULB_ItemRevisionLinksResult.GetResult()}", iULB_ItemRevisionLinksResult);
        }

        return iULB_ItemRevisionLinksResult.GetItemRevisionLinks().AsEnumerable();
    }

    public static IEnumerable<IULB_ItemRevisionLink> GetChildItemRevisionLinks(this IEDMS_Vault vault, string revisionGuid)
    {
        IULB_ItemRevisionLinksResult iULB_ItemRevisionLinksResult = vault.GetItemRevisionLinks(string.Empty, revisionGuid, new TEDMS_VaultFlagSet(new TEDMS_VaultFlag[2]
        {
            TEDMS_VaultFlag.EDMS_VaultFlag_RefreshData,
            TEDMS_VaultFlag.EDMS_VaultFlag_NoOptions
        }));
        if (!iULB_ItemRevisionLinksResult.GetResult().GetSuccess())
        {
            throw VaultExceptionFactory.Create($"Cannot get item revision links from Vault: {iULB_ItemRevisionLinksResult.GetResult()}", iULB_ItemRevisionLinksResult);
        }

        return iULB_ItemRevisionLinksResult.GetItemRevisionLinks().AsEnumerable();
    }

    public static int CountLatestComponentRevisions(this IEDMS_Vault vault, IEnumerable<string> revisionGuids, string exceptItemGuid)
    {
        if (vault == null)
        {
            throw new ArgumentNullException("vault");
        }

        if (revisionGuids == null)
        {
            throw new ArgumentNullException("revisionGuids");
        }

        if (vault.IsFeatureSupported("RawSearchSupport"))
        {
            int num = 0;
            foreach (IEnumerable<string> item in revisionGuids.ToChunks(1000))
            {
                IEDM_RawSearchOptions iEDM_RawSearchOptions = EDP.Utils.CreateEDMS_RawSearchOptions();
                iEDM_RawSearchOptions.SetPageSize(0);
                iEDM_RawSearchOptions.SetSearchOrder("<score>");
                IEDM_SearchConditionBooleanQuery iEDM_SearchConditionBooleanQuery = iEDM_RawSearchOptions.CreateBooleanCondition();
                IEDM_SearchConditionTerm contentTypeTerm = iEDM_SearchConditionBooleanQuery.AddItem().CreateStrictCondition().GetTerm();
                contentTypeTerm.SetField("ContentTypeGUIDC623975962814A5FAAD7FA1CD85DA0DB");
                contentTypeTerm.SetValue("CB3C11C4-E317-11DF-B822-12313F0024A2");
                IEDM_SearchConditionTerm latestRevisionTerm = iEDM_SearchConditionBooleanQuery.AddItem().CreateStrictCondition().GetTerm();
                latestRevisionTerm.SetField("LatestRevisionDD420E8DDD8B445E911A0601BB2B6D53");
                latestRevisionTerm.SetValue("1");
                IEDM_SearchConditionBooleanQuery iEDM_SearchConditionBooleanQuery2 = iEDM_SearchConditionBooleanQuery.AddItem().CreateBooleanCondition();
                foreach (string item2 in item)
                {
                    IEDM_SearchConditionBooleanQueryItem revisionItem = iEDM_SearchConditionBooleanQuery2.AddItem();
                    revisionItem.SetOccur(TEDM_SearchConditionOccur.TEDM_SearchConditionOccur_Should);
                    IEDM_SearchConditionTerm revisionTerm = revisionItem.CreateStrictCondition().GetTerm();
                    revisionTerm.SetField("IdC623975962814A5FAAD7FA1CD85DA0DB");
                    revisionTerm.SetValue("r_" + item2);
                }

                if (!string.IsNullOrEmpty(exceptItemGuid))
                {
                    IEDM_SearchConditionBooleanQueryItem exceptItem = iEDM_SearchConditionBooleanQuery.AddItem();
                    exceptItem.SetOccur(TEDM_SearchConditionOccur.TEDM_SearchConditionOccur_Not);
                    IEDM_SearchConditionTerm exceptTerm = exceptItem.CreateStrictCondition().GetTerm();
                    exceptTerm.SetField("ItemGUIDC623975962814A5FAAD7FA1CD85DA0DB");
                    exceptTerm.SetValue(exceptItemGuid);
                }

                IEDM_AsyncRawSearchResult iEDM_AsyncRawSearchResult = vault.RawSearchVault(iEDM_RawSearchOptions, new TEDMS_VaultFlagSet(new TEDMS_VaultFlag[1] { TEDMS_VaultFlag.EDMS_VaultFlag_NoOptions }));
                if (!iEDM_AsyncRawSearchResult.GetResult().GetSuccess())
                {
                    string message = iEDM_AsyncRawSearchResult.GetResult().GetMessage();
                    if (message != "No results found")
                    {
                        throw VaultExceptionFactory.Create("Cannot do raw search: " + message, iEDM_AsyncRawSearchResult);
                    }
                }

                int totalHits = iEDM_AsyncRawSearchResult.GetResult().GetTotalHits();
                num += totalHits;
            }

            return num;
        }

        HashSet<string> hashSet = new HashSet<string>(from rev in vault.GetRevisionsByGuid(revisionGuids)
                                                      select rev.GetItemGUID(), StringComparer.OrdinalIgnoreCase);
        if (!string.IsNullOrEmpty(exceptItemGuid))
        {
            hashSet.Remove(exceptItemGuid);
        }

        if (hashSet.Count == 0)
        {
            return 0;
        }

        return (from revGuid in new HashSet<string>(from rev in VaultHelper.GetItemsByGuid(vault, string.Join("|", hashSet)).GetItemRevisions().AsEnumerable()
                                                    select rev.GetGUID(), StringComparer.OrdinalIgnoreCase)
                where revisionGuids.Contains(revGuid)
                select revGuid).Count();
    }

    private static IList<IULB_ItemRevision> GetRevisionsByGuid(this IEDMS_Vault vault, IEnumerable<string> revisionGuids)
    {
        if (revisionGuids == null)
        {
            throw new ArgumentNullException("revisionGuids");
        }

        List<IULB_ItemRevision> list = new List<IULB_ItemRevision>();
        if (!revisionGuids.Any())
        {
            return list;
        }

        foreach (IEnumerable<string> item in revisionGuids.ToChunks(499))
        {
            IULB_ItemRevisionsResult iULB_ItemRevisionsResult = vault.GetItemRevisionsByGUID(string.Join("|", item), new TEDMS_VaultFlagSet(new TEDMS_VaultFlag[2]
            {
                TEDMS_VaultFlag.EDMS_VaultFlag_NoOptions,
                TEDMS_VaultFlag.EDMS_VaultFlag_RefreshData
            }));
            if (!iULB_ItemRevisionsResult.GetResult().GetSuccess())
            {
                throw VaultExceptionFactory.Create("Cannot get item revisions: " + iULB_ItemRevisionsResult.GetResult().GetMessage(), iULB_ItemRevisionsResult);
            }

            IEnumerable<IULB_ItemRevision> collection = iULB_ItemRevisionsResult.GetItemRevisions().AsEnumerable();
            list.AddRange(collection);
        }

        return list;
    }

    public static bool TryGetItemByGuid(this IEDMS_Vault vault, string itemGuid, bool forceRefresh, out IULB_Item item)
    {
        List<TEDMS_VaultFlag> list = new List<TEDMS_VaultFlag> { TEDMS_VaultFlag.EDMS_VaultFlag_NoOptions };
        if (forceRefresh)
        {
            list.Add(TEDMS_VaultFlag.EDMS_VaultFlag_RefreshData);
        }

        IULB_ItemsResult iULB_ItemsResult = vault.GetItemsByGUID(itemGuid, new TEDMS_GetOptionSet(new TEDMS_GetOption[1] { TEDMS_GetOption.EDMS_GetOption_GetLatestRevisionOnly }), new TEDMS_VaultFlagSet(list.ToArray()));
        bool success = iULB_ItemsResult.GetResult().GetSuccess();
        item = (success ? iULB_ItemsResult.GetFirstItem() : null);
        return success;
    }

    public static IEnumerable<IULB_Item> GetItemsByGuid(this IEDMS_Vault vault, IEnumerable<string> itemGuids, bool forceRefresh)
    {
        if (itemGuids.IsNullOrEmpty())
        {
            return Enumerable.Empty<IULB_Item>();
        }

        List<TEDMS_VaultFlag> list = new List<TEDMS_VaultFlag> { TEDMS_VaultFlag.EDMS_VaultFlag_NoOptions };
        if (forceRefresh)
        {
            list.Add(TEDMS_VaultFlag.EDMS_VaultFlag_RefreshData);
        }

        IULB_ItemsResult itemsResult = vault.GetItemsByGUID(string.Join("|", itemGuids), new TEDMS_GetOptionSet(new TEDMS_GetOption[1] { TEDMS_GetOption.EDMS_GetOption_GetLatestRevisionOnly }), new TEDMS_VaultFlagSet(list.ToArray()));
        if (!itemsResult.GetResult().GetSuccess())
        {
            return Enumerable.Empty<IULB_Item>();
        }

        return from guid in itemGuids
               select itemsResult.GetItemByGUID(guid) into item
               where item != null
               select item;
    }

    public static IEnumerable<IULB_LifeCycleDefinition> GetLifeCycleDefinitions(IEDMS_Vault vault)
    {
        IULB_LifeCycleDefinitionsResult iULB_LifeCycleDefinitionsResult = vault.GetAllLifeCycleDefinitions(new TEDMS_VaultFlagSet(new TEDMS_VaultFlag[2]
        {
            TEDMS_VaultFlag.EDMS_VaultFlag_NoOptions,
            TEDMS_VaultFlag.EDMS_VaultFlag_RefreshData
        }));
        if (!iULB_LifeCycleDefinitionsResult.GetResult().GetSuccess())
        {
            throw VaultExceptionFactory.Create("Cannot load lifecycle definition list: " + iULB_LifeCycleDefinitionsResult.GetResult().GetMessage(), iULB_LifeCycleDefinitionsResult);
        }

        return iULB_LifeCycleDefinitionsResult.GetLifeCycleDefinitions().AsEnumerable();
    }

    public static IEnumerable<IULB_RevisionNamingScheme> GetRevisionNamingSchemes(IEDMS_Vault vault)
    {
        IULB_RevisionNamingSchemesResult iULB_RevisionNamingSchemesResult = vault.GetAllRevisionNamingSchemes(new TEDMS_VaultFlagSet(new TEDMS_VaultFlag[2]
        {
            TEDMS_VaultFlag.EDMS_VaultFlag_NoOptions,
            TEDMS_VaultFlag.EDMS_VaultFlag_RefreshData
        }));
        if (!iULB_RevisionNamingSchemesResult.GetResult().GetSuccess())
        {
            throw VaultExceptionFactory.Create("Cannot load revision naming scheme list: " + iULB_RevisionNamingSchemesResult.GetResult().GetMessage(), iULB_RevisionNamingSchemesResult);
        }

        return iULB_RevisionNamingSchemesResult.GetRevisionNamingSchemes().AsEnumerable();
    }

    public static string DownloadItemRevisionFromVault(IEDMS_Vault vault, string revisionGuid, string destDirPath, string fileExtension, string newFileName = null)
    {
        IULB_ItemRevision iULB_ItemRevision = vault.ItemRevisionByGUID(revisionGuid);
        if (iULB_ItemRevision == null)
        {
            throw new ItemNotFoundException("Failed to download item from vault " + vault.GetDescription() + ": cannot get item revision.");
        }

        IULB_DataFolder dataFolderForItemRevision = GetDataFolderForItemRevision(vault, revisionGuid);
        if (dataFolderForItemRevision == null || dataFolderForItemRevision.GetFileCount() == 0)
        {
            throw new DataFolderException(((string.IsNullOrEmpty(iULB_ItemRevision.GetName())) ? iULB_ItemRevision.GetHRID() : iULB_ItemRevision.GetName()) + " model is not valid to be used in the component. Make sure that it was properly released to Server or choose another model.");
        }

        string filePath = VaultFileCache.GetItemRevisionCachedFilesPath(vault, iULB_ItemRevision, TULB_ReleasedFileType.ULB_ReleasedFileTypeReleasedFiles).GetFilePath();
        string result = null;
        for (int i = 0; i < dataFolderForItemRevision.GetFileCount(); i++)
        {
            string hRID = dataFolderForItemRevision.GetFile(i).GetHRID();
            string sourceFileName = Path.Combine(filePath, hRID);
            string fileName = ((newFileName != null) ? Path.ChangeExtension(newFileName, Path.GetExtension(hRID)) : hRID);
            string text = Path.Combine(destDirPath, fileName);
            File.Copy(sourceFileName, text);
            File.SetAttributes(text, File.GetAttributes(text) & ~FileAttributes.ReadOnly);
            if (string.IsNullOrEmpty(result) && string.Equals(Path.GetExtension(hRID), fileExtension, StringComparison.OrdinalIgnoreCase))
            {
                result = text;
            }
        }

        return result;
    }

    public static string[] DownloadItemRevisionsFromVault(IEDMS_Vault vault, IEnumerable<IULB_ItemRevision> revisions, string destDirPath)
    {
        IInterfaceList iInterfaceList = vault.CreateInterfaceList();
        foreach (IULB_ItemRevision revision in revisions)
        {
            iInterfaceList.Add(revision);
        }

        IInterfaceList filePathsForItemRevisions = VaultFileCache.GetFilePathsForItemRevisions(vault, iInterfaceList);
        List<string> list = new List<string>(iInterfaceList.GetCount());
        for (int i = 0; i < filePathsForItemRevisions.GetCount(); i++)
        {
            IEDM_FileResult iEDM_FileResult = (IEDM_FileResult)filePathsForItemRevisions.Get(i);
            string path = Path.Combine(iEDM_FileResult.GetFilePath(), "Released");
            IULB_ItemRevision iULB_ItemRevision = (IULB_ItemRevision)iInterfaceList.Get(i);
            string text = Path.Combine(destDirPath, Guid.NewGuid().ToString());
            Directory.CreateDirectory(text);
            if (iEDM_FileResult.GetSuccess())
            {
                string modelFileExtension = ModelHelper.GetModelFileExtension(iULB_ItemRevision.GetContentTypeGUID());
                string[] files = Directory.GetFiles(path);
                string result = null;
                string[] array = files;
                foreach (string text2 in array)
                {
                    string fileName = Path.GetFileName(text2);
                    string text3 = Path.Combine(text, fileName);
                    File.Copy(text2, text3);
                    File.SetAttributes(text3, File.GetAttributes(text3) & ~FileAttributes.ReadOnly);
                    if (string.IsNullOrEmpty(result) && (string.IsNullOrEmpty(modelFileExtension) || string.Equals(Path.GetExtension(fileName), modelFileExtension, StringComparison.OrdinalIgnoreCase)))
                    {
                        result = text3;
                    }
                }

                list.Add(result);
                continue;
            }

            throw VaultExceptionFactory.Create("Failed to download item from vault for revision " + iULB_ItemRevision.GetHRID() + ": " + iEDM_FileResult.GetMessage(), iEDM_FileResult);
        }

        return list.ToArray();
    }

    public static string DownloadDatasheetFromVault(IEDMS_Vault vault, string itemGUID, string fileName)
    {
        IULB_ItemRevision iULB_ItemRevision = vault.GetItemsByGuid(itemGUID).GetFirstItemRevision();
        string text = Path.GetExtension(fileName).TrimStart('.');
        string text2 = FindFirstFilePath(vault, iULB_ItemRevision, text);
        File.SetAttributes(text2, File.GetAttributes(text2) & ~FileAttributes.ReadOnly);
        return text2;
    }

    public static string GetItemGuidByParameter(this IEDMS_Vault vault, string parameterName, string parameterValue)
    {
        IULB_GUIDsResult parameter = vault.GetItemRevisionGUIDsByParameter(parameterName, parameterValue, new TEDMS_VaultFlagSet(new TEDMS_VaultFlag[2]
        {
            TEDMS_VaultFlag.EDMS_VaultFlag_NoOptions,
            TEDMS_VaultFlag.EDMS_VaultFlag_UseTransactionMode
        }));
        if (!parameter.GetResult().GetSuccess())
        {
            throw VaultExceptionFactory.Create("Cannot get item by " + parameterName + ": " + parameter.GetResult().GetFirstErrorMessage(), parameter);
        }

        IStrings guIDs = parameter.GetGUIDs();
        if (guIDs.GetCount() > 0)
        {
            string item = guIDs.GetItem(0);
            IULB_ItemRevision iULB_ItemRevision = vault.ItemRevisionByGUID(item);
            if (iULB_ItemRevision != null)
            {
                return iULB_ItemRevision.GetItemGUID();
            }
        }

        return string.Empty;
    }

    public static IULB_Folder GetDatasheetFolder(this IEDMS_Vault vault, string parentFolderGuid)
    {
        IEDM_AsyncContext iEDM_AsyncContext = vault.CreateAsyncContext();
        iEDM_AsyncContext.SetParameter("IncludeSystemFolders", "true");
        IULB_FoldersResult folders = vault.GetFolders(parentFolderGuid, string.Empty, false, new TEDMS_VaultFlagSet(new TEDMS_VaultFlag[2]
        {
            TEDMS_VaultFlag.EDMS_VaultFlag_NoOptions,
            TEDMS_VaultFlag.EDMS_VaultFlag_RefreshData
        }), null, iEDM_AsyncContext);
        if (!folders.GetResult().GetSuccess())
        {
            throw VaultExceptionFactory.Create("Cannot get datasheets folder: " + folders.GetResult().GetFirstErrorMessage(), folders);
        }

        return folders.GetFolders().AsEnumerable().FirstOrDefault((IULB_Folder folder) => folder.GetHRID().Equals("Datasheets"));
    }

    public static IULB_Folder CreateDatasheetFolder(this IEDMS_Vault vault, string parentFolderGuid)
    {
        IULB_Folder iULB_Folder = vault.NewFolder("Datasheets", parentFolderGuid, "3893BDB4-A89C-477A-B5BB-D4D52E424DF1");
        iULB_Folder.SetDescription(string.Empty);
        iULB_Folder.SetAttributes(1);
        iULB_Folder.SetNamingScheme("$CONTENT_TYPE_CODE-001-{A00}");
        IInterfaceList iInterfaceList = vault.CreateInterfaceList();
        iInterfaceList.Add(iULB_Folder);
        IULB_FoldersResult iULB_FoldersResult = vault.AddFolders(iInterfaceList, new TEDMS_VaultFlagSet(new TEDMS_VaultFlag[2]
        {
            TEDMS_VaultFlag.EDMS_VaultFlag_NoOptions,
            TEDMS_VaultFlag.EDMS_VaultFlag_UseTransactionMode
        }));
        if (!iULB_FoldersResult.GetResult().GetSuccess())
        {
            throw VaultExceptionFactory.Create($"Failed to create new folder '{"Datasheets"}': {iULB_FoldersResult.GetResult().GetFirstErrorMessage()}.", iULB_FoldersResult);
        }

        return iULB_Folder;
    }

    public static IULB_Folder NewFolder(this IEDMS_Vault vault, string hrid, string parentFolderGuid, string type = "28E8A24F-56A4-4384-93B1-BEC0FB2687AD")
    {
        IULB_Folder iULB_Folder = vault.CreateFolder();
        iULB_Folder.SetGUID(Guid.NewGuid().ToString());
        iULB_Folder.SetHRID(hrid);
        iULB_Folder.SetFolderTypeGUID(type);
        iULB_Folder.SetParentFolderGUID(parentFolderGuid);
        return iULB_Folder;
    }

    public static void UpdateRevisionInfoAsync(this IEDMS_Vault vault, string revisionGuid, string itemGuid, Action<RevisionInfo> postAction)
    {
        RevisionInfo revisionInfo = new RevisionInfo
        {
            LifeCycleStateHrid = string.Empty,
            LifeCycleStateColor = 0u,
            RevisionStatus = ItemRevisionStatus.Unknown
        };
        AsyncCallbackDXP asyncCallback = new AsyncCallbackDXP();
        asyncCallback.OnRecieveResult += delegate (object s, AsyncCallbackEventArgs e)
        {
            IULB_ItemRevisionsResult iULB_ItemRevisionsResult = (IULB_ItemRevisionsResult)e.Result;
            IULB_ItemRevision iULB_ItemRevision;
            if (!iULB_ItemRevisionsResult.GetResult().GetSuccess() || (iULB_ItemRevision = iULB_ItemRevisionsResult.GetFirstItemRevision()) == null)
            {
                postAction?.Invoke(revisionInfo);
            }
            else if (!iULB_ItemRevision.GetIsActive())
            {
                revisionInfo.RevisionStatus = ItemRevisionStatus.Deleted;
                postAction?.Invoke(revisionInfo);
            }
            else
            {
                IULB_LifeCycleState iULB_LifeCycleState = vault.LifeCycleStateByGUID(iULB_ItemRevision.GetLifeCycleStateGUID());
                revisionInfo.LifeCycleStateHrid = iULB_LifeCycleState?.GetHRID() ?? string.Empty;
                revisionInfo.LifeCycleStateColor = (uint.TryParse(iULB_LifeCycleState?.GetTextColor(), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var result) ? result : 0u);
                if (!iULB_ItemRevision.GetIsApplicable())
                {
                    revisionInfo.RevisionStatus = ItemRevisionStatus.NotApplicable;
                    postAction?.Invoke(revisionInfo);
                }
                else
                {
                    AsyncCallbackDXP asyncCallback2 = new AsyncCallbackDXP();
                    asyncCallback2.OnRecieveResult += delegate (object se, AsyncCallbackEventArgs ea)
                    {
                        IULB_ItemsResult iULB_ItemsResult = (IULB_ItemsResult)ea.Result;
                        if (iULB_ItemsResult.GetResult().GetSuccess())
                        {
                            IULB_ItemRevision firstItemRevision = iULB_ItemsResult.GetFirstItemRevision();
                            if (firstItemRevision != null)
                            {
                                revisionInfo.RevisionStatus = ((!string.Equals(iULB_ItemRevision.GetGUID(), firstItemRevision.GetGUID(), StringComparison.OrdinalIgnoreCase)) ? ItemRevisionStatus.Obsolete : ItemRevisionStatus.Current);
                            }
                        }

                        postAction?.Invoke(revisionInfo);
                    };
                    vault.GetItemsByGUID(itemGuid, new TEDMS_GetOptionSet(new TEDMS_GetOption[1] { TEDMS_GetOption.EDMS_GetOption_GetLatestRevisionOnly }), new TEDMS_VaultFlagSet(new TEDMS_VaultFlag[1] { TEDMS_VaultFlag.EDMS_VaultFlag_RefreshData }), asyncCallback2);
                }
            }
        };
        vault.GetItemRevisionsByGUID(revisionGuid, new TEDMS_VaultFlagSet(new TEDMS_VaultFlag[1] { TEDMS_VaultFlag.EDMS_VaultFlag_RefreshData }), asyncCallback);
    }

    public static string GetFullPath(this IEDMS_Vault vault, IULB_Folder ulbFolder)
    {
        return GetFullPathCore(vault.GetFolderParentsHierarchy(ulbFolder.GetGUID(), new TEDMS_VaultFlagSet(new TEDMS_VaultFlag[1] { TEDMS_VaultFlag.EDMS_VaultFlag_NoOptions })));
    }

    public static void GetFullPathAsync(this IEDMS_Vault vault, IULB_Folder ulbFolder, Action<string> postAction)
    {
        if (ulbFolder == null)
        {
            postAction?.Invoke(string.Empty);
            return;
        }

        AsyncCallbackDXP asyncCallback = new AsyncCallbackDXP();
        asyncCallback.OnRecieveResult += delegate (object s, AsyncCallbackEventArgs e)
        {
            string obj = GetFullPathCore((IULB_FoldersResult)e.Result);
            postAction?.Invoke(obj);
        };
        vault.GetFolderParentsHierarchy(ulbFolder.GetGUID(), new TEDMS_VaultFlagSet(), asyncCallback);
    }

    private static string GetFullPathCore(IULB_FoldersResult result)
    {
        StringBuilder stringBuilder = new StringBuilder();
        if (result != null && result.GetResult().GetSuccess())
        {
            foreach (IULB_Folder item in result.GetFolders().AsEnumerable())
            {
                stringBuilder.Append(item.GetHRID());
                stringBuilder.Append(Path.DirectorySeparatorChar);
            }
        }

        return stringBuilder.ToString();
    }

    public static EnsureFoldersResult EnsureFolders(this IEDMS_Vault vault, string fullPath, IDictionary<string, IULB_Folder> virtualFoldersbyPath, string folderTypeGuid = "28E8A24F-56A4-4384-93B1-BEC0FB2687AD")
    {
        if (fullPath == null)
        {
            throw new ArgumentNullException("fullPath");
        }

        string pathWithInsufficientPermissions = string.Empty;
        string[] array = fullPath.Split(pathDelimiters, StringSplitOptions.RemoveEmptyEntries);
        IULB_Folder iULB_Folder = null;
        List<FolderWithPath> list = new List<FolderWithPath>();
        StringBuilder stringBuilder = new StringBuilder();
        for (int i = 0; i < array.Length; i++)
        {
            string text = array[i];
            stringBuilder.Append(text);
            stringBuilder.Append(pathDelimiters[0]);
            string text2 = stringBuilder.ToString();
            IULB_Folder iULB_Folder2 = vault.FolderByHRID(text, iULB_Folder?.GetGUID());
            if (iULB_Folder2 == null)
            {
                if (!virtualFoldersbyPath.TryGetValue(text2, out var value))
                {
                    iULB_Folder2 = vault.NewFolder(text, iULB_Folder?.GetGUID(), folderTypeGuid);
                    list.Add(new FolderWithPath(iULB_Folder2, text2));
                }
                else
                {
                    iULB_Folder2 = value;
                }
            }
            else
            {
                pathWithInsufficientPermissions = ((!iULB_Folder2.GetCanCreate()) ? text2.TrimEnd(pathDelimiters) : string.Empty);
            }

            iULB_Folder = iULB_Folder2;
        }

        return new EnsureFoldersResult
        {
            TargetFolder = new FolderWithPath(iULB_Folder, stringBuilder.ToString()),
            MissingFolders = list,
            PathWithInsufficientPermissions = pathWithInsufficientPermissions
        };
    }

    public static string JoinPath(IList<string> folderHierarchy)
    {
        return string.Join(pathDelimiters[0].ToString(), folderHierarchy);
    }

    public static bool IsSupportedPartCatalog(this IEDMS_Vault vault)
    {
        if ((vault.GetMode() == TEDMS_VaultMode.EDMS_VaultMode_Standalone && !string.IsNullOrEmpty(vault.GetCatalogURL())) || (vault.GetMode() != TEDMS_VaultMode.EDMS_VaultMode_Standalone && vault.GetPartCatalogService() != null))
        {
            return true;
        }

        return false;
    }

    public static void SendStatisticUseItemRevision(string vaultGuid, string revisionGuid, string type)
    {
        try
        {
            CParameterList.ClearAllParameters();
            CParameterList.SetStateAddParameter("VaultGuid", vaultGuid);
            CParameterList.SetStateAddParameter("RevisionGuid", revisionGuid);
            CParameterList.SetStateAddParameter("Type", type);
            Utils.RunCommand("EDMSInterface:SendStatisticUseItemRevision", CParameterList.GetStateToString());
        }
        catch
        {
        }
    }

    public static bool TryGetTemplateForFolderNoParents(this IEDMS_Vault vault, IULB_Folder folder, out string vaultGUID, out string templateItemGUID)
    {
        vaultGUID = string.Empty;
        templateItemGUID = string.Empty;
        if (folder == null)
        {
            return false;
        }

        for (int i = 0; i < folder.GetParameterCount(); i++)
        {
            IULB_FolderParameter parameter = folder.GetParameter(i);
            if (string.Equals(parameter.GetHRID(), "TemplateVaultGUID"))
            {
                vaultGUID = parameter.GetDefaultValue();
            }

            if (string.Equals(parameter.GetHRID(), "TemplateItemGUID"))
            {
                templateItemGUID = parameter.GetDefaultValue();
            }
        }

        return !string.IsNullOrEmpty(vaultGUID) && !string.IsNullOrEmpty(templateItemGUID);
    }

    public static bool TryGetTemplateRevisionForFolder(this IEDMS_Vault vault, IULB_Folder folder, out string vaultGUID, out string revisionGUID)
    {
        vaultGUID = string.Empty;
        revisionGUID = string.Empty;
        if (folder == null)
        {
            return false;
        }

        for (int i = 0; i < folder.GetParameterCount(); i++)
        {
            IULB_FolderParameter parameter = folder.GetParameter(i);
            if (string.Equals(parameter.GetHRID(), "TemplateVaultGUID"))
            {
                vaultGUID = parameter.GetDefaultValue();
            }

            if (string.Equals(parameter.GetHRID(), "TemplateRevisionGUID"))
            {
                revisionGUID = parameter.GetDefaultValue();
            }
        }

        if (!string.IsNullOrEmpty(vaultGUID) && !string.IsNullOrEmpty(revisionGUID))
        {
            return true;
        }

        IULB_Folder folder2 = vault.FolderByGUID(folder.GetParentFolderGUID());
        return vault.TryGetTemplateRevisionForFolder(folder2, out vaultGUID, out revisionGUID);
    }

    public static string GetLatestRevisionGuid(this IEDMS_Vault vault, string revisionGUID)
    {
        if (string.IsNullOrEmpty(revisionGUID))
        {
            throw new ArgumentException("revisionGUID");
        }

        IULB_ItemRevision iULB_ItemRevision = vault.ItemRevisionByGUID(revisionGUID);
        if (iULB_ItemRevision == null)
        {
            return string.Empty;
        }

        IULB_ItemsResult itemsByGUID = vault.GetItemsByGUID(iULB_ItemRevision.GetItemGUID(), new TEDMS_GetOptionSet(new TEDMS_GetOption[1] { TEDMS_GetOption.EDMS_GetOption_GetLatestRevisionOnly }), new TEDMS_VaultFlagSet(new TEDMS_VaultFlag[2]
        {
            TEDMS_VaultFlag.EDMS_VaultFlag_NoOptions,
            TEDMS_VaultFlag.EDMS_VaultFlag_RefreshData
        }));
        if (!itemsByGUID.GetResult().GetSuccess())
        {
            return string.Empty;
        }

        return itemsByGUID.GetFirstItemRevision()?.GetGUID();
    }

    public static IEnumerable<IULB_Folder> Flatten(this IEnumerable<IULB_Folder> folders)
    {
        foreach (IULB_Folder folder in folders)
        {
            yield return folder;
            foreach (IULB_Folder item in Flatten(folder.Subfolders()))
            {
                yield return item;
            }
        }
    }

    public static IEnumerable<IULB_Folder> Subfolders(this IULB_Folder folder)
    {
        for (int i = 0; i < folder.GetSubFolderCount(); i++)
        {
            yield return folder.GetSubFolder(i);
        }
    }

    public static bool IsComponent(this IULB_ItemRevision itemRevision)
    {
        return string.Equals("CB3C11C4-E317-11DF-B822-12313F0024A2", itemRevision.GetContentTypeGUID(), StringComparison.OrdinalIgnoreCase);
    }
}
