/*
 * Wraps calls on IEDMS_Vault and the vault file cache in extension and static helpers. Each helper
 * checks the result's success flag and then either throws an exception built by
 * VaultExceptionFactory or returns a fallback such as false, null, an empty string or an empty
 * sequence. Query helpers choose vault flags per call and add RefreshData where cached data must
 * be bypassed. Download helpers copy or locate released files in the local file cache and clear
 * their read-only attribute. Folder helpers read, walk and build folder hierarchies whose paths
 * use a backslash between names. The two async methods hand their result to the caller's action in
 * every branch of their callbacks.
 */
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
    /// <summary>
    /// Passed as the count argument of SearchItems in SearchTemplateRevisions.
    /// </summary>
    private const int ComponentTemplateCountAll = 0;

    /// <summary>
    /// The exact, case-sensitive HRID that GetDatasheetFolder looks for and that
    /// CreateDatasheetFolder gives the new folder.
    /// </summary>
    private const string DatasheetFolderName = "Datasheets";

    /// <summary>
    /// Folder parameter names are matched with string.Equals, which is ordinal and case-sensitive.
    /// This one is read by both TryGetTemplate methods.
    /// </summary>
    private const string ComponentTemplateVaultGUIDParameter = "TemplateVaultGUID";

    /// <summary>
    /// Read only by TryGetTemplateRevisionForFolder.
    /// </summary>
    private const string ComponentTemplateRevisionGUIDParameter = "TemplateRevisionGUID";

    /// <summary>
    /// Read only by TryGetTemplateForFolderNoParents.
    /// </summary>
    private const string ComponentTemplateItemGUIDParameter = "TemplateItemGUID";

    /// <summary>
    /// Split characters for EnsureFolders. Element 0, the backslash, is the separator written back
    /// into built paths and used by JoinPath, so input may use either slash but output always uses
    /// backslashes.
    /// </summary>
    private static char[] pathDelimiters = new char[2] { '\\', '/' };

    /// <summary>
    /// Asks for the part catalog by the vault's GUID without checking that the vault is enabled.
    /// IsSupportedPartCatalog uses it for non-standalone vaults and tests the result for null.
    /// </summary>
    public static SCH.IPartCatalog2 GetPartCatalogService(this IEDMS_Vault vault)
    {
        return EDP.Utils.GetPartCatalog(vault.GetVaultGUID());
    }

    /// <summary>
    /// A disabled vault returns false before any catalog call, and shows an error dialog first only
    /// when showError is set. The ?. means no dialog appears if no dialog manager is available. For
    /// an enabled vault the return value says whether a catalog was obtained, and partCatalog is
    /// null whenever false is returned.
    /// </summary>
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

    /// <summary>
    /// Uses the same enabled-vault gate as GetPartCatalogServiceSafe but fetches the part choices
    /// client.
    /// </summary>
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

    /// <summary>
    /// Looks up the server module on every access instead of caching it. Throws
    /// InvalidOperationException if the module is missing or does not implement
    /// IComponentLibraryManager.
    /// </summary>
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

    /// <summary>
    /// Same lookup pattern as LibraryManager, for a module that must implement
    /// IServerInternalOptions.
    /// </summary>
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

    /// <summary>
    /// Fetched again on each use. Every cached-file and download helper here goes through it, so a
    /// missing cache surfaces as InvalidOperationException from those helpers.
    /// </summary>
    private static IEDMS_VaultFileCache VaultFileCache
    {
        get
        {
            IEDMS_VaultFileCache fileCache = EDP.Utils.GetEDMS_VaultFileCache();
            if (fileCache == null)
            {
                throw new InvalidOperationException("Cannot get Vault File Cache");
            }

            return fileCache;
        }
    }

    /// <summary>
    /// Requests released files only and returns just the first data folder, which may be null.
    /// DownloadItemRevisionFromVault treats a null or empty folder as an unusable model. A failed
    /// request throws with the first error message.
    /// </summary>
    public static IULB_DataFolder GetDataFolderForItemRevision(IEDMS_Vault vault, string revisionGuid)
    {
        IULB_DataFoldersResult result = vault.GetDataFilesForItemRevision(revisionGuid, new TULB_ReleasedFileTypeSet(new TULB_ReleasedFileType[1] { TULB_ReleasedFileType.ULB_ReleasedFileTypeReleasedFiles }), new TEDMS_VaultFlagSet(new TEDMS_VaultFlag[1] { TEDMS_VaultFlag.EDMS_VaultFlag_NoOptions }));
        if (!result.GetResult().GetSuccess())
        {
            throw VaultExceptionFactory.Create("Cannot get data files for item revision " + revisionGuid + ": " + result.GetResult().GetFirstErrorMessage(), result);
        }

        return result.GetFirstDataFolder();
    }

    /// <summary>
    /// Latest-revision-only lookup that throws on failure. itemGUIDs is a single string; elsewhere
    /// in this class several GUIDs are joined into it with '|'. The IEnumerable overload further
    /// down returns an empty sequence on failure instead of throwing.
    /// </summary>
    public static IULB_ItemsResult GetItemsByGuid(this IEDMS_Vault vault, string itemGUIDs)
    {
        IULB_ItemsResult itemsResult = vault.GetItemsByGUID(itemGUIDs, new TEDMS_GetOptionSet(new TEDMS_GetOption[1] { TEDMS_GetOption.EDMS_GetOption_GetLatestRevisionOnly }), new TEDMS_VaultFlagSet(new TEDMS_VaultFlag[1] { TEDMS_VaultFlag.EDMS_VaultFlag_NoOptions }));
        if (!itemsResult.GetResult().GetSuccess())
        {
            throw VaultExceptionFactory.Create("Cannot get items: " + itemsResult.GetResult().GetMessage(), itemsResult);
        }

        return itemsResult;
    }

    /// <summary>
    /// Throws on failure; otherwise copies the returned revisions into an array.
    /// </summary>
    public static IULB_ItemRevision[] GetRevisionsByGUIDs(this IEDMS_Vault vault, string revisionGUIDs)
    {
        IULB_ItemRevisionsResult revisionsResult = vault.GetItemRevisionsByGUID(revisionGUIDs, new TEDMS_VaultFlagSet(new TEDMS_VaultFlag[1] { TEDMS_VaultFlag.EDMS_VaultFlag_NoOptions }));
        if (!revisionsResult.GetResult().GetSuccess())
        {
            throw VaultExceptionFactory.Create("Cannot get item revisions: " + revisionsResult.GetResult().GetMessage(), revisionsResult);
        }

        return revisionsResult.GetItemRevisions().AsEnumerable().ToArray();
    }

    /// <summary>
    /// allRevisions swaps latest-only for no options, so every revision of each item comes back,
    /// and useCached false adds RefreshData. Example: allRevisions=true with useCached=false sends
    /// NoOptions as the get option and NoOptions plus RefreshData as the flags.
    /// </summary>
    public static IULB_ItemRevision[] GetRevisionsByItemGUIDs(this IEDMS_Vault vault, string itemGUIDs, bool allRevisions = false, bool useCached = false)
    {
        TEDMS_GetOptionSet getOptions = new TEDMS_GetOptionSet(new TEDMS_GetOption[1] { (!allRevisions) ? TEDMS_GetOption.EDMS_GetOption_GetLatestRevisionOnly : TEDMS_GetOption.EDMS_GetOption_NoOptions });
        TEDMS_VaultFlagSet vaultFlags = new TEDMS_VaultFlagSet(new TEDMS_VaultFlag[1] { TEDMS_VaultFlag.EDMS_VaultFlag_NoOptions });
        if (!useCached)
        {
            vaultFlags.Add(TEDMS_VaultFlag.EDMS_VaultFlag_RefreshData);
        }

        IULB_ItemsResult itemsResult = vault.GetItemsByGUID(itemGUIDs, getOptions, vaultFlags);
        if (!itemsResult.GetResult().GetSuccess())
        {
            throw VaultExceptionFactory.Create("Cannot get item revisions by item GUIDs: " + itemsResult.GetResult().GetMessage(), itemsResult);
        }

        return itemsResult.GetItemRevisions().AsEnumerable().ToArray();
    }

    /// <summary>
    /// Looks revisions up by source GUID, adding RefreshData unless useCached is true, and throws
    /// on failure.
    /// </summary>
    public static IULB_ItemRevision[] GetRevisionsBySourceGUIDs(this IEDMS_Vault vault, string sourceGUIDs, bool useCached = false)
    {
        TEDMS_VaultFlagSet vaultFlags = new TEDMS_VaultFlagSet(new TEDMS_VaultFlag[1] { TEDMS_VaultFlag.EDMS_VaultFlag_NoOptions });
        if (!useCached)
        {
            vaultFlags.Add(TEDMS_VaultFlag.EDMS_VaultFlag_RefreshData);
        }

        IULB_ItemRevisionsResult revisionsResult = vault.GetItemRevisionsBySourceGUID(sourceGUIDs, vaultFlags);
        if (!revisionsResult.GetResult().GetSuccess())
        {
            throw VaultExceptionFactory.Create("Cannot get item revisions by source guids: " + revisionsResult.GetResult().GetMessage(), revisionsResult);
        }

        return revisionsResult.GetItemRevisions().AsEnumerable().ToArray();
    }

    /// <summary>
    /// Narrows the shorter overload's result to revisions that came from one source vault.
    /// </summary>
    public static IULB_ItemRevision[] GetRevisionsBySourceGUIDs(this IEDMS_Vault vault, string sourceVaultGUID, string sourceGUIDs, bool useCached = false)
    {
        IULB_ItemRevision[] revisions = vault.GetRevisionsBySourceGUIDs(sourceGUIDs, useCached);
        if (revisions == null)
        {
            return null;
        }

        // The GUID comparison ignores case. A revision with a null source vault GUID is kept,
        // because the null-conditional yields null and ?? true accepts it. Example: source vaults
        // "ABC", "abc", null and "XYZ" checked against "Abc" keep the first three.
        IEnumerable<IULB_ItemRevision> sourceVaultRevisions = (from revision in revisions
                                                     where revision.GetSourceVaultGUID()?.Equals(sourceVaultGUID, StringComparison.OrdinalIgnoreCase) ?? true
                                                     select revision);
        if (sourceVaultRevisions == null)
        {
            return null;
        }

        return sourceVaultRevisions.ToArray();
    }

    /// <summary>
    /// Asks the file cache for the revision's files with RefreshData and returns the path carried
    /// in the result. Failure throws.
    /// </summary>
    public static string GetCachedFilesForItemRevision(IEDMS_Vault vault, string itemRevisionGuid)
    {
        IEDM_AsyncFileResult fileResult = VaultFileCache.GetCachedFilesForItemRevision(vault, itemRevisionGuid, new TEDMS_VaultFlagSet(new TEDMS_VaultFlag[2]
        {
            TEDMS_VaultFlag.EDMS_VaultFlag_RefreshData,
            TEDMS_VaultFlag.EDMS_VaultFlag_NoOptions
        }));
        if (!fileResult.GetResult().GetSuccess())
        {
            throw VaultExceptionFactory.Create("Cannot get cached files: " + fileResult.GetResult().GetMessage(), fileResult);
        }

        return fileResult.GetResult().GetFilePath();
    }

    /// <summary>
    /// Looks only at released files of the given revision and returns the first path whose type
    /// matches fileExtension. DownloadDatasheetFromVault passes the extension without its leading
    /// dot. Throws when the cache reports failure.
    /// </summary>
    public static string FindFirstFilePath(IEDMS_Vault vault, IULB_ItemRevision lastRevision, string fileExtension)
    {
        IEDM_FileResult fileResult = VaultFileCache.FindFirstFilePath(vault, lastRevision, TULB_ReleasedFileType.ULB_ReleasedFileTypeReleasedFiles, fileExtension);
        if (!fileResult.GetSuccess())
        {
            throw VaultExceptionFactory.Create("Cannot find cached file: " + fileResult.GetMessage(), fileResult);
        }

        return fileResult.GetFilePath();
    }

    /// <summary>
    /// Uses transaction mode rather than refresh and returns only the first content type of the
    /// result. Failure throws with the first error message.
    /// </summary>
    public static IULB_ContentType GetContentType(this IEDMS_Vault vault, string contentTypeGuid)
    {
        IULB_ContentTypesResult contentTypesResult = vault.GetContentTypesByGUID(contentTypeGuid, new TEDMS_VaultFlagSet(new TEDMS_VaultFlag[2]
        {
            TEDMS_VaultFlag.EDMS_VaultFlag_NoOptions,
            TEDMS_VaultFlag.EDMS_VaultFlag_UseTransactionMode
        }));
        if (!contentTypesResult.GetResult().GetSuccess())
        {
            throw VaultExceptionFactory.Create("Cannot get content type " + contentTypeGuid + ": " + contentTypesResult.GetResult().GetFirstErrorMessage(), contentTypesResult);
        }

        return contentTypesResult.GetFirstContentType();
    }

    /// <summary>
    /// Always refreshes and returns the result's tag list as a sequence; failure throws.
    /// </summary>
    public static IEnumerable<IULB_Tag> GetTagsForTagFamily(this IEDMS_Vault vault, string tagFamilyGuid)
    {
        IULB_TagsResult tagsResult = vault.GetTagsForTagFamily(tagFamilyGuid, new TEDMS_VaultFlagSet(new TEDMS_VaultFlag[2]
        {
            TEDMS_VaultFlag.EDMS_VaultFlag_NoOptions,
            TEDMS_VaultFlag.EDMS_VaultFlag_RefreshData
        }));
        if (!tagsResult.GetResult().GetSuccess())
        {
            throw VaultExceptionFactory.Create("Cannot get tags for tag family " + tagFamilyGuid + ": " + tagsResult.GetResult().GetMessage(), tagsResult);
        }

        return tagsResult.GetTags().AsEnumerable();
    }

    /// <summary>
    /// Runs a latest-revision-only search with fixed arguments and filters it with
    /// IsUsableRevision. The Where is lazy, so the life cycle lookup runs for each revision every
    /// time the sequence is enumerated, not inside this call.
    /// </summary>
    public static IEnumerable<IULB_ItemRevision> SearchTemplateRevisions(this IEDMS_Vault vault)
    {
        IULB_ItemsResult itemsResult = vault.SearchItems(string.Empty, string.Empty, "D26647D6-2546-4945-852E-CDE06B7E55AD", string.Empty, string.Empty, string.Empty, ComponentTemplateCountAll, new TEDMS_GetOptionSet(new TEDMS_GetOption[1] { TEDMS_GetOption.EDMS_GetOption_GetLatestRevisionOnly }), new TEDMS_VaultFlagSet(new TEDMS_VaultFlag[1] { TEDMS_VaultFlag.EDMS_VaultFlag_NoOptions }));
        if (!itemsResult.GetResult().GetSuccess())
        {
            throw VaultExceptionFactory.Create("Cannot search template revisions: " + itemsResult.GetResult().GetFirstErrorMessage(), itemsResult);
        }

        return itemsResult.GetItemRevisions().AsEnumerable().Where((IULB_ItemRevision r) => vault.IsUsableRevision(r));
    }

    /// <summary>
    /// A revision whose life cycle state cannot be resolved counts as usable. Otherwise the state
    /// must not be the initial one and must be applicable. Example: IsInitialState=false with
    /// IsApplicable=true gives true, while IsInitialState=true gives false whatever the
    /// applicability.
    /// </summary>
    public static bool IsUsableRevision(this IEDMS_Vault vault, IULB_ItemRevision itemRevision)
    {
        IULB_LifeCycleState lifeCycleState = vault.LifeCycleStateByGUID(itemRevision.GetLifeCycleStateGUID());
        if (lifeCycleState == null)
        {
            return true;
        }

        return !lifeCycleState.GetIsInitialState() && lifeCycleState.GetIsApplicable();
    }

    /// <summary>
    /// Returns the whole result object after the success check, so callers read the links
    /// themselves. The exception message embeds the result object through its ToString.
    /// </summary>
    public static IULB_ItemLinksResult GetItemLinks(IEDMS_Vault vault, string itemGuid)
    {
        IULB_ItemLinksResult linksResult = vault.GetItemLinks(itemGuid, string.Empty, new TEDMS_VaultFlagSet(new TEDMS_VaultFlag[2]
        {
            TEDMS_VaultFlag.EDMS_VaultFlag_RefreshData,
            TEDMS_VaultFlag.EDMS_VaultFlag_NoOptions
        }));
        if (!linksResult.GetResult().GetSuccess())
        {
            throw VaultExceptionFactory.Create($"Cannot get item links from Vault: {linksResult.GetResult()}", linksResult);
        }

        return linksResult;
    }

    /// <summary>
    /// Filters links by link type and item GUID with refreshed data. Returns the links as a
    /// sequence or throws on failure.
    /// </summary>
    public static IEnumerable<IULB_ItemLink> GetItemLinksByType(this IEDMS_Vault vault, string itemGuid, string linkTypeGuid)
    {
        IULB_ItemLinksResult linksResult = vault.GetItemLinksByType(linkTypeGuid, new TEDMS_VaultFlagSet(new TEDMS_VaultFlag[2]
        {
            TEDMS_VaultFlag.EDMS_VaultFlag_RefreshData,
            TEDMS_VaultFlag.EDMS_VaultFlag_NoOptions
        }), null, null, itemGuid, string.Empty);
        if (!linksResult.GetResult().GetSuccess())
        {
            throw VaultExceptionFactory.Create($"Cannot get item links from Vault: {linksResult.GetResult()}", linksResult);
        }

        return linksResult.GetItemLinks().AsEnumerable();
    }

    /// <summary>
    /// Passes revisionGuid as the first GUID argument and an empty string as the second;
    /// GetChildItemRevisionLinks swaps these positions. Both methods refresh data and throw on
    /// failure.
    /// </summary>
    public static IEnumerable<IULB_ItemRevisionLink> GetItemRevisionLinks(this IEDMS_Vault vault, string revisionGuid)
    {
        IULB_ItemRevisionLinksResult linksResult = vault.GetItemRevisionLinks(revisionGuid, string.Empty, new TEDMS_VaultFlagSet(new TEDMS_VaultFlag[2]
        {
            TEDMS_VaultFlag.EDMS_VaultFlag_RefreshData,
            TEDMS_VaultFlag.EDMS_VaultFlag_NoOptions
        }));
        if (!linksResult.GetResult().GetSuccess())
        {
            throw VaultExceptionFactory.Create($"Cannot get item revision links from Vault: {linksResult.GetResult()}", linksResult);
        }

        return linksResult.GetItemRevisionLinks().AsEnumerable();
    }

    /// <summary>
    /// Same query as GetItemRevisionLinks, but revisionGuid goes in the second argument position
    /// and the first is left empty.
    /// </summary>
    public static IEnumerable<IULB_ItemRevisionLink> GetChildItemRevisionLinks(this IEDMS_Vault vault, string revisionGuid)
    {
        IULB_ItemRevisionLinksResult linksResult = vault.GetItemRevisionLinks(string.Empty, revisionGuid, new TEDMS_VaultFlagSet(new TEDMS_VaultFlag[2]
        {
            TEDMS_VaultFlag.EDMS_VaultFlag_RefreshData,
            TEDMS_VaultFlag.EDMS_VaultFlag_NoOptions
        }));
        if (!linksResult.GetResult().GetSuccess())
        {
            throw VaultExceptionFactory.Create($"Cannot get item revision links from Vault: {linksResult.GetResult()}", linksResult);
        }

        return linksResult.GetItemRevisionLinks().AsEnumerable();
    }

    /// <summary>
    /// Counts how many of the given revision GUIDs are currently the latest revision of their item,
    /// optionally leaving out one item. Vaults that support RawSearchSupport get one counting
    /// search per chunk. Other vaults get two lookups and an in-memory comparison. A null vault or
    /// null revisionGuids throws ArgumentNullException.
    /// </summary>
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
            int count = 0;
            // Each chunk from ToChunks(1000) becomes one raw search, and the hit totals of all
            // chunks are added together.
            foreach (IEnumerable<string> chunk in revisionGuids.ToChunks(1000))
            {
                IEDM_RawSearchOptions searchOptions = EDP.Utils.CreateEDMS_RawSearchOptions();
                // Only the total hit count is read from the result below, so the page size is set
                // to 0.
                searchOptions.SetPageSize(0);
                searchOptions.SetSearchOrder("<score>");
                IEDM_SearchConditionBooleanQuery query = searchOptions.CreateBooleanCondition();
                // The top-level strict conditions require the same content type GUID that
                // IsComponent checks, plus a latest-revision field value of "1".
                IEDM_SearchConditionTerm contentTypeTerm = query.AddItem().CreateStrictCondition().GetTerm();
                contentTypeTerm.SetField("ContentTypeGUIDC623975962814A5FAAD7FA1CD85DA0DB");
                contentTypeTerm.SetValue("CB3C11C4-E317-11DF-B822-12313F0024A2");
                IEDM_SearchConditionTerm latestRevisionTerm = query.AddItem().CreateStrictCondition().GetTerm();
                latestRevisionTerm.SetField("LatestRevisionDD420E8DDD8B445E911A0601BB2B6D53");
                latestRevisionTerm.SetValue("1");
                // Nested boolean group in which each revision is a Should clause, so a hit needs
                // to match any one revision in the chunk. Each value is the revision GUID prefixed
                // with "r_".
                IEDM_SearchConditionBooleanQuery revisionConditions = query.AddItem().CreateBooleanCondition();
                foreach (string revisionGuid in chunk)
                {
                    IEDM_SearchConditionBooleanQueryItem revisionItem = revisionConditions.AddItem();
                    revisionItem.SetOccur(TEDM_SearchConditionOccur.TEDM_SearchConditionOccur_Should);
                    IEDM_SearchConditionTerm revisionTerm = revisionItem.CreateStrictCondition().GetTerm();
                    revisionTerm.SetField("IdC623975962814A5FAAD7FA1CD85DA0DB");
                    revisionTerm.SetValue("r_" + revisionGuid);
                }

                // Adds a Not clause so revisions of exceptItemGuid are excluded from the hits.
                if (!string.IsNullOrEmpty(exceptItemGuid))
                {
                    IEDM_SearchConditionBooleanQueryItem exceptItem = query.AddItem();
                    exceptItem.SetOccur(TEDM_SearchConditionOccur.TEDM_SearchConditionOccur_Not);
                    IEDM_SearchConditionTerm exceptTerm = exceptItem.CreateStrictCondition().GetTerm();
                    exceptTerm.SetField("ItemGUIDC623975962814A5FAAD7FA1CD85DA0DB");
                    exceptTerm.SetValue(exceptItemGuid);
                }

                IEDM_AsyncRawSearchResult searchResult = vault.RawSearchVault(searchOptions, new TEDMS_VaultFlagSet(new TEDMS_VaultFlag[1] { TEDMS_VaultFlag.EDMS_VaultFlag_NoOptions }));
                // A failure whose message is exactly "No results found" is not treated as an
                // error, and the hit total for that chunk is still read and added.
                if (!searchResult.GetResult().GetSuccess())
                {
                    string message = searchResult.GetResult().GetMessage();
                    if (message != "No results found")
                    {
                        throw VaultExceptionFactory.Create("Cannot do raw search: " + message, searchResult);
                    }
                }

                int totalHits = searchResult.GetResult().GetTotalHits();
                count += totalHits;
            }

            return count;
        }

        // Fallback path. Example: inputs r1 (item A, not latest) and r2 (item B, latest) load
        // items A and B, whose latest revisions are A's newest and r2. Only r2 is in the input, so
        // the count is 1. The HashSets ignore case, so an item or latest revision listed twice is
        // counted once.
        HashSet<string> itemGuids = new HashSet<string>(from rev in vault.GetRevisionsByGuid(revisionGuids)
                                                      select rev.GetItemGUID(), StringComparer.OrdinalIgnoreCase);
        // Removing the excepted item before the second lookup drops all its revisions from the
        // count.
        if (!string.IsNullOrEmpty(exceptItemGuid))
        {
            itemGuids.Remove(exceptItemGuid);
        }

        // Returns 0 without a second query when no items remain, for example on empty input or
        // when only the excepted item was found.
        if (itemGuids.Count == 0)
        {
            return 0;
        }

        // Uses the string overload of GetItemsByGuid, which returns latest revisions only and
        // throws on failure.
        return (from revGuid in new HashSet<string>(from rev in VaultHelper.GetItemsByGuid(vault, string.Join("|", itemGuids)).GetItemRevisions().AsEnumerable()
                                                    select rev.GetGUID(), StringComparer.OrdinalIgnoreCase)
                where revisionGuids.Contains(revGuid)
                select revGuid).Count();
    }

    /// <summary>
    /// Fetches revisions 499 GUIDs per request, joined with '|', with RefreshData. A failed chunk
    /// throws, and the revisions gathered from earlier chunks are discarded. Empty input returns an
    /// empty list without any request.
    /// </summary>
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

        foreach (IEnumerable<string> chunk in revisionGuids.ToChunks(499))
        {
            IULB_ItemRevisionsResult revisionsResult = vault.GetItemRevisionsByGUID(string.Join("|", chunk), new TEDMS_VaultFlagSet(new TEDMS_VaultFlag[2]
            {
                TEDMS_VaultFlag.EDMS_VaultFlag_NoOptions,
                TEDMS_VaultFlag.EDMS_VaultFlag_RefreshData
            }));
            if (!revisionsResult.GetResult().GetSuccess())
            {
                throw VaultExceptionFactory.Create("Cannot get item revisions: " + revisionsResult.GetResult().GetMessage(), revisionsResult);
            }

            IEnumerable<IULB_ItemRevision> revisions = revisionsResult.GetItemRevisions().AsEnumerable();
            list.AddRange(revisions);
        }

        return list;
    }

    /// <summary>
    /// Returns the success flag of a latest-revision-only lookup, with forceRefresh adding
    /// RefreshData. item is null on failure and is otherwise whatever GetFirstItem returns.
    /// </summary>
    public static bool TryGetItemByGuid(this IEDMS_Vault vault, string itemGuid, bool forceRefresh, out IULB_Item item)
    {
        List<TEDMS_VaultFlag> flags = new List<TEDMS_VaultFlag> { TEDMS_VaultFlag.EDMS_VaultFlag_NoOptions };
        if (forceRefresh)
        {
            flags.Add(TEDMS_VaultFlag.EDMS_VaultFlag_RefreshData);
        }

        IULB_ItemsResult itemsResult = vault.GetItemsByGUID(itemGuid, new TEDMS_GetOptionSet(new TEDMS_GetOption[1] { TEDMS_GetOption.EDMS_GetOption_GetLatestRevisionOnly }), new TEDMS_VaultFlagSet(flags.ToArray()));
        bool success = itemsResult.GetResult().GetSuccess();
        item = (success ? itemsResult.GetFirstItem() : null);
        return success;
    }

    /// <summary>
    /// Returns an empty sequence on failure, where the string overload throws. The result is a
    /// deferred query over itemGuids that keeps input order and drops GUIDs the result lacks. An
    /// item is returned once for each time its GUID appears in the input.
    /// </summary>
    public static IEnumerable<IULB_Item> GetItemsByGuid(this IEDMS_Vault vault, IEnumerable<string> itemGuids, bool forceRefresh)
    {
        if (itemGuids.IsNullOrEmpty())
        {
            return Enumerable.Empty<IULB_Item>();
        }

        List<TEDMS_VaultFlag> flags = new List<TEDMS_VaultFlag> { TEDMS_VaultFlag.EDMS_VaultFlag_NoOptions };
        if (forceRefresh)
        {
            flags.Add(TEDMS_VaultFlag.EDMS_VaultFlag_RefreshData);
        }

        IULB_ItemsResult itemsResult = vault.GetItemsByGUID(string.Join("|", itemGuids), new TEDMS_GetOptionSet(new TEDMS_GetOption[1] { TEDMS_GetOption.EDMS_GetOption_GetLatestRevisionOnly }), new TEDMS_VaultFlagSet(flags.ToArray()));
        if (!itemsResult.GetResult().GetSuccess())
        {
            return Enumerable.Empty<IULB_Item>();
        }

        return from guid in itemGuids
               select itemsResult.GetItemByGUID(guid) into item
               where item != null
               select item;
    }

    /// <summary>
    /// Loads all life cycle definitions with refreshed data; failure throws.
    /// </summary>
    public static IEnumerable<IULB_LifeCycleDefinition> GetLifeCycleDefinitions(IEDMS_Vault vault)
    {
        IULB_LifeCycleDefinitionsResult definitionsResult = vault.GetAllLifeCycleDefinitions(new TEDMS_VaultFlagSet(new TEDMS_VaultFlag[2]
        {
            TEDMS_VaultFlag.EDMS_VaultFlag_NoOptions,
            TEDMS_VaultFlag.EDMS_VaultFlag_RefreshData
        }));
        if (!definitionsResult.GetResult().GetSuccess())
        {
            throw VaultExceptionFactory.Create("Cannot load lifecycle definition list: " + definitionsResult.GetResult().GetMessage(), definitionsResult);
        }

        return definitionsResult.GetLifeCycleDefinitions().AsEnumerable();
    }

    /// <summary>
    /// Loads all revision naming schemes with refreshed data; failure throws.
    /// </summary>
    public static IEnumerable<IULB_RevisionNamingScheme> GetRevisionNamingSchemes(IEDMS_Vault vault)
    {
        IULB_RevisionNamingSchemesResult schemesResult = vault.GetAllRevisionNamingSchemes(new TEDMS_VaultFlagSet(new TEDMS_VaultFlag[2]
        {
            TEDMS_VaultFlag.EDMS_VaultFlag_NoOptions,
            TEDMS_VaultFlag.EDMS_VaultFlag_RefreshData
        }));
        if (!schemesResult.GetResult().GetSuccess())
        {
            throw VaultExceptionFactory.Create("Cannot load revision naming scheme list: " + schemesResult.GetResult().GetMessage(), schemesResult);
        }

        return schemesResult.GetRevisionNamingSchemes().AsEnumerable();
    }

    /// <summary>
    /// Copies every released file of one revision from the local cache into destDirPath. Returns
    /// the path of the first copy whose extension equals fileExtension, ignoring case, or null if
    /// none does. fileExtension must include the dot, since Path.GetExtension returns it with the
    /// dot. A missing revision throws ItemNotFoundException. A missing or empty data folder throws
    /// DataFolderException naming the revision by Name, or by HRID when Name is empty.
    /// </summary>
    public static string DownloadItemRevisionFromVault(IEDMS_Vault vault, string revisionGuid, string destDirPath, string fileExtension, string newFileName = null)
    {
        IULB_ItemRevision revision = vault.ItemRevisionByGUID(revisionGuid);
        if (revision == null)
        {
            throw new ItemNotFoundException("Failed to download item from vault " + vault.GetDescription() + ": cannot get item revision.");
        }

        IULB_DataFolder dataFolder = GetDataFolderForItemRevision(vault, revisionGuid);
        if (dataFolder == null || dataFolder.GetFileCount() == 0)
        {
            throw new DataFolderException(((string.IsNullOrEmpty(revision.GetName())) ? revision.GetHRID() : revision.GetName()) + " model is not valid to be used in the component. Make sure that it was properly released to Server or choose another model.");
        }

        // Source file names come from the HRIDs of the data folder entries and are read from this
        // cached path.
        string cachedFilesPath = VaultFileCache.GetItemRevisionCachedFilesPath(vault, revision, TULB_ReleasedFileType.ULB_ReleasedFileTypeReleasedFiles).GetFilePath();
        string result = null;
        for (int i = 0; i < dataFolder.GetFileCount(); i++)
        {
            string releasedFileName = dataFolder.GetFile(i).GetHRID();
            string sourceFileName = Path.Combine(cachedFilesPath, releasedFileName);
            // Only the base name of newFileName is used, and each file keeps its own extension.
            // Example: newFileName "Cap" with released file "R12.dat" gives "Cap.dat". With
            // newFileName null the released name is used unchanged.
            string fileName = ((newFileName != null) ? Path.ChangeExtension(newFileName, Path.GetExtension(releasedFileName)) : releasedFileName);
            string destFilePath = Path.Combine(destDirPath, fileName);
            // File.Copy without the overwrite flag throws IOException if the destination file
            // already exists.
            File.Copy(sourceFileName, destFilePath);
            // Clears the read-only attribute on the copy so it can later be edited or deleted.
            File.SetAttributes(destFilePath, File.GetAttributes(destFilePath) & ~FileAttributes.ReadOnly);
            if (string.IsNullOrEmpty(result) && string.Equals(Path.GetExtension(releasedFileName), fileExtension, StringComparison.OrdinalIgnoreCase))
            {
                result = destFilePath;
            }
        }

        return result;
    }

    /// <summary>
    /// Resolves cached paths for all revisions in one file-cache call. Each revision's Released
    /// subfolder is then copied into its own new GUID-named folder under destDirPath, which keeps
    /// equal file names from different revisions apart. The returned array holds, in order, the
    /// model file path of each revision.
    /// </summary>
    public static string[] DownloadItemRevisionsFromVault(IEDMS_Vault vault, IEnumerable<IULB_ItemRevision> revisions, string destDirPath)
    {
        IInterfaceList revisionList = vault.CreateInterfaceList();
        foreach (IULB_ItemRevision revision in revisions)
        {
            revisionList.Add(revision);
        }

        IInterfaceList fileResults = VaultFileCache.GetFilePathsForItemRevisions(vault, revisionList);
        List<string> list = new List<string>(revisionList.GetCount());
        for (int i = 0; i < fileResults.GetCount(); i++)
        {
            IEDM_FileResult fileResult = (IEDM_FileResult)fileResults.Get(i);
            string path = Path.Combine(fileResult.GetFilePath(), "Released");
            // File result i is paired with revision i by index.
            IULB_ItemRevision revision = (IULB_ItemRevision)revisionList.Get(i);
            string revisionDir = Path.Combine(destDirPath, Guid.NewGuid().ToString());
            // The folder is created before success is checked, so a failed result leaves an empty
            // folder behind.
            Directory.CreateDirectory(revisionDir);
            if (fileResult.GetSuccess())
            {
                // An empty extension from ModelHelper lets any file qualify, so the first copied
                // file is returned.
                string modelFileExtension = ModelHelper.GetModelFileExtension(revision.GetContentTypeGUID());
                string[] files = Directory.GetFiles(path);
                string result = null;
                foreach (string file in files)
                {
                    string fileName = Path.GetFileName(file);
                    string destFilePath = Path.Combine(revisionDir, fileName);
                    File.Copy(file, destFilePath);
                    File.SetAttributes(destFilePath, File.GetAttributes(destFilePath) & ~FileAttributes.ReadOnly);
                    if (string.IsNullOrEmpty(result) && (string.IsNullOrEmpty(modelFileExtension) || string.Equals(Path.GetExtension(fileName), modelFileExtension, StringComparison.OrdinalIgnoreCase)))
                    {
                        result = destFilePath;
                    }
                }

                // null is added when no file matched, so positions still line up with the input
                // order.
                list.Add(result);
                continue;
            }

            // The first failed result ends the loop with an exception, and files already copied
            // for earlier revisions stay on disk.
            throw VaultExceptionFactory.Create("Failed to download item from vault for revision " + revision.GetHRID() + ": " + fileResult.GetMessage(), fileResult);
        }

        return list.ToArray();
    }

    /// <summary>
    /// Searches only the latest revision of itemGUID and returns the path inside the file cache
    /// instead of copying the file. fileName only supplies the extension, without its dot:
    /// "sheet.pdf" gives "pdf".
    /// </summary>
    public static string DownloadDatasheetFromVault(IEDMS_Vault vault, string itemGUID, string fileName)
    {
        IULB_ItemRevision revision = vault.GetItemsByGuid(itemGUID).GetFirstItemRevision();
        string fileExtension = Path.GetExtension(fileName).TrimStart('.');
        string filePath = FindFirstFilePath(vault, revision, fileExtension);
        // The read-only attribute is cleared on the cached file itself.
        File.SetAttributes(filePath, File.GetAttributes(filePath) & ~FileAttributes.ReadOnly);
        return filePath;
    }

    /// <summary>
    /// Returns the item GUID of the first revision whose parameter matches; only that first
    /// revision is examined. An empty string means no match or a revision that could not be
    /// resolved. A failed query throws.
    /// </summary>
    public static string GetItemGuidByParameter(this IEDMS_Vault vault, string parameterName, string parameterValue)
    {
        IULB_GUIDsResult guidsResult = vault.GetItemRevisionGUIDsByParameter(parameterName, parameterValue, new TEDMS_VaultFlagSet(new TEDMS_VaultFlag[2]
        {
            TEDMS_VaultFlag.EDMS_VaultFlag_NoOptions,
            TEDMS_VaultFlag.EDMS_VaultFlag_UseTransactionMode
        }));
        if (!guidsResult.GetResult().GetSuccess())
        {
            throw VaultExceptionFactory.Create("Cannot get item by " + parameterName + ": " + guidsResult.GetResult().GetFirstErrorMessage(), guidsResult);
        }

        IStrings revisionGuids = guidsResult.GetGUIDs();
        if (revisionGuids.GetCount() > 0)
        {
            string revisionGuid = revisionGuids.GetItem(0);
            IULB_ItemRevision revision = vault.ItemRevisionByGUID(revisionGuid);
            if (revision != null)
            {
                return revision.GetItemGUID();
            }
        }

        return string.Empty;
    }

    /// <summary>
    /// Lists the direct children of parentFolderGuid, with system folders included through the
    /// async context. Returns the first folder whose HRID equals "Datasheets" exactly, or null if
    /// there is none.
    /// </summary>
    public static IULB_Folder GetDatasheetFolder(this IEDMS_Vault vault, string parentFolderGuid)
    {
        IEDM_AsyncContext asyncContext = vault.CreateAsyncContext();
        asyncContext.SetParameter("IncludeSystemFolders", "true");
        IULB_FoldersResult folders = vault.GetFolders(parentFolderGuid, string.Empty, false, new TEDMS_VaultFlagSet(new TEDMS_VaultFlag[2]
        {
            TEDMS_VaultFlag.EDMS_VaultFlag_NoOptions,
            TEDMS_VaultFlag.EDMS_VaultFlag_RefreshData
        }), null, asyncContext);
        if (!folders.GetResult().GetSuccess())
        {
            throw VaultExceptionFactory.Create("Cannot get datasheets folder: " + folders.GetResult().GetFirstErrorMessage(), folders);
        }

        return folders.GetFolders().AsEnumerable().FirstOrDefault((IULB_Folder folder) => folder.GetHRID().Equals(DatasheetFolderName));
    }

    /// <summary>
    /// Builds the folder with NewFolder and a fixed folder type GUID, sets its attributes and
    /// naming scheme, and adds it in transaction mode. The returned object is the locally built
    /// folder, not one read back from the vault.
    /// </summary>
    public static IULB_Folder CreateDatasheetFolder(this IEDMS_Vault vault, string parentFolderGuid)
    {
        IULB_Folder folder = vault.NewFolder(DatasheetFolderName, parentFolderGuid, "3893BDB4-A89C-477A-B5BB-D4D52E424DF1");
        folder.SetDescription(string.Empty);
        folder.SetAttributes(1);
        folder.SetNamingScheme("$CONTENT_TYPE_CODE-001-{A00}");
        IInterfaceList folderList = vault.CreateInterfaceList();
        folderList.Add(folder);
        IULB_FoldersResult foldersResult = vault.AddFolders(folderList, new TEDMS_VaultFlagSet(new TEDMS_VaultFlag[2]
        {
            TEDMS_VaultFlag.EDMS_VaultFlag_NoOptions,
            TEDMS_VaultFlag.EDMS_VaultFlag_UseTransactionMode
        }));
        if (!foldersResult.GetResult().GetSuccess())
        {
            throw VaultExceptionFactory.Create($"Failed to create new folder '{DatasheetFolderName}': {foldersResult.GetResult().GetFirstErrorMessage()}.", foldersResult);
        }

        return folder;
    }

    /// <summary>
    /// Only builds a folder object with a fresh GUID; nothing here sends it to the vault. Callers
    /// add it themselves, as CreateDatasheetFolder does with AddFolders. A null parentFolderGuid is
    /// passed through as given.
    /// </summary>
    public static IULB_Folder NewFolder(this IEDMS_Vault vault, string hrid, string parentFolderGuid, string type = "28E8A24F-56A4-4384-93B1-BEC0FB2687AD")
    {
        IULB_Folder folder = vault.CreateFolder();
        folder.SetGUID(Guid.NewGuid().ToString());
        folder.SetHRID(hrid);
        folder.SetFolderTypeGUID(type);
        folder.SetParentFolderGUID(parentFolderGuid);
        return folder;
    }

    /// <summary>
    /// Starts from Unknown status and an empty state, fills revisionInfo in up to two async steps,
    /// and calls postAction once per chain with that same object. A failed or empty lookup leaves
    /// Unknown, an inactive revision gives Deleted, and a non-applicable one gives NotApplicable.
    /// Otherwise the latest revision of itemGuid decides between Current and Obsolete.
    /// </summary>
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
            IULB_ItemRevisionsResult revisionsResult = (IULB_ItemRevisionsResult)e.Result;
            IULB_ItemRevision revision;
            if (!revisionsResult.GetResult().GetSuccess() || (revision = revisionsResult.GetFirstItemRevision()) == null)
            {
                postAction?.Invoke(revisionInfo);
            }
            else if (!revision.GetIsActive())
            {
                revisionInfo.RevisionStatus = ItemRevisionStatus.Deleted;
                postAction?.Invoke(revisionInfo);
            }
            else
            {
                IULB_LifeCycleState lifeCycleState = vault.LifeCycleStateByGUID(revision.GetLifeCycleStateGUID());
                revisionInfo.LifeCycleStateHrid = lifeCycleState?.GetHRID() ?? string.Empty;
                // The state's text color is parsed as hex in the invariant culture. "FF0000" gives
                // 16711680, and a missing or unparsable color gives 0.
                revisionInfo.LifeCycleStateColor = (uint.TryParse(lifeCycleState?.GetTextColor(), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var result) ? result : 0u);
                if (!revision.GetIsApplicable())
                {
                    revisionInfo.RevisionStatus = ItemRevisionStatus.NotApplicable;
                    postAction?.Invoke(revisionInfo);
                }
                else
                {
                    // Applicable revisions need a second query. The life cycle HRID and color set
                    // above remain even if that query fails, in which case the status stays
                    // Unknown.
                    AsyncCallbackDXP latestRevisionCallback = new AsyncCallbackDXP();
                    latestRevisionCallback.OnRecieveResult += delegate (object se, AsyncCallbackEventArgs ea)
                    {
                        IULB_ItemsResult itemsResult = (IULB_ItemsResult)ea.Result;
                        if (itemsResult.GetResult().GetSuccess())
                        {
                            IULB_ItemRevision latestRevision = itemsResult.GetFirstItemRevision();
                            if (latestRevision != null)
                            {
                                // Compares the GUIDs ignoring case: equal means this revision is
                                // the latest, so Current; otherwise Obsolete.
                                revisionInfo.RevisionStatus = ((!string.Equals(revision.GetGUID(), latestRevision.GetGUID(), StringComparison.OrdinalIgnoreCase)) ? ItemRevisionStatus.Obsolete : ItemRevisionStatus.Current);
                            }
                        }

                        postAction?.Invoke(revisionInfo);
                    };
                    vault.GetItemsByGUID(itemGuid, new TEDMS_GetOptionSet(new TEDMS_GetOption[1] { TEDMS_GetOption.EDMS_GetOption_GetLatestRevisionOnly }), new TEDMS_VaultFlagSet(new TEDMS_VaultFlag[1] { TEDMS_VaultFlag.EDMS_VaultFlag_RefreshData }), latestRevisionCallback);
                }
            }
        };
        // Both requests pass RefreshData alone, without NoOptions.
        vault.GetItemRevisionsByGUID(revisionGuid, new TEDMS_VaultFlagSet(new TEDMS_VaultFlag[1] { TEDMS_VaultFlag.EDMS_VaultFlag_RefreshData }), asyncCallback);
    }

    /// <summary>
    /// Synchronous form of GetFullPathAsync; the hierarchy result is turned into text by
    /// GetFullPathCore.
    /// </summary>
    public static string GetFullPath(this IEDMS_Vault vault, IULB_Folder ulbFolder)
    {
        return GetFullPathCore(vault.GetFolderParentsHierarchy(ulbFolder.GetGUID(), new TEDMS_VaultFlagSet(new TEDMS_VaultFlag[1] { TEDMS_VaultFlag.EDMS_VaultFlag_NoOptions })));
    }

    /// <summary>
    /// A null folder reports an empty string at once, on the calling thread, without a vault call.
    /// Unlike GetFullPath, the request passes an empty flag set.
    /// </summary>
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
            string fullPath = GetFullPathCore((IULB_FoldersResult)e.Result);
            postAction?.Invoke(fullPath);
        };
        vault.GetFolderParentsHierarchy(ulbFolder.GetGUID(), new TEDMS_VaultFlagSet(), asyncCallback);
    }

    /// <summary>
    /// Appends each folder HRID followed by the platform separator, in the order the result lists
    /// them, so the path ends with a separator. Example: folders "Lib" and "Caps" give "Lib\Caps\"
    /// on Windows. A null or failed result gives an empty string.
    /// </summary>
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

    /// <summary>
    /// Walks fullPath one folder name at a time, resolving each name under the previous folder.
    /// Existing folders are used as found. A missing one is taken from virtualFoldersbyPath or
    /// built with NewFolder and listed in MissingFolders; this method does not add those to the
    /// vault. A null fullPath throws. An empty path returns a TargetFolder with a null folder and
    /// an empty path.
    /// </summary>
    public static EnsureFoldersResult EnsureFolders(this IEDMS_Vault vault, string fullPath, IDictionary<string, IULB_Folder> virtualFoldersbyPath, string folderTypeGuid = "28E8A24F-56A4-4384-93B1-BEC0FB2687AD")
    {
        if (fullPath == null)
        {
            throw new ArgumentNullException("fullPath");
        }

        string pathWithInsufficientPermissions = string.Empty;
        // Either slash splits, and empty segments are dropped, so "/Lib//Caps/" yields "Lib" and
        // "Caps".
        string[] folderNames = fullPath.Split(pathDelimiters, StringSplitOptions.RemoveEmptyEntries);
        IULB_Folder parentFolder = null;
        List<FolderWithPath> missingFolders = new List<FolderWithPath>();
        StringBuilder stringBuilder = new StringBuilder();
        for (int i = 0; i < folderNames.Length; i++)
        {
            string folderName = folderNames[i];
            stringBuilder.Append(folderName);
            stringBuilder.Append(pathDelimiters[0]);
            // folderPath is the accumulated path with a trailing backslash, such as "Lib\" and
            // then "Lib\Caps\". Keys in virtualFoldersbyPath must use this form to match.
            string folderPath = stringBuilder.ToString();
            IULB_Folder folder = vault.FolderByHRID(folderName, parentFolder?.GetGUID());
            if (folder == null)
            {
                if (!virtualFoldersbyPath.TryGetValue(folderPath, out var virtualFolder))
                {
                    // The new folder becomes the parent of the next name, so later missing names
                    // are built under it.
                    folder = vault.NewFolder(folderName, parentFolder?.GetGUID(), folderTypeGuid);
                    missingFolders.Add(new FolderWithPath(folder, folderPath));
                }
                else
                {
                    folder = virtualFolder;
                }
            }
            else
            {
                // Set again at every existing folder, so only the last existing folder decides: a
                // later folder that allows creation clears an earlier value. The trailing
                // backslash is trimmed, giving for example "Lib\Caps".
                pathWithInsufficientPermissions = ((!folder.GetCanCreate()) ? folderPath.TrimEnd(pathDelimiters) : string.Empty);
            }

            parentFolder = folder;
        }

        return new EnsureFoldersResult
        {
            TargetFolder = new FolderWithPath(parentFolder, stringBuilder.ToString()),
            MissingFolders = missingFolders,
            PathWithInsufficientPermissions = pathWithInsufficientPermissions
        };
    }

    /// <summary>
    /// Joins with a backslash and adds no trailing separator, unlike the paths EnsureFolders
    /// builds.
    /// </summary>
    public static string JoinPath(IList<string> folderHierarchy)
    {
        return string.Join(pathDelimiters[0].ToString(), folderHierarchy);
    }

    /// <summary>
    /// A standalone vault needs a non-empty catalog URL; any other mode needs GetPartCatalogService
    /// to return a catalog.
    /// </summary>
    public static bool IsSupportedPartCatalog(this IEDMS_Vault vault)
    {
        if ((vault.GetMode() == TEDMS_VaultMode.EDMS_VaultMode_Standalone && !string.IsNullOrEmpty(vault.GetCatalogURL())) || (vault.GetMode() != TEDMS_VaultMode.EDMS_VaultMode_Standalone && vault.GetPartCatalogService() != null))
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Sends a usage statistic through a command that reads the shared CParameterList. That list is
    /// cleared first, so any parameters set earlier are lost. Every exception is swallowed, so
    /// callers never see a failure.
    /// </summary>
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

    /// <summary>
    /// Reads only this folder's own parameters, not its parents'. Returns true only when both the
    /// vault GUID and the template item GUID are non-empty, and the last matching parameter wins
    /// when a name repeats. A null folder returns false with both outputs empty.
    /// </summary>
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
            if (string.Equals(parameter.GetHRID(), ComponentTemplateVaultGUIDParameter))
            {
                vaultGUID = parameter.GetDefaultValue();
            }

            if (string.Equals(parameter.GetHRID(), ComponentTemplateItemGUIDParameter))
            {
                templateItemGUID = parameter.GetDefaultValue();
            }
        }

        return !string.IsNullOrEmpty(vaultGUID) && !string.IsNullOrEmpty(templateItemGUID);
    }

    /// <summary>
    /// Works like TryGetTemplateForFolderNoParents but reads the revision GUID and climbs to parent
    /// folders until one folder supplies both values. The recursion ends with false when
    /// FolderByGUID gives null.
    /// </summary>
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
            if (string.Equals(parameter.GetHRID(), ComponentTemplateVaultGUIDParameter))
            {
                vaultGUID = parameter.GetDefaultValue();
            }

            if (string.Equals(parameter.GetHRID(), ComponentTemplateRevisionGUIDParameter))
            {
                revisionGUID = parameter.GetDefaultValue();
            }
        }

        if (!string.IsNullOrEmpty(vaultGUID) && !string.IsNullOrEmpty(revisionGUID))
        {
            return true;
        }

        // The recursive call resets both outputs, so a vault GUID found on this folder is lost
        // unless an ancestor holds both values.
        IULB_Folder parentFolder = vault.FolderByGUID(folder.GetParentFolderGUID());
        return vault.TryGetTemplateRevisionForFolder(parentFolder, out vaultGUID, out revisionGUID);
    }

    /// <summary>
    /// Empty or null input throws ArgumentException. Returns an empty string when the revision
    /// lookup or the item query fails, and null if the query succeeds without a revision. Example:
    /// the GUID of an older revision yields the GUID of its item's newest revision.
    /// </summary>
    public static string GetLatestRevisionGuid(this IEDMS_Vault vault, string revisionGUID)
    {
        if (string.IsNullOrEmpty(revisionGUID))
        {
            throw new ArgumentException("revisionGUID");
        }

        IULB_ItemRevision revision = vault.ItemRevisionByGUID(revisionGUID);
        if (revision == null)
        {
            return string.Empty;
        }

        IULB_ItemsResult itemsResult = vault.GetItemsByGUID(revision.GetItemGUID(), new TEDMS_GetOptionSet(new TEDMS_GetOption[1] { TEDMS_GetOption.EDMS_GetOption_GetLatestRevisionOnly }), new TEDMS_VaultFlagSet(new TEDMS_VaultFlag[2]
        {
            TEDMS_VaultFlag.EDMS_VaultFlag_NoOptions,
            TEDMS_VaultFlag.EDMS_VaultFlag_RefreshData
        }));
        if (!itemsResult.GetResult().GetSuccess())
        {
            return string.Empty;
        }

        return itemsResult.GetFirstItemRevision()?.GetGUID();
    }

    /// <summary>
    /// Lazy depth-first walk that yields each folder before its subfolders. Example: A with
    /// children B and C, where B has child D, gives A, B, D, C.
    /// </summary>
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

    /// <summary>
    /// Lazy; GetSubFolderCount is read again at every step of the loop.
    /// </summary>
    public static IEnumerable<IULB_Folder> Subfolders(this IULB_Folder folder)
    {
        for (int i = 0; i < folder.GetSubFolderCount(); i++)
        {
            yield return folder.GetSubFolder(i);
        }
    }

    /// <summary>
    /// Case-insensitive comparison with the same content type GUID that the raw search in
    /// CountLatestComponentRevisions uses.
    /// </summary>
    public static bool IsComponent(this IULB_ItemRevision itemRevision)
    {
        return string.Equals("CB3C11C4-E317-11DF-B822-12313F0024A2", itemRevision.GetContentTypeGUID(), StringComparison.OrdinalIgnoreCase);
    }
}
