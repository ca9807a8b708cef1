/*
 * Describes each supported model kind: its content type GUID, file extension, label, name
 * templates, factory and release folder setting, held in six static descriptors. GetModelKind maps
 * a content type GUID to a kind string, and GetModelHelper maps that string to a descriptor, which
 * model objects use for their label and extension. Initialize calls Refresh on every descriptor,
 * which starts a background read of the default release folder from server settings.
 * TryGetDefaultFolderPath waits for that read before using its result.
 */
using DXP;
using EDP;
using Utils = DXP.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Threading;

namespace SingleComponentEditor.Model.ModelChoices
{
    internal static class ModelHelper
    {
        /// <summary>
        /// Returned by GetModelKind for an unmatched GUID. GetModelHelper throws for it, and
        /// GetModelFileExtension passes it through unchanged.
        /// </summary>
        public const string ModelKindUnKnown = "UNKNOWN";

        public static readonly ModelKindHelper SchModelHelper = new ModelKindHelper(
            contentTypeGuid: "CB22DA24-E317-11DF-B822-12313F0024A2",
            fileExtension: ".SchLib",
            kindHrid: "Symbol",
            nameTemplateForUnnamedComponent: "New symbol {0}",
            nameTemplateForNamedComponent: "{1}-Symbol-{0}", (mc, lc) => new SchModel(mc, lc),
            defaultFolderPathSettingName: "Components.Symbol.ReleaseTargetPath",
            folderTypeGuid: "CA9FB298-E317-11DF-B822-12313F0024A2"
            );

        public static readonly ModelKindHelper PcbModelHelper = new ModelKindHelper(
            contentTypeGuid: "CB09A478-E317-11DF-B822-12313F0024A2", 
            fileExtension: ".PcbLib",
            kindHrid: "Footprint",
            nameTemplateForUnnamedComponent: "New footprint {0}",
            nameTemplateForNamedComponent: "{1}-Footprint-{0}",
            (mc, lc) => new PcbModel(mc, lc),
            defaultFolderPathSettingName: "Components.Footprint.ReleaseTargetPath", folderTypeGuid: "CA868FAC-E317-11DF-B822-12313F0024A2");

        public static readonly ModelKindHelper SimModelHelper = new ModelKindHelper(
            contentTypeGuid: "CB8A2ED6-E317-11DF-B822-12313F0024A2",
            fileExtension: ".SimModel",
            kindHrid: "Simulation",
            nameTemplateForUnnamedComponent: "New simulation {0}",
            nameTemplateForNamedComponent: "{1}-Simulation-{0}",
            (mc, lc) => new SimModel(mc, lc),
            defaultFolderPathSettingName: "Components.Simulation.ReleaseTargetPath", folderTypeGuid: "6F88FE8D-EA44-4A12-AA14-209931C6EBA9");

        /// <summary>
        /// Datasheet has empty extension, templates, setting name and folder type, and a null
        /// factory. Create therefore throws, Refresh starts no task, and TryGetDefaultFolderPath
        /// returns false.
        /// </summary>
        public static readonly ModelKindHelper DshModelHelper = new ModelKindHelper(
            contentTypeGuid: "E7A7EE4E-DBDC-4997-A540-238752C22516", 
            fileExtension: "",
            kindHrid: "Datasheet",
            nameTemplateForUnnamedComponent: "",
            nameTemplateForNamedComponent: "", null,
            defaultFolderPathSettingName: "",
            folderTypeGuid: "");
        
        public static readonly ModelKindHelper HarConnectivityModelHelper = new ModelKindHelper(
            contentTypeGuid: "152706E5-21EA-42FD-A924-BE2BA9348771",
            fileExtension: ".HarnessLib",
            kindHrid: "Harness wiring",
            nameTemplateForUnnamedComponent: "New harness wiring {0}",
            nameTemplateForNamedComponent: "{1}-HarnessWiring-{0}",
            (mc, lc) => new HarnessConnectivityModel(mc, lc),
            defaultFolderPathSettingName: "Components.Harness.ReleaseTargetPath", 
            folderTypeGuid: "28E8A24F-56A4-4384-93B1-BEC0FB2687AD"
            );

