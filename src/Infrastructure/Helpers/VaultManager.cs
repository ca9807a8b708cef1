/*
 * Looks up vaults through the host's server and vault managers.
 */
using DXP;

namespace SingleComponentEditor.Infrastructure.Helpers
{
    public static class VaultManager
    {
        public static IEDMS_Vault ContentVault => Utils.GetDXPServerManager()?.GetContentVault();

        public static IEDMS_Vault GetVault(string vaultGuid)
        {
            // A null or empty GUID gives null without asking the vault manager.
            return string.IsNullOrEmpty(vaultGuid)
                ? null
                : IEDMS_VaultManagerHelper.GetInstalledVaultByGUID(Utils.GetVaultManager(), vaultGuid);
        }

        /// <summary>
        /// Connected here means an installed vault was found for the GUID.
        /// </summary>
        public static bool IsConnected(string vaultGuid)
        {
            return GetVault(vaultGuid) != null;
        }
    }
}
