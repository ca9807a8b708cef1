/*
 * Produces revision HRIDs by two routes: one for an item already released, given its item GUID and
 * vault, and one for an unreleased item, given a naming scheme and its HRID.
 */
using DXP;

namespace SingleComponentEditor.Infrastructure.Interfaces;

public interface IHridGeneratorService
{
    string GenerateRevisionHridForReleasedItem(IULB_ItemRevision revision, string itemGuid, IEDMS_Vault vault);
    string GenerateRevisionHridForUnreleasedItem(IULB_ItemRevision revision, IULB_RevisionNamingScheme revisionNamingScheme, string itemHrid);
}
