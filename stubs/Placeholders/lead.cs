// placeholder, owner: vault
namespace DXP
{
    public enum TReservationStatus { eReserved }
}
namespace DXP
{
    public interface IEDMS_Vault { }
    public interface IEDMS_VaultManager { IEDMS_Vault GetInstalledVaultByGUID(string guid); }
    public interface IEDMS_DXPServerManager { IEDMS_Vault GetContentVault(); }
    public interface IULB_Folder { string GetGUID(); void SetNamingScheme(string value); }
    public static class IEDMS_VaultManagerHelper { public static IEDMS_Vault GetInstalledVaultByGUID(IEDMS_VaultManager m, string g) => m?.GetInstalledVaultByGUID(g); }
    public static class IEDMS_VaultHelper
    {
        public static IULB_Folder FolderByGUID(IEDMS_Vault v, string g) => null;
        public static IULB_Folder CreateFolder(IEDMS_Vault v) => null;
    }
    public static partial class Utils
    {
        public static IEDMS_VaultManager GetVaultManager() => null;
        public static IEDMS_DXPServerManager GetDXPServerManager() => null;
    }
}
namespace SCH
{
    public interface IPartChoice2 { string GetManufacturerName(); string GetMPN(); int GetPartChoiceType(); string GetPartID(); string GetPartSourceGUID(); string GetDescription(); }
    public interface IPartChoice6 : IPartChoice2 { string GetManagedPartGUID(); }
}