        /// <summary>
        /// Shares the ".PcbLib" extension with footprints and the setting name and folder type with
        /// harness wiring, so only its content type GUID tells it apart.
        /// </summary>
        public static readonly ModelKindHelper HarLayoutModelHelper = new ModelKindHelper(
            contentTypeGuid: "CC812175-A0A1-11ED-9735-02434D045006",
            fileExtension: ".PcbLib",
            kindHrid: "Harness layout",
            nameTemplateForUnnamedComponent: "New harness layout {0}",
            nameTemplateForNamedComponent: "{1}-HarnessLayout-{0}",
            (mc, lc) => new HarnessLayoutModel(mc, lc),
            defaultFolderPathSettingName: "Components.Harness.ReleaseTargetPath", 
            folderTypeGuid: "28E8A24F-56A4-4384-93B1-BEC0FB2687AD"
            );

        /// <summary>
        /// Static initializers run in textual order, so this list must stay below the descriptors
        /// it references or it would hold nulls. Datasheet is left out of it.
        /// </summary>
        public static readonly List<ModelKindHelper> SupportedModels = new List<ModelKindHelper>()
            { SchModelHelper, PcbModelHelper, SimModelHelper, HarConnectivityModelHelper, HarLayoutModelHelper }; //dsh is not supported yet

        /// <summary>
        /// Built from SupportedModels with case-insensitive matching, so Datasheet's content type
        /// is not included.
        /// </summary>
        public static readonly HashSet<string> SupportedContentTypes = new HashSet<string>(
            SupportedModels.Select(sm => sm.ContentTypeGuid), StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Refreshes all six descriptors, including Datasheet, whose refresh only clears its cached
        /// path.
        /// </summary>
        public static void Initialize(Dispatcher dispatcher)
        {
            SchModelHelper.Refresh(dispatcher);
            PcbModelHelper.Refresh(dispatcher);
            SimModelHelper.Refresh(dispatcher);
            DshModelHelper.Refresh(dispatcher);
            HarConnectivityModelHelper.Refresh(dispatcher);
            HarLayoutModelHelper.Refresh(dispatcher);
        }

        /// <summary>
        /// GUIDs are matched case-insensitively in a fixed order, so a lowercase footprint GUID
        /// still gives "PCBLIB". Null or unknown input gives ModelKindUnKnown.
        /// </summary>
        public static string GetModelKind(string contentTypeGuid)
        {
            if (string.Equals(SchModelHelper.ContentTypeGuid, contentTypeGuid, StringComparison.OrdinalIgnoreCase))
                return "SCHLIB";

            if (string.Equals(PcbModelHelper.ContentTypeGuid, contentTypeGuid, StringComparison.OrdinalIgnoreCase))
                return "PCBLIB";

            if (string.Equals(SimModelHelper.ContentTypeGuid, contentTypeGuid, StringComparison.OrdinalIgnoreCase))
                return "SIM";

            if (string.Equals(DshModelHelper.ContentTypeGuid, contentTypeGuid, StringComparison.OrdinalIgnoreCase))
                return "Datasheet";

            if (string.Equals(HarConnectivityModelHelper.ContentTypeGuid, contentTypeGuid, StringComparison.OrdinalIgnoreCase))
                return "HarnessWiring";

            if (string.Equals(HarLayoutModelHelper.ContentTypeGuid, contentTypeGuid, StringComparison.OrdinalIgnoreCase))
                return "HarnessLayout";

            return ModelKindUnKnown;
        }

        /// <summary>
        /// Kind strings are matched case-insensitively, for example "pcblib" returns
        /// PcbModelHelper. Any other value, including ModelKindUnKnown, throws
        /// NoModelHelperException.
        /// </summary>
        public static ModelKindHelper GetModelHelper(string modelKind)
        {
            if (string.Equals(modelKind, "SCHLIB", StringComparison.OrdinalIgnoreCase))
                return SchModelHelper;

            if (string.Equals(modelKind, "PCBLIB", StringComparison.OrdinalIgnoreCase))
                return PcbModelHelper;

            if (string.Equals(modelKind, "SIM", StringComparison.OrdinalIgnoreCase))
                return SimModelHelper;

            if (string.Equals(modelKind, "Datasheet", StringComparison.OrdinalIgnoreCase))
                return DshModelHelper;

            if (string.Equals(modelKind, "HarnessWiring", StringComparison.OrdinalIgnoreCase))
                return HarConnectivityModelHelper;

            if (string.Equals(modelKind, "HarnessLayout", StringComparison.OrdinalIgnoreCase))
                return HarLayoutModelHelper;

            throw new NoModelHelperException(modelKind);
        }

        /// <summary>
        /// An unknown GUID returns "UNKNOWN" rather than an extension. Datasheet returns an empty
        /// string.
        /// </summary>
        public static string GetModelFileExtension(string contentTypeGuid)
        {
            var modelKind = GetModelKind(contentTypeGuid);
            try
            {
                var helper = GetModelHelper(modelKind);
                return helper.FileExtension;
            }
            catch (NoModelHelperException)
            {
                return modelKind;
            }
        }
    }

