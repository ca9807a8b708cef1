/*
 * Immutable set of vault, item and revision GUID strings, fixed at construction; PartImportData
 * carries one as its SourceInfo.
 */
namespace SingleComponentEditor.Model.PartSearch
{
    public class PartSourceInfo
    {
        public string VaultGuid { get; }
        public string ItemGuid { get; }
        public string RevisionGuid { get; }

        public PartSourceInfo(string vaultGuid, string itemGuid, string revisionGuid)
        {
            VaultGuid = vaultGuid;
            ItemGuid = itemGuid;
            RevisionGuid = revisionGuid;
        }
    }
}
