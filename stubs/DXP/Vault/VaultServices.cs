// Stand-in for the host's vault services (DXP): the vault manager that knows the seeded vault by GUID, the file
// cache that downloads released files from the vault's folder, and the server manager with its settings (the vault
// stand-in has no dictionaries: no dictionaries manager).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace DXP
{
    public interface IEDMS_VaultManager
    {
        IEDMS_Vault GetInstalledVaultByGUID(string vaultGuid);
    }

    public static class IEDMS_VaultManagerHelper
    {
        public static IEDMS_Vault GetInstalledVaultByGUID(IEDMS_VaultManager manager, string vaultGuid) => manager?.GetInstalledVaultByGUID(vaultGuid);
    }

    public class VaultManagerStub : IEDMS_VaultManager
    {
        public static readonly VaultManagerStub Instance = new VaultManagerStub();
        public IEDMS_Vault GetInstalledVaultByGUID(string vaultGuid) => VaultServer.Same(VaultServer.Instance.GUID, vaultGuid) ? VaultServer.Instance : null;
    }

    public interface IEDMS_VaultFileCache
    {
        IEDM_AsyncFileResult GetCachedFilesForItemRevision(IEDMS_Vault vault, string revisionGuid, TEDMS_VaultFlagSet flags);
        IEDM_FileResult FindFirstFilePath(IEDMS_Vault vault, IULB_ItemRevision revision, TULB_ReleasedFileType fileType, string fileExtension);
        IEDM_FileResult GetItemRevisionCachedFilesPath(IEDMS_Vault vault, IULB_ItemRevision revision, TULB_ReleasedFileType fileType);
        IInterfaceList GetFilePathsForItemRevisions(IEDMS_Vault vault, IInterfaceList revisions);
    }

    // The cache keeps <cache>/<revision guid>/Released/<files>, copied ("downloaded") from the vault's folder.
    public class VaultFileCache : IEDMS_VaultFileCache
    {
        public static readonly VaultFileCache Instance = new VaultFileCache();
        public string CachePath = Path.Combine(Path.GetTempPath(), "SceVaultCache-" + Guid.NewGuid().ToString("N"));

        private VaultResult Download(IEDMS_Vault vault, string revisionGuid)
        {
            var server = vault as VaultServer;
            var rev = server?.Revision(revisionGuid);
            if (rev == null) return new VaultResult("Item revision " + revisionGuid + " not found");
            var root = Path.Combine(CachePath, rev.GUID.Trim('{', '}'));
            var target = Path.Combine(root, "Released");
            Directory.CreateDirectory(target);
            foreach (var file in rev.Files)
            {
                var source = Path.Combine(server.RevisionFolder(rev.GUID), file);
                if (!File.Exists(source)) return new VaultResult("Released file " + file + " is missing in the vault");
                var dest = Path.Combine(target, file);
                if (File.Exists(dest)) File.SetAttributes(dest, FileAttributes.Normal);
                File.Copy(source, dest, true);
                File.SetAttributes(dest, FileAttributes.ReadOnly);
            }
            return new VaultResult { FilePath = root };
        }

        private VaultResult ReleasedFolder(IEDMS_Vault vault, string revisionGuid)
        {
            var result = Download(vault, revisionGuid);
            if (result.Success) result.FilePath = Path.Combine(result.FilePath, "Released");
            return result;
        }

        public IEDM_AsyncFileResult GetCachedFilesForItemRevision(IEDMS_Vault vault, string revisionGuid, TEDMS_VaultFlagSet flags) =>
            new VaultResults { Result = ReleasedFolder(vault, revisionGuid) };

        public IEDM_FileResult GetItemRevisionCachedFilesPath(IEDMS_Vault vault, IULB_ItemRevision revision, TULB_ReleasedFileType fileType) =>
            ReleasedFolder(vault, revision?.GetGUID());

        public IEDM_FileResult FindFirstFilePath(IEDMS_Vault vault, IULB_ItemRevision revision, TULB_ReleasedFileType fileType, string fileExtension)
        {
            var result = ReleasedFolder(vault, revision?.GetGUID());
            if (!result.Success) return result;
            var ext = "." + (fileExtension ?? string.Empty).TrimStart('.');
            var file = Directory.GetFiles(result.FilePath).FirstOrDefault(f => ext == "." || string.Equals(Path.GetExtension(f), ext, StringComparison.OrdinalIgnoreCase));
            return file == null ? new VaultResult("No " + ext + " file in revision " + revision.GetHRID()) : new VaultResult { FilePath = file };
        }

        public IInterfaceList GetFilePathsForItemRevisions(IEDMS_Vault vault, IInterfaceList revisions) =>
            new InterfaceList<object>(revisions.Cast<IULB_ItemRevision>().Select(r => (object)Download(vault, r.GetGUID())));
    }

    public interface IEDMS_UserInfo
    {
        bool FeatureAllowed(string feature);
    }

    public interface IEDMS_SettingsService
    {
        bool GetSetting(string name, out string value, out string source);
    }

    public interface IEDMS_DXPServerManager
    {
        IEDMS_Vault GetEnterpriseVault();
        IEDMS_Vault GetContentVault();
        IEDMS_UserInfo GetUserInfo();
        IEDMS_SettingsService GetSettingsService();
        IEDMS_DictionariesManagerWrapper GetDictionariesManagerWrapper();
    }

    public static class IEDMS_DXPServerManagerHelper
    {
        public static IEDMS_SettingsService GetSettingsService(IEDMS_DXPServerManager manager) => manager.GetSettingsService();
    }

    // Settings come from the environment (e.g. SCE_Components.Symbol.ReleaseTargetPath) or Settings.
    public class DXPServerManagerStub : IEDMS_DXPServerManager, IEDMS_UserInfo, IEDMS_SettingsService
    {
        public static readonly DXPServerManagerStub Instance = new DXPServerManagerStub();
        public readonly Dictionary<string, string> Settings = new Dictionary<string, string>();
        public IEDMS_Vault GetEnterpriseVault() => VaultServer.Instance;
        public IEDMS_Vault GetContentVault() => VaultServer.Instance;
        public IEDMS_UserInfo GetUserInfo() => this;
        public bool FeatureAllowed(string feature) => false;
        public IEDMS_SettingsService GetSettingsService() => this;
        public IEDMS_DictionariesManagerWrapper GetDictionariesManagerWrapper() => null;
        public bool GetSetting(string name, out string value, out string source)
        {
            source = "stand-in";
            value = Environment.GetEnvironmentVariable("SCE_" + name);
            return value != null || Settings.TryGetValue(name, out value);
        }
    }

    public static partial class Utils
    {
        public static IEDMS_DXPServerManager GetDXPServerManager() => DXPServerManagerStub.Instance;
        public static IEDMS_VaultManager GetVaultManager() => VaultManagerStub.Instance;
    }
}

namespace EDP
{
    public static partial class Utils
    {
        public static DXP.IEDMS_VaultManager GetVaultManager() => DXP.VaultManagerStub.Instance;
        public static DXP.IEDMS_VaultFileCache GetEDMS_VaultFileCache() => DXP.VaultFileCache.Instance;
        public static DXP.IEDM_RawSearchOptions CreateEDMS_RawSearchOptions() => new DXP.RawSearchOptions();
        public static bool IsHarnessLibrarySupported(DXP.IEDMS_Vault vault) => vault?.IsFeatureSupported("HarnessLibrarySupport") == true;
        public static IComponentSearch GetComponentSearch() => ComponentSearchStub.Instance;
        public static DXP.EDMS.IParameterValueConvertorFactory CreateEDMS_ParameterValueConvertorFactory() => new DXP.EDMS.ParameterValueConvertor();
    }
}
