/*
 * Builds revision HRIDs by joining an item HRID and a revision id with a hyphen.
 */
using DXP;
using SingleComponentEditor.Infrastructure.Interfaces;
using System;

#nullable disable

namespace SingleComponentEditor.Infrastructure.Services
{
    class HridGeneratorService : IHridGeneratorService
    {
        public string GenerateRevisionHridForReleasedItem(
          IULB_ItemRevision revision,
          string itemGuid,
          IEDMS_Vault vault)
        {
            string itemHrid = revision.GetItemHRID();
            if (string.IsNullOrEmpty(itemHrid))
                throw new Exception("Revision of item " + itemGuid + " does not have HRID.");
            // The next revision comes from the release manager. With item HRID "CMP-001" and next
            // revision "2", the result is "CMP-001-2". An empty result from either step throws
            // instead of giving a partial HRID.
            string nextRevision = GlobalVars.EDesignData.GetState_ReleaseManager().GetNextRevision(vault, 0, revision);
            if (string.IsNullOrEmpty(nextRevision))
                throw new Exception("Cannot generate revision id for item " + itemGuid + ".");
            return itemHrid + "-" + nextRevision;
        }

        public string GenerateRevisionHridForUnreleasedItem(
          IULB_ItemRevision revision,
          IULB_RevisionNamingScheme revisionNamingScheme,
          string itemHrid)
        {
            // Assigns the initial revision id on the revision object from the naming scheme, so it
            // must run before GetRevisionId reads it; the item HRID is used as passed in,
            // unchecked.
            GlobalVars.EDesignData.SetInitialRevisionId(revision, revisionNamingScheme);
            string revisionId = revision.GetRevisionId();
            return itemHrid + "-" + revisionId;
        }
    }
}
