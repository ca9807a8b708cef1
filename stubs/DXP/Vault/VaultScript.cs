// Stand-in for the host SDK's vault scripts (DXP): IEDM_Script collects folders, release directives, tags and
// acquisition pointers; ExecuteScript checks them all, then creates the folders, items, revisions, links and tags.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace DXP
{
    public class ScriptRelease
    {
        public IScriptDirective Directive;
        public string DocumentPath, DocumentKind;
        public byte[] Content;
    }

    public class VaultScript : IEDM_Script
    {
        private readonly VaultServer vault;
        public readonly List<string> Options = new List<string>();
        public readonly List<UlbFolder> Folders = new List<UlbFolder>();
        public readonly List<ScriptRelease> Releases = new List<ScriptRelease>();
        public readonly List<UlbItemTag> Tags = new List<UlbItemTag>();
        public readonly List<UlbAcquisitionPointer> Pointers = new List<UlbAcquisitionPointer>();
        public readonly List<string> ModelsToUpdate = new List<string>();
        public string GroupName;

        public VaultScript(VaultServer vault) { this.vault = vault; }

        public void StartAtomicGroup(string name) => GroupName = name;
        public void AddOption(string option) => Options.Add(option);
        public void AddFolder(IULB_Folder folder) => Folders.Add((UlbFolder)folder);
        public void AssignItemTags(IInterfaceList itemTags) => Tags.AddRange(itemTags.Cast<UlbItemTag>());
        public void AddAcquisitionPointer(IULB_AcquisitionPointer pointer) => Pointers.Add((UlbAcquisitionPointer)pointer);
        public void UpdateModelToLatestEx(string modelRevisionGuid, bool value) => ModelsToUpdate.Add(modelRevisionGuid);
        // The document is read now: the caller deletes its snapshot before the script runs.
        public void AddRelease(IScriptDirective directive, string documentPath, string documentKind) =>
            Releases.Add(new ScriptRelease
            {
                Directive = directive, DocumentPath = documentPath, DocumentKind = documentKind,
                Content = File.Exists(documentPath) ? File.ReadAllBytes(documentPath) : null
            });

        private static TScriptAction Action(ScriptRelease r) => (TScriptAction)r.Directive.Internal_GetAction();
        private static UlbItem ItemOf(ScriptRelease r) => (UlbItem)r.Directive.Internal_GetItem();
        private static UlbItemRevision RevisionOf(ScriptRelease r) => (UlbItemRevision)r.Directive.Internal_GetRevision();
        private static IEnumerable<T> List<T>(object list) => (list as IInterfaceList)?.Cast<T>() ?? Enumerable.Empty<T>();

        // Returns null on success, else the server's error; nothing is changed when an error is found.
        public string Execute()
        {
            var error = Check();
            if (error != null) return error;
            lock (vault)
            {
                foreach (var f in Folders.Where(f => vault.FolderByGUID(f.GUID) == null))
                {
                    f.Vault = vault;
                    vault.Folders.Add(f);
                }
                foreach (var r in Releases) Apply(r);
                foreach (var r in Releases.Where(r => string.Equals(r.DocumentKind, "CmpLib", StringComparison.OrdinalIgnoreCase))) MarkReleasedDocument(r);
                foreach (var itemGuid in Tags.Select(t => t.ItemGUID).Distinct(StringComparer.OrdinalIgnoreCase).ToList())
                    vault.ItemTags.RemoveAll(t => VaultServer.Same(t.ItemGUID, itemGuid));
                vault.ItemTags.AddRange(Tags);
                foreach (var p in Pointers)
                {
                    var rev = vault.Revision(p.GUID);
                    if (rev != null)
                    {
                        rev.SourceGUID = p.SourceGUID;
                        rev.SourceVaultGUID = p.SourceVaultGUID;
                    }
                }
            }
            return null;
        }

        private string Check()
        {
            var newRevisions = new HashSet<string>(Releases.Where(r => Action(r) != TScriptAction.Action_SkipRevision).Select(r => RevisionOf(r)?.GUID ?? string.Empty), StringComparer.OrdinalIgnoreCase);
            var newItems = new HashSet<string>(Releases.Select(r => ItemOf(r)?.GUID ?? string.Empty), StringComparer.OrdinalIgnoreCase);
            foreach (var f in Folders)
                if (!string.IsNullOrEmpty(f.ParentFolderGUID) && vault.FolderByGUID(f.ParentFolderGUID) == null && !Folders.Any(o => VaultServer.Same(o.GUID, f.ParentFolderGUID)))
                    return "Parent folder " + f.ParentFolderGUID + " of folder " + f.HRID + " not found";
            foreach (var r in Releases)
            {
                var item = ItemOf(r);
                var rev = RevisionOf(r);
                if (item == null || rev == null) return "Script directive has no item or revision";
                var action = Action(r);
                if (action == TScriptAction.Action_SkipRevision)
                {
                    if (vault.Revision(rev.GUID) == null) return "Item revision " + rev.GUID + " not found";
                    continue;
                }
                if (action == TScriptAction.eScriptAction_Add && vault.Item(item.GUID) == null) return "Item " + item.GUID + " not found";
                if (vault.Revision(rev.GUID) != null) return "Item revision " + rev.GUID + " already exists";
                if (vault.FolderByGUID(item.FolderGUID) == null && !Folders.Any(f => VaultServer.Same(f.GUID, item.FolderGUID)) && vault.Item(item.GUID) == null)
                    return "Folder " + item.FolderGUID + " not found";
                if (r.Content == null) return "File " + r.DocumentPath + " not found";
                foreach (var link in List<UlbItemRevisionLink>(r.Directive.Internal_GetRevisionLinks()))
                    if (VaultServer.Same(link.ChildVaultGUID, vault.GUID) && vault.Revision(link.ChildItemRevisionGUID) == null && !newRevisions.Contains(link.ChildItemRevisionGUID))
                        return "Item revision " + link.ChildItemRevisionGUID + " not found";
                foreach (var link in List<UlbItemLink>(r.Directive.Internal_GetAddItemLinks()))
                    if (vault.Item(link.ChildItemGUID) == null && !newItems.Contains(link.ChildItemGUID))
                        return "Item " + link.ChildItemGUID + " not found";
            }
            foreach (var t in Tags)
            {
                if (!vault.Tags.Any(x => VaultServer.Same(x.GUID, t.TagGUID))) return "Tag " + t.TagGUID + " not found";
                if (vault.Item(t.ItemGUID) == null && !newItems.Contains(t.ItemGUID)) return "Item " + t.ItemGUID + " not found";
            }
            return null;
        }

        // The host marks the open component library that the release came from (a snapshot of it was released): the
        // component gets the item and revision, and the document is saved.
        private void MarkReleasedDocument(ScriptRelease r)
        {
            var item = ItemOf(r);
            foreach (var document in ((Client)GlobalVars.Client).Documents.OfType<ComponentLib.ComponentLibraryDocument>()
                .Where(d => string.Equals(Path.GetFileName(d.GetFileName()), Path.GetFileName(r.DocumentPath), StringComparison.OrdinalIgnoreCase)).ToList())
            {
                var component = document.ComponentSet?.AllComponents().FirstOrDefault(c => c.ItemHrid == item.HRID);
                if (component == null) continue;
                component.SetGUID(item.GUID);
                component.SetRevisionGUID(RevisionOf(r).GUID);
                // its models released now or kept: linked to their vault items, no longer modified
                foreach (var link in component.ModelChoices.Items.Select(c => c.GetModelLink()).OfType<ComponentLib.ModelLinkObject>())
                {
                    var released = vault.Revision(link.GetRevisionGUID());
                    if (released == null) continue;
                    link.SetVaultGUID(vault.GUID);
                    link.SetItemGUID(released.ItemGUID);
                    link.SetRevisionId(released.RevisionId);
                    link.SetModelModified(false);
                }
                document.DoFileSave(document.GetKind());
            }
        }

        private void Apply(ScriptRelease r)
        {
            var source = ItemOf(r);
            var rev = RevisionOf(r);
            var parentRevisionGuid = rev.GUID;
            if (Action(r) != TScriptAction.Action_SkipRevision)
            {
                var item = vault.Item(source.GUID);
                if (item == null)
                {
                    item = new UlbItem
                    {
                        GUID = source.GUID, HRID = source.HRID, FolderGUID = source.FolderGUID, ContentTypeGUID = source.ContentTypeGUID,
                        LifeCycleDefinitionGUID = source.LifeCycleDefinitionGUID, RevisionNamingSchemeGUID = source.RevisionNamingSchemeGUID
                    };
                    if (string.IsNullOrEmpty(item.HRID))
                        item.HRID = vault.NextFreeHrid(vault.FolderByGUID(item.FolderGUID)?.GetNamingScheme(), item.ContentTypeGUID);
                    vault.ReservedHrids.Remove(item.HRID);
                    vault.Items.Add(item);
                }
                var previous = vault.LatestRevision(item.GUID);
                var stored = rev.Clone();
                stored.Parameters = new Dictionary<string, string>(rev.Parameters, StringComparer.OrdinalIgnoreCase);
                stored.Files = new List<string>();
                stored.ItemGUID = item.GUID;
                stored.ItemHRID = item.HRID;
                stored.ContentTypeGUID = item.ContentTypeGUID;
                stored.FolderGUID = item.FolderGUID;
                stored.ReleaseNotes = r.Directive.GetReleaseNotes() ?? string.Empty;
                if (string.IsNullOrEmpty(stored.RevisionId) || (previous != null && previous.RevisionId == stored.RevisionId))
                    stored.RevisionId = vault.NextRevisionIdForItem(item.GUID);
                stored.HRID = item.HRID + "-" + stored.RevisionId;
                var states = vault.LifeCycle(item.LifeCycleDefinitionGUID)?.States ?? new List<UlbLifeCycleState>();
                stored.LifeCycleStateGUID = Options.Contains("KeepLifecycleState") && previous != null
                    ? previous.LifeCycleStateGUID
                    : (states.FirstOrDefault(s => !s.IsInitialState) ?? states.FirstOrDefault())?.GUID ?? string.Empty;
                // the server keeps the hash of a released datasheet file, by which it is found again
                if (string.Equals(r.DocumentKind, "Datasheet", StringComparison.OrdinalIgnoreCase))
                    using (var md5 = System.Security.Cryptography.MD5.Create())
                        stored.Parameters["FileHash"] = BitConverter.ToString(md5.ComputeHash(r.Content)).Replace("-", string.Empty);
                if (string.IsNullOrEmpty(stored.Comment)) stored.Comment = stored.Name;
                if (!stored.Parameters.ContainsKey("Description")) stored.Parameters["Description"] = stored.Description;
                vault.StoreFile(stored, Path.GetFileName(r.DocumentPath), path => File.WriteAllBytes(path, r.Content));
                vault.Revisions.Add(stored);
                rev.SetRevisionId(stored.RevisionId);
                rev.SetHRID(stored.HRID);
            }
            foreach (var link in List<UlbItemRevisionLink>(r.Directive.Internal_GetRevisionLinks()))
            {
                var copy = (UlbItemRevisionLink)link.MemberwiseCopy();
                if (string.IsNullOrEmpty(copy.GUID)) copy.GUID = Guid.NewGuid().ToString();
                copy.ParentItemRevisionGUID = parentRevisionGuid;
                vault.RevisionLinks.Add(copy);
            }
            foreach (var link in List<UlbItemLink>(r.Directive.Internal_GetDeleteItemLinks()))
                vault.ItemLinks.RemoveAll(l => VaultServer.Same(l.GUID, link.GUID));
            foreach (var link in List<UlbItemLink>(r.Directive.Internal_GetAddItemLinks()))
            {
                if (string.IsNullOrEmpty(link.GUID)) link.GUID = Guid.NewGuid().ToString();
                if (string.IsNullOrEmpty(link.ParentItemGUID)) link.ParentItemGUID = source.GUID;
                vault.ItemLinks.Add(link);
            }
            foreach (var tag in List<UlbItemTag>(r.Directive.Internal_GetItemTags()))
                if (!vault.ItemTags.Any(t => VaultServer.Same(t.ItemGUID, tag.ItemGUID) && VaultServer.Same(t.TagGUID, tag.TagGUID)))
                    vault.ItemTags.Add(tag);
        }
    }
}