    internal class NoModelHelperException : Exception
    {
        public NoModelHelperException(string modelKind) : base($"No model helper for {modelKind}.")
        {
        }
    }

    internal class ModelKindHelper
    {
        /// <summary>
        /// May be null, as for Datasheet, in which case Create throws.
        /// </summary>
        private Func<ComponentLib.IModelChoice, Infrastructure.LibraryComponent, ModelChoiceModel> createFunc;
        /// <summary>
        /// Filled by the background task started in Refresh. Null or empty means no path is known
        /// yet.
        /// </summary>
        private string defaultFolderPath;
        /// <summary>
        /// The task started by Refresh; null when none was started or it has already been waited
        /// on.
        /// </summary>
        private Task defaultFolderPathTask;

        public ModelKindHelper(string contentTypeGuid, string fileExtension, string kindHrid, 
            string nameTemplateForUnnamedComponent, string nameTemplateForNamedComponent,
            Func<ComponentLib.IModelChoice, Infrastructure.LibraryComponent, ModelChoiceModel> createFunc, string defaultFolderPathSettingName, string folderTypeGuid)
        {
            this.ContentTypeGuid = contentTypeGuid;
            this.FileExtension = fileExtension;
            this.KindHrid = kindHrid;
            this.NameTemplateForUnnamedComponent = nameTemplateForUnnamedComponent;
            this.NameTemplateForNamedComponent = nameTemplateForNamedComponent;
            this.createFunc = createFunc;
            this.DefaultFolderPathSettingName = defaultFolderPathSettingName;
            this.FolderTypeGuid = folderTypeGuid;
        }

        public string ContentTypeGuid { get; }

        public string FileExtension { get; }

        public string KindHrid { get; }

        public string NameTemplateForUnnamedComponent { get; }

        public string NameTemplateForNamedComponent { get; }

        public ModelChoiceModel Create(ComponentLib.IModelChoice modelChoice, Infrastructure.LibraryComponent libraryComponent)
        {
            if (this.createFunc == null)
                throw new Exception($"Cannot create modelchoice model.");

            return this.createFunc(modelChoice, libraryComponent);
        }

        public string DefaultFolderPathSettingName { get; }

        public string FolderTypeGuid { get; }

        /// <summary>
        /// Blocks until any pending refresh finishes and then drops the task. A cached non-empty
        /// path is returned directly. Otherwise the setting is read synchronously, and that result
        /// is not stored in the cache.
        /// </summary>
        public bool TryGetDefaultFolderPath(out string path)
        {
            if (this.defaultFolderPathTask != null)
            {
                this.defaultFolderPathTask.Wait();
                this.defaultFolderPathTask = null;
            }

            if (!string.IsNullOrEmpty(this.defaultFolderPath))
            {
                path = this.defaultFolderPath;
                return true;
            }

            path = this.GetDefaultFolderPath();
            return !string.IsNullOrEmpty(path);
        }

        public void Refresh(Dispatcher dispatcher)
        {
            // The cache is cleared first, so an empty setting name leaves no path behind from an
            // earlier refresh.
            defaultFolderPath = null;

            if (string.IsNullOrEmpty(this.DefaultFolderPathSettingName))
                return;

            // The task writes the field on a pool thread. TryGetDefaultFolderPath waits on the
            // task before reading it, so the caller sees the written value.
            this.defaultFolderPathTask = Task.Factory.StartNew(() => this.defaultFolderPath = GetDefaultFolderPath());
        }

        /// <summary>
        /// Returns null when there is no setting name, no server manager, no settings service, or
        /// the setting is not found.
        /// </summary>
        private string GetDefaultFolderPath()
        {
            if (string.IsNullOrEmpty(this.DefaultFolderPathSettingName))
                return null;

            var serverManager = Utils.GetDXPServerManager();
            var settingsService = serverManager == null ? null : IEDMS_DXPServerManagerHelper.GetSettingsService(serverManager);
            if (settingsService != null && settingsService.GetSetting(this.DefaultFolderPathSettingName, out var value, out _))
                return value;

            return null;
        }
    }
}
