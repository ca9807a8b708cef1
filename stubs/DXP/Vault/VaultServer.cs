// Stand-in for the host's vault server (DXP): an in-memory vault seeded from Data/vault.xml, with item id
// reservation per naming scheme, revision naming, raw search and released files kept in a folder on disk.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace DXP
{
    public partial class VaultServer : IEDMS_Vault
    {
        public const string SeedVaultGuid = "{5EED0000-0000-4000-8000-00000000CAFE}";
        public static string SeedFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "vault.xml");
        private static VaultServer instance;

        public static VaultServer Instance => instance ?? Reset();

        public static VaultServer Reset(string storagePath = null)
        {
            instance = new VaultServer(XDocument.Load(SeedFile).Root, storagePath ?? Environment.GetEnvironmentVariable("SCE_VAULT_STORAGE")
                ?? Path.Combine(Path.GetTempPath(), "SceVault-" + Guid.NewGuid().ToString("N")));
            return instance;
        }

        public static bool Same(string a, string b) => string.Equals(a?.Trim('{', '}'), b?.Trim('{', '}'), StringComparison.OrdinalIgnoreCase);

        public string GUID, HRID, ServiceURL, StoragePath;
        public bool Enabled = true;
        public readonly List<UlbFolder> Folders = new List<UlbFolder>();
        public readonly List<UlbItem> Items = new List<UlbItem>();
        public readonly List<UlbItemRevision> Revisions = new List<UlbItemRevision>();
        public readonly List<UlbItemLink> ItemLinks = new List<UlbItemLink>();
        public readonly List<UlbItemRevisionLink> RevisionLinks = new List<UlbItemRevisionLink>();
        public readonly List<UlbItemTag> ItemTags = new List<UlbItemTag>();
        public readonly List<UlbTag> Tags = new List<UlbTag>();
        public readonly List<UlbContentType> ContentTypes = new List<UlbContentType>();
        public readonly List<UlbLifeCycleDefinition> LifeCycles = new List<UlbLifeCycleDefinition>();
        public readonly List<UlbRevisionNamingScheme> RevisionSchemes = new List<UlbRevisionNamingScheme>();
        public readonly HashSet<string> ReservedHrids = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        public static readonly HashSet<string> Features = new HashSet<string> { "HRIDReservationSupport", "HRIDGenerationForClientSupport", "RawSearchSupport" };

        public VaultServer(XElement seed, string storagePath)
        {
            StoragePath = storagePath;
            GUID = (string)seed.Attribute("GUID");
            HRID = (string)seed.Attribute("HRID");
            ServiceURL = (string)seed.Attribute("Url");
            foreach (var e in seed.Elements("ContentType"))
                ContentTypes.Add(new UlbContentType { GUID = A(e, "GUID"), HRID = A(e, "HRID"), Code = A(e, "Code") });
            foreach (var e in seed.Elements("Lifecycle"))
            {
                var d = Linked(new UlbLifeCycleDefinition(), e);
                d.States.AddRange(e.Elements("State").Select(s => new UlbLifeCycleState
                {
                    GUID = A(s, "GUID"), HRID = A(s, "HRID"), TextColor = A(s, "Color"),
                    IsInitialState = A(s, "Initial") == "true", IsApplicable = A(s, "Applicable") != "false"
                }));
                LifeCycles.Add(d);
            }
            foreach (var e in seed.Elements("RevisionScheme"))
                RevisionSchemes.Add(Linked(new UlbRevisionNamingScheme { InitialRevision = A(e, "Initial") }, e));
            foreach (var e in seed.Descendants("Tag").Where(t => t.Parent.Name == "TagFamily"))
                Tags.Add(new UlbTag { GUID = A(e, "GUID"), HRID = A(e, "HRID"), ParentTagGUID = (string)e.Attribute("Parent"), TagFamilyGUID = A(e.Parent, "GUID") });
            foreach (var e in seed.Descendants("Folder"))
            {
                var f = new UlbFolder { Vault = this, GUID = A(e, "GUID"), HRID = A(e, "HRID"), NamingScheme = A(e, "NamingScheme"), FolderTypeGUID = A(e, "Type") };
                f.ParentFolderGUID = e.Parent.Name == "Folder" ? A(e.Parent, "GUID") : string.Empty;
                f.Parameters.AddRange(e.Elements("Parameter").Select(p => new UlbFolderParameter { HRID = A(p, "Name"), DefaultValue = A(p, "Value") }));
                Folders.Add(f);
            }
            foreach (var e in seed.Elements("Item"))
            {
                var item = new UlbItem
                {
                    GUID = A(e, "GUID"), HRID = A(e, "HRID"), FolderGUID = A(e, "Folder"), ContentTypeGUID = A(e, "ContentType"),
                    LifeCycleDefinitionGUID = A(e, "Lifecycle"), RevisionNamingSchemeGUID = A(e, "RevisionScheme")
                };
                Items.Add(item);
                foreach (var r in e.Elements("Revision"))
                {
                    var rev = new UlbItemRevision
                    {
                        GUID = A(r, "GUID"), ItemGUID = item.GUID, ItemHRID = item.HRID, RevisionId = A(r, "RevisionId"), Name = A(r, "Name"),
                        Description = A(r, "Description"), Comment = (string)r.Attribute("Comment") ?? A(r, "Name"), ReleaseNotes = A(r, "ReleaseNotes"), ContentTypeGUID = item.ContentTypeGUID, FolderGUID = item.FolderGUID,
                        LifeCycleStateGUID = A(r, "State"), HRID = item.HRID + "-" + A(r, "RevisionId")
                    };
                    foreach (var p in r.Elements("Parameter")) rev.Parameters[A(p, "Name")] = A(p, "Value");
                    foreach (var l in r.Elements("Link"))
                        RevisionLinks.Add(new UlbItemRevisionLink
                        {
                            GUID = Guid.NewGuid().ToString(), HRID = A(l, "HRID"), ParentVaultGUID = GUID, ParentItemRevisionGUID = rev.GUID,
                            ChildVaultGUID = GUID, ChildItemRevisionGUID = A(l, "Child"), Data = A(l, "Data")
                        });
                    foreach (var t in r.Elements("Tag")) ItemTags.Add(new UlbItemTag { ItemGUID = item.GUID, TagGUID = A(t, "GUID") });
                    foreach (var file in r.Elements("File"))
                        StoreFile(rev, A(file, "Name"), path => File.WriteAllText(path, file.Value.Trim()));
                    Revisions.Add(rev);
                }
            }
        }

        private static string A(XElement e, string name) => (string)e.Attribute(name) ?? string.Empty;

        private T Linked<T>(T d, XElement e) where T : UlbContentTypeLinked
        {
            d.GUID = A(e, "GUID");
            d.HRID = A(e, "HRID");
            d.ControlPerContentType = A(e, "ContentTypes") != string.Empty;
            d.ContentTypes.AddRange(A(e, "ContentTypes").Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries).Select(g => ContentTypes.First(c => Same(c.GUID, g))));
            return d;
        }

        public string RevisionFolder(string revisionGuid) => Path.Combine(StoragePath, revisionGuid.Trim('{', '}'), "Released");

        public void StoreFile(UlbItemRevision rev, string name, Action<string> write)
        {
            var dir = RevisionFolder(rev.GUID);
            Directory.CreateDirectory(dir);
            write(Path.Combine(dir, name));
            rev.Files.Add(name);
        }

        public List<UlbFolder> SubFolders(string guid) => Folders.Where(f => Same(f.ParentFolderGUID, guid)).ToList();
        public UlbItem Item(string guid) => Items.FirstOrDefault(i => Same(i.GUID, guid));
        public UlbItemRevision Revision(string guid) => Revisions.FirstOrDefault(r => Same(r.GUID, guid));
        public UlbItemRevision LatestRevision(string itemGuid) => Revisions.LastOrDefault(r => Same(r.ItemGUID, itemGuid));
        public UlbRevisionNamingScheme Scheme(string guid) => RevisionSchemes.FirstOrDefault(s => Same(s.GUID, guid));
        public UlbLifeCycleDefinition LifeCycle(string guid) => LifeCycles.FirstOrDefault(s => Same(s.GUID, guid));
        private static IEnumerable<string> Split(string guids) => (guids ?? string.Empty).Split(new[] { '|', ';', ',' }, StringSplitOptions.RemoveEmptyEntries);
        private static bool Empty(string s) => string.IsNullOrEmpty(s);

        private static T Answer<T>(T result, IEDM_AsyncCallback callback)
        {
            callback?.ReceiveResult(result);
            return result;
        }

        // Revision ids: numeric schemes count 1, 2, 3...; alphabetic ones A, B, ... Z, AA, AB...
        public static string NextRevisionId(string current, string initial)
        {
            if (Empty(current)) return Empty(initial) ? "1" : initial;
            if (int.TryParse(current, out var n)) return (n + 1).ToString();
            var chars = current.ToUpperInvariant().ToCharArray();
            for (var i = chars.Length - 1; i >= 0; i--)
            {
                if (chars[i] < 'Z') { chars[i]++; return new string(chars); }
                chars[i] = 'A';
            }
            return "A" + new string(chars);
        }

        public string NextRevisionIdForItem(string itemGuid, string schemeGuid = null)
        {
            var item = Item(itemGuid);
            var scheme = Scheme(schemeGuid ?? item?.RevisionNamingSchemeGUID) ?? RevisionSchemes.FirstOrDefault();
            return NextRevisionId(LatestRevision(itemGuid)?.RevisionId, scheme?.InitialRevision);
        }

        // Item naming schemes like "CMP-{0000}", "$CONTENT_TYPE_CODE-{00000}", "$CONTENT_TYPE_CODE-001-{A00}".
        public static bool IsValidNamingScheme(string scheme) => !string.IsNullOrEmpty(scheme) && Regex.IsMatch(scheme, @"^[^{}]*\{[0A]+\}[^{}]*$");

        public string FormatHrid(string scheme, string contentTypeGuid, int number)
        {
            var code = ContentTypes.FirstOrDefault(c => Same(c.GUID, contentTypeGuid))?.Code ?? "ITEM";
            var m = Regex.Match(scheme.Replace("$CONTENT_TYPE_CODE", code), @"\{([0A]+)\}");
            var pattern = m.Groups[1].Value;
            var text = new char[pattern.Length];
            for (var i = pattern.Length - 1; i >= 0; i--)
            {
                var radix = pattern[i] == 'A' ? 26 : 10;
                text[i] = (char)((pattern[i] == 'A' ? 'A' : '0') + number % radix);
                number /= radix;
            }
            return m.Result("$`") + new string(text) + m.Result("$'");
        }

        public bool IsHridUsed(string hrid) => ReservedHrids.Contains(hrid) || Items.Any(i => string.Equals(i.HRID, hrid, StringComparison.OrdinalIgnoreCase));

        public string NextFreeHrid(string scheme, string contentTypeGuid, ICollection<string> skip = null)
        {
            if (!IsValidNamingScheme(scheme)) scheme = "$CONTENT_TYPE_CODE-{00000}";
            for (var n = 1; n < 1000000; n++)
            {
                var hrid = FormatHrid(scheme, contentTypeGuid, n);
                if (!IsHridUsed(hrid) && (skip == null || !skip.Contains(hrid))) return hrid;
            }
            return string.Empty;
        }

        public IInterfaceList<IReservationResult> ReserveItemHRIDs(string hrids)
        {
            lock (ReservedHrids)
            {
                return new InterfaceList<IReservationResult>(Split(hrids).Select(h => new ReservationResult
                {
                    HRID = h, Status = IsHridUsed(h) ? TReservationStatus.rsyAlreadyUsed : ReservedHrids.Add(h) ? TReservationStatus.rsyOK : TReservationStatus.rsyInvalid
                }));
            }
        }

        public string GetVaultGUID() => GUID;
        public string GetHRID() => HRID;
        public string GetDescription() => HRID;
        public bool GetEnabled() => Enabled;
        public TEDMS_VaultMode GetMode() => TEDMS_VaultMode.EDMS_VaultMode_Workspace;
        public string GetCatalogURL() => string.Empty;
        public string GetServiceURL() => ServiceURL;
        public string GetSessionHandle() => "session-" + GUID;
        public bool IsFeatureSupported(string feature) => Features.Contains(feature);
        public IInterfaceList CreateInterfaceList() => new InterfaceList<object>();
        public IEDM_AsyncContext CreateAsyncContext() => new AsyncContext();
        public IULB_Folder CreateFolder() => new UlbFolder { Vault = this };
        public IULB_Item CreateItem() => new UlbItem();
        public IULB_ItemRevision CreateItemRevision() => new UlbItemRevision();
        public IULB_ItemLink CreateItemLink() => new UlbItemLink();
        public IULB_ItemRevisionLink CreateItemRevisionLink() => new UlbItemRevisionLink();
        public IULB_ItemTag CreateItemTag() => new UlbItemTag();
        public IULB_AcquisitionPointer CreateAcquisitionPointer() => new UlbAcquisitionPointer();
        public IEDM_Script CreateScript() => new VaultScript(this);
        public IULB_Folder FolderByGUID(string guid) => Empty(guid) ? null : Folders.FirstOrDefault(f => Same(f.GUID, guid));
        public IULB_Folder FolderByHRID(string hrid, string parentFolderGuid) =>
            Folders.FirstOrDefault(f => string.Equals(f.HRID, hrid, StringComparison.OrdinalIgnoreCase) && Same(f.ParentFolderGUID ?? string.Empty, parentFolderGuid ?? string.Empty));
        public IULB_ItemRevision ItemRevisionByGUID(string guid) => Revision(guid);
        public IULB_ItemRevision GetLastItemRevision(string itemGuid) => LatestRevision(itemGuid);
        public IULB_LifeCycleState LifeCycleStateByGUID(string guid) => LifeCycles.SelectMany(d => d.States).FirstOrDefault(s => Same(s.GUID, guid));

        // The state change of a revision's release carries its release notes.
        public IULB_LifeCycleStateChangesResult GetStateChangesForItemRevision(string revisionGuid, TEDMS_VaultFlagSet flags, IEDM_AsyncCallback callback = null, IEDM_AsyncContext context = null)
        {
            var rev = Revision(revisionGuid);
            return Answer(rev == null ? new VaultResults(null, "Item revision " + revisionGuid + " not found") : new VaultResults(new[] { new UlbLifeCycleStateChange { Note = rev.ReleaseNotes } }), callback);
        }

        public IULB_FoldersResult GetFolders(string parentFolderGuid, string hrid, bool recursive, TEDMS_VaultFlagSet flags, IEDM_AsyncCallback callback = null, IEDM_AsyncContext context = null) =>
            Answer(new VaultResults(SubFolders(parentFolderGuid ?? string.Empty).Where(f => Empty(hrid) || string.Equals(f.HRID, hrid, StringComparison.OrdinalIgnoreCase))), callback);

        public IULB_FoldersResult GetFolderParentsHierarchy(string folderGuid, TEDMS_VaultFlagSet flags, IEDM_AsyncCallback callback = null)
        {
            var chain = new List<UlbFolder>();
            for (var f = (UlbFolder)FolderByGUID(folderGuid); f != null && chain.Count < 100; f = (UlbFolder)FolderByGUID(f.ParentFolderGUID))
                chain.Insert(0, f);
            return Answer(chain.Count == 0 ? new VaultResults(null, "Folder " + folderGuid + " not found") : new VaultResults(chain), callback);
        }

        public IULB_FoldersResult AddFolders(IInterfaceList folders, TEDMS_VaultFlagSet flags)
        {
            var list = folders.Cast<UlbFolder>().ToList();
            foreach (var f in list)
            {
                if (FolderByGUID(f.GUID) != null) return new VaultResults(null, "Folder " + f.GUID + " already exists");
                if (!Empty(f.ParentFolderGUID) && FolderByGUID(f.ParentFolderGUID) == null && !list.Any(o => Same(o.GUID, f.ParentFolderGUID)))
                    return new VaultResults(null, "Parent folder " + f.ParentFolderGUID + " not found");
            }
            foreach (var f in list)
            {
                f.Vault = this;
                Folders.Add(f);
            }
            return new VaultResults(list);
        }

        public IULB_ItemsResult GetItemsByGUID(string itemGuids, TEDMS_GetOptionSet options, TEDMS_VaultFlagSet flags, IEDM_AsyncCallback callback = null, IEDM_AsyncContext context = null)
        {
            var items = Split(itemGuids).Select(Item).Where(i => i != null).ToList();
            return Answer(ItemsResult(items, options), callback);
        }

        private VaultResults ItemsResult(List<UlbItem> items, TEDMS_GetOptionSet options)
        {
            var latestOnly = options != null && options.Contains(TEDMS_GetOption.EDMS_GetOption_GetLatestRevisionOnly);
            var result = new VaultResults(items);
            foreach (var item in items)
                result.Revisions.AddRange(latestOnly ? new[] { LatestRevision(item.GUID) }.Where(r => r != null) : Revisions.Where(r => Same(r.ItemGUID, item.GUID)));
            return result;
        }

        public IULB_ItemsResult SearchItems(string hrid, string folderGuid, string contentTypeGuid, string name, string parameterName, string parameterValue, int maxCount, TEDMS_GetOptionSet options, TEDMS_VaultFlagSet flags)
        {
            var items = Items.Where(i => (Empty(hrid) || string.Equals(i.HRID, hrid, StringComparison.OrdinalIgnoreCase))
                && (Empty(folderGuid) || Same(i.FolderGUID, folderGuid)) && (Empty(contentTypeGuid) || Same(i.ContentTypeGUID, contentTypeGuid))
                && (Empty(name) || string.Equals(LatestRevision(i.GUID)?.Name, name, StringComparison.OrdinalIgnoreCase))
                && (Empty(parameterName) || (LatestRevision(i.GUID)?.Parameters.TryGetValue(parameterName, out var v) == true && (Empty(parameterValue) || v == parameterValue))));
            return ItemsResult((maxCount > 0 ? items.Take(maxCount) : items).ToList(), options);
        }

        public IULB_ItemRevisionsResult GetItemRevisionsByGUID(string revisionGuids, TEDMS_VaultFlagSet flags, IEDM_AsyncCallback callback = null, IEDM_AsyncContext context = null) =>
            Answer(new VaultResults(Split(revisionGuids).Select(Revision).Where(r => r != null)), callback);

        public IULB_ItemRevisionsResult GetItemRevisionsBySourceGUID(string sourceGuids, TEDMS_VaultFlagSet flags) =>
            new VaultResults(Revisions.Where(r => Split(sourceGuids).Any(g => Same(g, r.SourceGUID))));

        public IULB_GUIDsResult GetItemRevisionGUIDsByParameter(string parameterName, string parameterValue, TEDMS_VaultFlagSet flags) =>
            new VaultResults(Revisions.Where(r => r.Parameters.TryGetValue(parameterName ?? string.Empty, out var v) && v == parameterValue).Select(r => r.GUID));

        public IULB_DataFoldersResult GetDataFilesForItemRevision(string revisionGuid, TULB_ReleasedFileTypeSet fileTypes, TEDMS_VaultFlagSet flags, IEDM_AsyncCallback callback = null, IEDM_AsyncContext context = null)
        {
            var rev = Revision(revisionGuid);
            if (rev == null) return Answer(new VaultResults(null, "Item revision " + revisionGuid + " not found"), callback);
            var folder = new UlbDataFolder { HRID = DxpUtils.ULB_ReleasedFileTypeToString(TULB_ReleasedFileType.ERFT_Default) };
            folder.Files.AddRange(rev.Files.Select(f => new UlbDataFile { HRID = f }));
            return Answer(new VaultResults(new[] { folder }), callback);
        }

        public IULB_ContentTypesResult GetContentTypesByGUID(string guids, TEDMS_VaultFlagSet flags)
        {
            var found = ContentTypes.Where(c => Split(guids).Any(g => Same(g, c.GUID))).ToList();
            return found.Count == 0 ? new VaultResults(null, "Content type " + guids + " not found") : new VaultResults(found);
        }

        public IULB_TagsResult GetTagsForTagFamily(string tagFamilyGuid, TEDMS_VaultFlagSet flags) => new VaultResults(Tags.Where(t => Same(t.TagFamilyGUID, tagFamilyGuid)));

        public IULB_ItemLinksResult GetItemLinks(string parentItemGuid, string childItemGuid, TEDMS_VaultFlagSet flags) =>
            GetItemLinksByType(string.Empty, flags, null, null, parentItemGuid, childItemGuid);

        public IULB_ItemLinksResult GetItemLinksByType(string linkTypeGuid, TEDMS_VaultFlagSet flags, IEDM_AsyncCallback callback, IEDM_AsyncContext context, string parentItemGuid, string childItemGuid) =>
            Answer(new VaultResults(ItemLinks.Where(l => (Empty(linkTypeGuid) || Same(l.LinkTypeGUID, linkTypeGuid))
                && (Empty(parentItemGuid) || Same(l.ParentItemGUID, parentItemGuid)) && (Empty(childItemGuid) || Same(l.ChildItemGUID, childItemGuid)))), callback);

        public IULB_ItemRevisionLinksResult GetItemRevisionLinks(string parentRevisionGuid, string childRevisionGuid, TEDMS_VaultFlagSet flags) =>
            new VaultResults(RevisionLinks.Where(l => (Empty(parentRevisionGuid) || Same(l.ParentItemRevisionGUID, parentRevisionGuid))
                && (Empty(childRevisionGuid) || Same(l.ChildItemRevisionGUID, childRevisionGuid))));

        public IULB_LifeCycleDefinitionsResult GetAllLifeCycleDefinitions(TEDMS_VaultFlagSet flags) => new VaultResults(LifeCycles);
        public IULB_RevisionNamingSchemesResult GetAllRevisionNamingSchemes(TEDMS_VaultFlagSet flags) => new VaultResults(RevisionSchemes);

        public IEDM_AsyncRawSearchResult RawSearchVault(IEDM_RawSearchOptions options, TEDMS_VaultFlagSet flags)
        {
            var query = ((RawSearchOptions)options).Query;
            var hits = query == null ? Revisions.Count : Revisions.Count(r => query.Matches(this, r));
            var result = new VaultResults(null, hits == 0 ? "No results found" : null);
            result.Result.TotalHits = hits;
            return result;
        }

        public IEDM_AsyncScriptResult ExecuteScript(string name, IEDM_Script script, TEDMS_VaultFlagSet flags, IEDM_AsyncCallback callback = null, IEDM_AsyncContext context = null)
        {
            var error = ((VaultScript)script).Execute();
            return Answer(new VaultResults(null, error), callback);
        }
    }
}
