/*
 * Broadcasts the host's custom EDMS notifications through the global client.
 */
using DXP;

namespace SingleComponentEditor.Infrastructure.Helpers
{
    public static class EdmNotificationHelper
    {
        public static void BroadcastReleaseCommited(string itemGuid, string revisionGuid)
        {
            // Starts empty, and each call writes one name/value pair into it by reference, so the
            // release notice carries both GUIDs. The refresh notice below sends null parameters
            // instead.
            string parameters = string.Empty;
            Utils.SetParamterValue(ref parameters, "ItemGUID", itemGuid);
            Utils.SetParamterValue(ref parameters, "RevisionGUID", revisionGuid);
            GlobalVars.Client.BroadcastNotification(new CustomNotification("EDMS.ReleaseCommited", 0, parameters));
        }

        public static void BroadcastRefreshVaultExplorer()
        {
            GlobalVars.Client.BroadcastNotification(new CustomNotification("EDMS.RefreshVaultExplorer", 0, null));
        }
    }
}
