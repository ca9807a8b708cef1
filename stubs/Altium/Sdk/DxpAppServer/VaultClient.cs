// Stand-in for the host's vault web client (Altium.Sdk.DxpAppServer): server-side item id generation and
// reservation, answered by the vault stand-in whose service URL it is given.
using System.Collections.Generic;
using DXP;

namespace Altium.Sdk.DxpAppServer
{
    public class VaultClient
    {
        private readonly string url;
        public VaultClient(string url) { this.url = url; }
        public string SessionID { get; set; }

        public IEnumerable<string> GenerateAndReserveItemHRIDs(string contentTypeGuid, string folderGuid, string namingScheme, int start, int count)
        {
            var vault = VaultServer.Instance;
            var result = new List<string>();
            // A different url gives an empty list; nothing reaches a server.
            if (vault.ServiceURL != url) return result;
            lock (vault.ReservedHrids)
            {
                for (var i = 0; i < count; i++)
                {
                    var hrid = vault.NextFreeHrid(namingScheme, contentTypeGuid);
                    vault.ReservedHrids.Add(hrid);
                    result.Add(hrid);
                }
            }
            return result;
        }
    }
}
