/*
 * Holds the editing state of one library component on top of a LibraryComponent and changes it in
 * place. The state covers the ID, vault folder, template, component type, parameters, model
 * choices, datasheets and part choices. The collections are built on first access from the
 * component or its component set and cached in fields, and RefreshTemplate rebuilds only the
 * parameter and model-choice caches. Data can come from a vault revision, a part-search provider
 * or a PartImportData import. Models, datasheets and part choices pass through shared helpers that
 * reuse or create required models, model links and required part choices before adding the new
 * entry. Most changes end with libraryComponent.SetModified, model-list changes raise
 * ModelsListUpdated, and Release runs ComponentReleaser and then closes the documents and posts
 * notifications through the dispatcher.
 */
using ComponentLib;
using DevExpress.Xpf.Core;
using EDP;
using Microsoft.Practices.ObjectBuilder2;
using Newtonsoft.Json;
using SCH;
using SCH.Interop;
using SCR.Utils.Telemetry;
using SCR.Views.WPF.MessageBox;
using SingleComponentEditor.Infrastructure;
using SingleComponentEditor.Infrastructure.BCL;
using SingleComponentEditor.Infrastructure.Helpers;
using SingleComponentEditor.Infrastructure.Interfaces;
using SingleComponentEditor.Infrastructure.Managers;
using SingleComponentEditor.Infrastructure.PartsProvider;
using SingleComponentEditor.Infrastructure.Services;
using SingleComponentEditor.Infrastructure.Wrappers;
using SingleComponentEditor.Model.ModelChoices;
using SingleComponentEditor.Model.ModelChoices.Collections;
using SingleComponentEditor.Model.Parameters;
using SingleComponentEditor.Model.PartChoices;
using SingleComponentEditor.Model.PartSearch;
using SingleComponentEditor.Model.Releaser;
using SingleComponentEditor.ViewModel;
using SingleComponentEditor.ViewModel.PartSearch.ImportFromPartDialog;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Altium.Edp.PartSearch.Cloud.Model.Dto;
using Altium.Edp.SupplyChain.Contracts.Dto;
using DXP;
using SCR.Views.WPF;
using GlobalVars = DXP.GlobalVars;
using Utils = DXP.Utils;
using ModelInfo = SingleComponentEditor.ViewModel.PartSearch.ImportFromPartDialog.ModelInfo;

namespace SingleComponentEditor.Model
{
    /// <summary>
    /// AutoDispatch exposes the class to COM through a late-bound IDispatch interface only, with no
    /// early-bound interface generated.
    /// </summary>
    [ClassInterface(ClassInterfaceType.AutoDispatch)]
    internal class ComponentModel : SupportService, IReleasableComponent
    {
        /// <summary>
        /// Used to get back onto the dispatcher thread after background work: GenerateIdAsync
        /// applies the reserved ID through it, and Release posts the vault notifications through
        /// it.
        /// </summary>
        private readonly System.Windows.Threading.Dispatcher dispatcher;
        /// <summary>
        /// Holds every piece of persisted state. This class keeps no copy of the component itself,
        /// only wrapper collections built over it, so each getter below reads live values.
        /// </summary>
        private readonly LibraryComponent libraryComponent;
        private readonly IDialogsService dialogsService;
        /// <summary>
        /// Set once in the static constructor and shared by all instances.
        /// </summary>
        private static readonly ILogger log;
        /// <summary>
        /// Names that GetPinCount treats as a pin-count parameter. The comparer ignores case, and
        /// GetPinCount trims the name first, so a parameter named " pin count " matches "Pin
        /// Count".
        /// </summary>
        private static readonly HashSet<string> pinCountParameterNames = new HashSet<string>(new[]
        {
            "Pins",
            "Pin Count",
            "PinCount",
            "Number of Pins",
            "NumberOfPins"
        }, StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Lazy caches behind the properties below. Null means the wrapper has not been built yet;
        /// once built it is reused until RefreshTemplate replaces parameterList and
        /// modelChoiceList.
        /// </summary>
        private RequiredModelList requiredModelList;
        private ModelLinkList modelLinkList;
        private ModelChoiceCollection modelChoiceList;
        private DatasheetCollection datasheetList;
        private ParameterCollection parameterList;
        private PartChoiceDataList partChoices;
        private RequiredPartChoiceList requiredPartChoices;

        /// <summary>
        /// Pass-through views of the wrapped LibraryComponent. They read its current values on each
        /// access, so a template or folder change made through libraryComponent shows up here at
        /// once.
        /// </summary>
        internal IEDMS_Vault Vault => libraryComponent.Vault;
        internal IComponentLibraryDocument CmpLibDoc => libraryComponent.CmpLibDoc;
        internal string ComponenetDir => libraryComponent.ComponentDir;
        internal IComponentDefinition Component => libraryComponent.Component;
        internal IDictionary<string, IComponentTemplateParameter> TemplateParametersDictionary => libraryComponent.TemplatedParametersByName;
        internal IComponentSet ComponentSet => libraryComponent.CmpSet;
        /// <summary>
        /// Built through CreateModelChoiceList so that the collection's delete event is forwarded
        /// before anyone can use the list.
        /// </summary>
        public ModelChoiceCollection ModelChoices => modelChoiceList ?? (modelChoiceList = CreateModelChoiceList());
        public event EventHandler ModelsListUpdated;

        /// <summary>
        /// Built over the component's model choices on first use. RefreshTemplate does not rebuild
        /// it, so datasheets keep their wrappers across a template change.
        /// </summary>
        public DatasheetCollection Datasheets => datasheetList
            ?? (datasheetList = new DatasheetCollection(libraryComponent.Component.ModelChoices(), libraryComponent));

        /// <summary>
        /// Required models and model links come from the component set, not from the component;
        /// RemoveModelChoice and RemoveDatasheet remove entries from these lists directly.
        /// </summary>
        private RequiredModelList RequiredModels => requiredModelList
            ?? (requiredModelList = new RequiredModelList(libraryComponent.CmpSet.RequiredModels()));

        private ModelLinkList ModelLinks => modelLinkList
            ?? (modelLinkList = new ModelLinkList(libraryComponent.CmpSet.ModelLinks()));

        public ParameterCollection Parameters => parameterList
            ?? (parameterList = new ParameterCollection(libraryComponent.Component.Parameters(), libraryComponent));

        /// <summary>
        /// Part choice data of the component. Each entry points to a required part choice held in
        /// RequiredPartChoices, which AddPartChoiceData reuses or extends.
        /// </summary>
        private PartChoiceDataList PartChoices => partChoices
            ?? (partChoices = new PartChoiceDataList(libraryComponent.Component.GetPartChoiceDatas()));

        /// <summary>
        /// One provider per ComponentModel. PopulateFromPartSearch uses it for part details and for
        /// the fixed provider name and GUID it passes to the part-choice lookup.
        /// </summary>
        public SupplyChainProvider SupplyChainProvider { get; } = new SupplyChainProvider();

        private RequiredPartChoiceList RequiredPartChoices => requiredPartChoices
            ?? (requiredPartChoices = new RequiredPartChoiceList(libraryComponent.CmpSet.RequiredPartChoices()));

        /// <summary>
        /// ModelHelper is a shared helper, and it is re-initialised with this dispatcher each time
        /// a ComponentModel is constructed.
        /// </summary>
        public ComponentModel(LibraryComponent libraryComponent, System.Windows.Threading.Dispatcher dispatcher, IDialogsService dialogsService)
        {
            this.libraryComponent = libraryComponent;
            this.dispatcher = dispatcher;
            this.dialogsService = dialogsService;
            ModelHelper.Initialize(dispatcher);
        }

        static ComponentModel()
        {
            // Runs once per process before first use of the type, so all instances log through the
            // same logger.
            log = GlobalVars.Client.GetClientAPI().GetLogManager().CreateLogger(nameof(SingleComponentEditor));
        }

        /// <summary>
        /// The component's human-readable ID. Setting it writes the HRID, marks the component
        /// modified and raises IdUpdated; GenerateIdAsync relies on this setter to apply a reserved
        /// ID.
        /// </summary>
        public string Id
        {
            get => libraryComponent.Component.GetItemHRID();
            set
            {
                libraryComponent.Component.SetItemHRID(value);
                libraryComponent.SetModified();
                IdUpdated?.Invoke(this, EventArgs.Empty);
            }
        }

        public event EventHandler IdUpdated;

        /// <summary>
        /// Loads part details by manufacturer component ID, then optionally loads its models and
        /// adds matching part choices. The two optional steps run one after the other, and models
        /// come first.
        /// </summary>
        internal async Task PopulateFromPartSearch(long manufacturerComponentId, bool loadModelsFromProvider, bool addPartChoice)
        {
            AltiumManufacturerPart details;
            try
            {
                details = SupplyChainProvider.GetDetails(manufacturerComponentId);
            }
            catch (Exception e)
            {
                // Wraps any lookup failure with the requested ID in the message and keeps the
                // original exception as InnerException, so callers get a single error type for
                // this step.
                throw new Exception($"Cannot get component {manufacturerComponentId} details: {e.Message}.", e);
            }

            if (loadModelsFromProvider)
            {
                // Uses the overload that takes part details. It loads models only when the details
                // carry a content-vault item GUID and a content vault is connected.
                await LoadModelsFromProvider(details);
            }

            if (addPartChoice)
            {
                // The source name and GUID come from the provider's fixed part-provider info
                // rather than from the details, whereas LoadFromProviderAsync uses
                // details.ProviderInfo.
                await AddPartChoicesByMpnAndManufacturer(SupplyChainProvider.AltiumPartProviderInfo.Name,
                    SupplyChainProvider.AltiumPartProviderInfo.Guid, details.PartNumber, details.Manufacturer,
                    details.Id);
            }
        }

        /// <summary>
        /// Empty string instead of null when the component has no vault folder, so bindings never
        /// see null.
        /// </summary>
        public string FolderPath => libraryComponent.VaultFolderPath ?? string.Empty;

        /// <summary>
        /// Setting a template revision replaces the template on the component, then rebuilds the
        /// parameter and model-choice wrappers, because both depend on the template. Only after
        /// that is the component marked modified.
        /// </summary>
        public string TemplateRevisionGuid
        {
            get => libraryComponent.TemplateRevisionGuid ?? string.Empty;
            set
            {
                libraryComponent.SetTemplate(value);
                RefreshTemplate();
                libraryComponent.SetModified();
            }
        }

        public event ModelChoiceCollectionEventHandler BeforeModelChoiceDeleteEvent;

        /// <summary>
        /// Each call builds a new collection and re-wires its delete event to this class's event.
        /// Subscribers of BeforeModelChoiceDeleteEvent on ComponentModel therefore keep receiving
        /// it after RefreshTemplate swaps the list.
        /// </summary>
        private ModelChoiceCollection CreateModelChoiceList()
        {
            var modelChoiceList = new ModelChoiceCollection(libraryComponent);
            modelChoiceList.BeforeModelChoiceDeleteEvent += (sender, item) => BeforeModelChoiceDeleteEvent?.Invoke(sender, item);
            return modelChoiceList;
        }

        /// <summary>
        /// Drops the cached parameter and model-choice wrappers and rebuilds them from the
        /// component, then raises ModelsListUpdated so views re-read ModelChoices. Any wrapper
        /// references held elsewhere become stale.
        /// </summary>
        public void RefreshTemplate()
        {
            parameterList = new ParameterCollection(libraryComponent.Component.Parameters(), libraryComponent);
            modelChoiceList = CreateModelChoiceList();
            ModelsListUpdated?.Invoke(this, EventArgs.Empty);
        }

        public IComponentTemplate Template => libraryComponent.Template;

        /// <summary>
        /// True only when a template object is loaded and a template revision GUID is set; either
        /// one alone is not enough.
        /// </summary>
        public bool HasTemplate => Template is not null && !string.IsNullOrEmpty(TemplateRevisionGuid);
        
        /// <summary>
        /// Changing the type does not change the template. SetTemplateFromComponentType must be
        /// called separately to pick the template paired with the new type.
        /// </summary>
        public string ComponentTypeGuid
        {
            get => libraryComponent.ComponentTypeGuid;
            set
            {
                libraryComponent.ComponentTypeGuid = value;
                libraryComponent.SetModified();
            }
        }

        /// <summary>
        /// Further read-throughs. IsComponentReleased is true once the component has a revision,
        /// and IsSupportedPartCatalog asks VaultHelper about the component's vault on every read.
        /// </summary>
        public bool IsComponentTypeReadOnly => libraryComponent.IsComponentTypeReadOnly;
        public bool IsComponentReleased => libraryComponent.HasRevision;
        public string FilePath => libraryComponent.FilePath;
        public string VaultGuid => libraryComponent.VaultGuid;
        public bool IsContentVaultPresent => VaultManager.ContentVault is not null;
        public bool IsSupportedPartCatalog => VaultHelper.IsSupportedPartCatalog(Vault);

        /// <summary>
        /// Reserves the next HRID for the component's vault folder on a background continuation
        /// (ConfigureAwait(false)), then queues the assignment on the dispatcher. Cancellation is
        /// checked again inside the queued action, so a cancel that arrives after the reservation
        /// but before the action runs leaves Id untouched.
        /// </summary>
        internal async Task GenerateIdAsync(System.Threading.CancellationToken token)
        {
            var hridGenerator = new ItemHridGenerator(Vault, "CB3C11C4-E317-11DF-B822-12313F0024A2", libraryComponent.VaultFolder);
            var generatedHrid = await hridGenerator.GetNextReservedHridAsync(token).ConfigureAwait(false);
            dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
            {
                if (token.IsCancellationRequested)
                {
                    return;
                }

                // The Id setter marks the component modified and raises IdUpdated. The reservation
                // status is recorded only after the new ID is in place.
                Id = generatedHrid;
                libraryComponent.Component.SetReservationResult(TReservationStatus.eReserved);
            }));
        }

        /// <summary>
        /// Stores both the folder object and its path on the component and marks it modified. It
        /// does not apply the folder's template; ApplyTemplateFromFolder does that.
        /// </summary>
        internal void SetFolder(VaultFolder vaultFolder)
        {
            libraryComponent.SetVaultFolder(vaultFolder.UlbFolder, vaultFolder.Path);
            libraryComponent.SetModified();
        }

        /// <summary>
        /// Switches to the latest revision of the template configured on the folder and returns
        /// true only when the template actually changed. It returns false when the folder has no
        /// template, when that template belongs to another vault, when no latest revision is found,
        /// or when the component already uses it. Example: folder template revision R1, latest R3,
        /// current R1 gives R3 and true; current R3 gives false.
        /// </summary>
        internal bool ApplyTemplateFromFolder(VaultFolder vaultFolder)
        {
            if (!VaultHelper.TryGetTemplateRevisionForFolder(Vault, vaultFolder.UlbFolder, out string ulbGuid, out string revisionGuid))
            {
                return false;
            }

            // The template must live in the component's own vault; the GUIDs are compared without
            // regard to case.
            if (!string.Equals(ulbGuid, Vault.GetVaultGUID(), StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }

            string latestRevisionGuid = VaultHelper.GetLatestRevisionGuid(Vault, revisionGuid);
            if (string.IsNullOrEmpty(latestRevisionGuid) || string.Equals(TemplateRevisionGuid, latestRevisionGuid, StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }

            // Goes through the property setter, so the parameters and model choices are rebuilt
            // and the component is marked modified.
            TemplateRevisionGuid = latestRevisionGuid;
            return true;
        }

        /// <summary>
        /// For each supported model kind, files of that extension left in the component directory
        /// without a model choice are deleted before the component is saved.
        /// </summary>
        internal void Save()
        {
            foreach (ModelKindHelper modelHelper in ModelHelper.SupportedModels)
            {
                DeleteUnusedModelFiles(modelHelper.FileExtension);
            }

            libraryComponent.Save();
        }

        /// <summary>
        /// Looks up the template paired with the current component type in the global type/template
        /// pair list. The GUID comparison is case-sensitive. Every match assigns
        /// TemplateRevisionGuid, and so refreshes the template, which means the last matching pair
        /// wins. With no match the template is set to an empty string.
        /// </summary>
        internal void SetTemplateFromComponentType()
        {
            var pairList = GlobalVars.CmplibManager.GetComponentTypeComponentTemplatePairList();
            bool found = false;
            for (int i = 0; i < pairList.GetCount(); i++)
            {
                var typeTemplatePair = (IComponentTypeComponentTemplatePair)pairList.Get(i);
                if (typeTemplatePair.GetComponentTypeGUID() == ComponentTypeGuid)
                {
                    TemplateRevisionGuid = typeTemplatePair.GetComponentTemplateRevisionGUID();
                    found = true;
                }
            }
            if (!found)
            {
                TemplateRevisionGuid = string.Empty;
            }
        }

        /// <summary>
        /// Runs the release under a performance timer that is disposed on return. On failure the
        /// timed action is cancelled, and on success the model documents are closed, notifications
        /// are queued and fileless editing of the component document ends. callDuration is read
        /// from the timer on both paths before disposal.
        /// </summary>
        internal bool Release(bool silentMode, bool updatePartChoices, out int callDuration)
        {
            using Benchmark timer = MonitorHelper.TrackPerformance("SCE.Release");

            var componentReleaser = new ComponentReleaser(
                libraryComponent,
                this,
                new ReleaseInteractionService(),
                dispatcher,
                dialogsService,
                silentMode);

            // The releaser gets this instance as IReleasableComponent, so it works on the same
            // ModelChoices and Datasheets collections shown in the editor.
            if (!componentReleaser.Run(timer, updatePartChoices))
            {
                timer.CancelAction();
                callDuration = timer.Elapsed;
                return false;
            }

            // Model documents are closed before the component document. The notifications are only
            // queued at this point, so they run after CloseComponentDocument returns.
            CloseModelDocuments();
            SendPostReleaseNotifications();
            CloseComponentDocument();
            callDuration = timer.Elapsed;
            return true;
        }

        private void CloseModelDocuments()
        {
            using (MonitorHelper.TrackPerformance("SCE.CloseModelDocuments"))
            {
                // Enumerates the cached model-choice list, building it first if nothing has
                // touched ModelChoices yet.
                foreach (var modelChoice in ModelChoices)
                {
                    modelChoice.CloseDocument();
                }
            }
        }

        private void CloseComponentDocument()
        {
            using (MonitorHelper.TrackPerformance("SCE.CloseComponentDocument"))
            {
                libraryComponent.CancelFilelessEditing();
            }
        }

        private void SendPostReleaseNotifications()
        {
            using (MonitorHelper.TrackPerformance("SCE.SendPostReleaseNotifications"))
            {
                // SystemIdle is among the lowest dispatcher priorities, so the broadcast waits
                // until the dispatcher has handled the pending work queued at higher priorities.
                dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.SystemIdle, new Action(BroadcastPostReleaseNotifications));
            }
        }

        private void BroadcastPostReleaseNotifications()
        {
            // Announces the new revision of this item and then asks the vault explorer to refresh.
            EdmNotificationHelper.BroadcastReleaseCommited(libraryComponent.ItemGuid, libraryComponent.RevisionGuid);
            EdmNotificationHelper.BroadcastRefreshVaultExplorer();
        }

        /// <summary>
        /// Applies vault, folder, item and revision GUIDs from a parameter string, but only when
        /// RunSilent is present and true. If any of the four GUIDs is missing, the method returns
        /// before writing anything, so the component is never partly linked.
        /// </summary>
        internal void LinkToVault(string parameters)
        {
            string runSilent = string.Empty;
            if (!Utils.GetParamterValue(parameters, "RunSilent", ref runSilent))
            {
                return;
            }

            // Convert.ToBoolean accepts only "True" or "False" in any case and throws
            // FormatException on other text.
            if (Convert.ToBoolean(runSilent))
            {
                string vaultGuid = string.Empty;
                string folderGuid = string.Empty;
                string itemGuid = string.Empty;
                string revisionGuid = string.Empty;
                if (!Utils.GetParamterValue(parameters, "VaultGUID", ref vaultGuid))
                {
                    return;
                }
                if (!Utils.GetParamterValue(parameters, "FolderGUID", ref folderGuid))
                {
                    return;
                }
                if (!Utils.GetParamterValue(parameters, "ItemGUID", ref itemGuid))
                {
                    return;
                }
                if (!Utils.GetParamterValue(parameters, "RevisionGUID", ref revisionGuid))
                {
                    return;
                }

                libraryComponent.CmpSet.SetVaultGUID(vaultGuid);
                libraryComponent.CmpSet.SetFolderGUID(folderGuid);
                libraryComponent.Component.SetGUID(itemGuid);
                libraryComponent.Component.SetRevisionGUID(revisionGuid);
                libraryComponent.SetModified();
            }
        }

        /// <summary>
        /// A blank or whitespace-only name shows as "New component" on the document tab.
        /// </summary>
        internal void UpdateTabText(string componentName)
        {
            string tabTitle = string.IsNullOrWhiteSpace(componentName) ? "New component" : componentName;
            libraryComponent.ServerDoc.SetDisplayName(tabTitle);
        }

        /// <summary>
        /// Imports a part chosen in the import dialog. Source info, parameters and models are
        /// applied synchronously in that order. After that the datasheet download and, when
        /// allowed, the part-choice lookup run concurrently. Any exception is logged and rethrown
        /// unchanged.
        /// </summary>
        internal async Task LoadFromProviderAsync(PartImportData importInfo)
        {
            AltiumManufacturerPart details = importInfo.PartDetails;
            try
            {
                LoadSourceInfo(importInfo);
                // false means provider values overwrite existing parameters and missing ones are
                // created.
                LoadParametersFromProvider(importInfo, false);
                LoadModelsFromProvider(importInfo);

                var taskList = new List<Task>
                {
                    LoadDatasheetFromProviderAsync(importInfo)
                };

                // Part choices are added only when the component allows its part-choice list to
                // change.
                if (Component.GetCanChangePartChoices())
                {
                    taskList.Add(AddPartChoicesByMpnAndManufacturer(details.ProviderInfo.Name, details.ProviderInfo.Guid, details.PartNumber, details.Manufacturer, details.Id));
                }

                // Waits for both tasks; if either throws, the awaited exception is rethrown and
                // then caught below.
                await Task.WhenAll(taskList);
            }
            catch (Exception ex)
            {
                log.Error($"Unexpected error while loading component data from provider: '{ex}'");
                throw;
            }
        }

        // _____________________________
        // -----------LOADING-----------
        public async Task<IULB_ItemRevision> LoadComponentFromVaultAsync(string vaultGUID, string itemGUID, string revisionGUID)
        {
            // The revision lookup, the model load and the datasheet load start together. The model
            // and datasheet loaders each clear their list first, so by the time a null revision is
            // detected below, both lists have already been replaced or cleared.
            IEDMS_Vault vault = VaultManager.GetVault(vaultGUID);
            IULB_ItemRevision componentRevision = null;
            await Task.WhenAll(new List<Task>()
            {
                Task.Run(()=> componentRevision = vault.ItemRevisionByGUID(revisionGUID)),
                AddModelsFromVaultAsync(vault, revisionGUID),
                AddDatasheetsFromVaultAsync(vault, itemGUID)
            });

            if (componentRevision is null)
            {
                return null;
            }

            // A revision that is not a component is only logged; loading continues.
            if (!VaultHelper.IsComponent(componentRevision))
            {
                log.Warn(componentRevision.GetHRID() + " is not a component");
            }

            // Parameters and part choices are loaded only after all three tasks have finished and
            // the revision was found.
            LoadParametersFromItemRevision(componentRevision);
            AddPartChoicesByItem(vault, itemGUID, revisionGUID);
            return componentRevision;
        }

        /// <summary>
        /// Copies every parameter of the vault revision into the component. A name is matched
        /// against existing parameters without regard to case, and a new parameter is created when
        /// there is no match. The value is always overwritten.
        /// </summary>
        private void LoadParametersFromItemRevision(IULB_ItemRevision itemRevision)
        {
            int varsCount = itemRevision.GetParameterCount();
            for (int i = 0; i < varsCount; i++)
            {
                IEDM_Parameter itemParam = itemRevision.GetParameter(i);
                string name = itemParam.GetParameterName();

                var parameter = Parameters.FirstOrDefault(parameter => string.Equals(parameter.Name, name, StringComparison.OrdinalIgnoreCase))
                                ?? NewParameter(name);
                
                parameter.Value = itemParam.GetParameterValue();
            }
        }

        /// <summary>
        /// Records where the part came from, but only when import data supplies a source and the
        /// component has no source revision yet, so the first import's source is kept.
        /// </summary>
        private void LoadSourceInfo(PartImportData importInfo)
        {
            if (importInfo.SourceInfo is not null && string.IsNullOrEmpty(Component.GetSourceRevisionGUID()))
            {
                Component.SetSourceVaultGUID(importInfo.SourceInfo.VaultGuid);
                Component.SetSourceItemGUID(importInfo.SourceInfo.ItemGuid);
                Component.SetSourceRevisionGUID(importInfo.SourceInfo.RevisionGuid);
            }
        }

        /// <summary>
        /// Maps provider parameters onto component parameters, applying supplier import
        /// preferences. With isFillOnlyExistingBlankParameters true, only existing parameters with
        /// an empty value are filled and nothing new is created. With false, values overwrite and
        /// missing parameters are added.
        /// </summary>
        private void LoadParametersFromProvider(PartImportData importInfo, bool isFillOnlyExistingBlankParameters)
        {
            // Example: with the flag set, an existing "Value" of "10k" stays "10k" and an empty
            // one takes the provider's value; without the flag both become the provider's value.
            void UpdateExistingParameter(ParameterModel parameter, string value)
            {
                if (isFillOnlyExistingBlankParameters)
                {
                    if (string.IsNullOrEmpty(parameter.Value))
                    {
                        parameter.Value = value;
                    }
                    else
                    {
                        return;
                    }
                }
                else
                {
                    parameter.Value = value;
                }
            }

            if (importInfo.Parameters is null)
            {
                return;
            }

            // For each provider parameter: skip it if the preferences exclude it, rename it if the
            // preferences give an import name, then update the existing parameter or add a new
            // one.
            foreach (Parameter parameter in importInfo.Parameters)
            {
                string name = PartParameterHelper.GetName(parameter);
                string value = PartParameterHelper.GetValue(parameter);

                var importParameterPreferences = SupplierHelper.SupplierManager.FindImportParameterPreferences(name);
                if (importParameterPreferences is not null)
                {
                    if (importParameterPreferences.Get_Exclude())
                    {
                        continue;
                    }

                    string importName = importParameterPreferences.Get_ImportName();
                    if (!string.IsNullOrEmpty(importName))
                    {
                        name = importName;
                    }
                }

                // Unlike the vault load, this match is exact and case-sensitive, so "Tolerance"
                // and "tolerance" count as different parameters.
                var existingParameter = Parameters.FirstOrDefault(p => p.Name == name);
                if (existingParameter is not null)
                {
                    UpdateExistingParameter(existingParameter, value);

                    continue;
                }

                AddNewParameter(name, value, importParameterPreferences);

                // Declared inside the loop so that it sees the flag. When preferences exist, a
                // newly created parameter's visibility follows the preference.
                void AddNewParameter(string name, string value, ISupplierImportParameterPref importParameterPreferences)
                {
                    if (isFillOnlyExistingBlankParameters)
                    {
                        return;
                    }

                    var newParameter = NewParameter(name);
                    newParameter.Value = value;
                    if (importParameterPreferences is not null)
                    {
                        newParameter.RequiredParameter.SetVisible(importParameterPreferences.Get_Visible());
                    }
                }
            }
        }

        /// <summary>
        /// Loads models for provider details only when they carry a content-vault item GUID and a
        /// content vault is connected; otherwise nothing happens. The timer covers the whole load.
        /// </summary>
        private async Task LoadModelsFromProvider(AltiumManufacturerPart details)
        {
            if (string.IsNullOrEmpty(details.ContentVaultItemGuid) == false)
            {
                using var timeTracker = TimeTracker.For("Loading models from provider");

                if (IsContentVaultPresent)
                {
                    await AddModelsFromContentVault(details.ContentVaultItemGuid);
                }
            }
        }

        /// <summary>
        /// Synchronous variant for import data that already carries downloaded model files. The
        /// work runs inside the timer's using block.
        /// </summary>
        private void LoadModelsFromProvider(PartImportData importInfo)
        {
            using (TimeTracker.For("Loading models from provider"))
            {
                if (IsContentVaultPresent)
                {
                    AddModelsFromContentVault(importInfo);
                }
            }
        }

        /// <summary>
        /// Downloads every datasheet URL of the import concurrently, each on a pool thread, under
        /// one shared 60-second cancellation token. It then adds a datasheet for each task that
        /// returned a path, hashing the file with MD5. If any download is cancelled, WhenAll
        /// rethrows and no datasheet from this batch is added.
        /// </summary>
        private async Task LoadDatasheetFromProviderAsync(PartImportData importInfo)
        {
            List<string> cloudDataSheets = importInfo.DataSheets.ToList();
            
            if (cloudDataSheets.Any() == false)
            {
                return;
            }

            using (TimeTracker.For("Loading datasheets from provider"))
            {
                // Names of datasheets already on the component, ignoring case. Downloads whose
                // file name is in this set are dropped by TryDownloadDatasheetAsync.
                var existingFileNames = new HashSet<string>(Datasheets.Select(ds => ds.FileName),
                    StringComparer.OrdinalIgnoreCase);
                // The 60 seconds run from this point and cover all downloads together, not each
                // one.
                using var cts = new System.Threading.CancellationTokenSource(TimeSpan.FromSeconds(60));

                log.Info($"Datasheets count for download: {cloudDataSheets.Count}");

                Task<string>[] tasks = cloudDataSheets.Select(url =>
                        Task.Run(() => TryDownloadDatasheetAsync(url, existingFileNames, cts.Token), cts.Token))
                    .ToArray();

                await Task.WhenAll(tasks);

                // Task.Result does not block here because WhenAll has already completed every
                // task.
                log.Info($"Datasheets downloaded count: {tasks.Count(task => task.Result != null)}");

                foreach (var task in tasks)
                {
                    // A non-null result can also be an existing file in the document folder that
                    // TryDownloadDatasheetAsync found and returned without downloading.
                    if (task.Result != null)
                    {
                        var datasheetPath = task.Result;
                        var datasheetHash = Utils.GetFileMD5Hash(datasheetPath);
                        AddDatasheet(datasheetPath, datasheetHash);
                    }
                }
            }
        }

        /// <summary>
        /// Creates a new model document in the component directory and adds a model choice for it.
        /// SCHLIB and PCBLIB documents start from the workspace default template when one is set;
        /// otherwise the target path itself is passed as the template. The new choice takes the
        /// given name and the folder of a released choice of the same kind. An exception is thrown
        /// if the document cannot be opened or the choice cannot be saved.
        /// </summary>
        internal void AddNewModelChoice(string modelKind, string documentKind, string name, out ModelChoiceModel modelChoiceModel)
        {
            modelChoiceModel = null;
            string targetFilePath = FileHelper.GenerateUniqueFilePathByTemplate(ModelHelper.GetModelHelper(modelKind).FileExtension, libraryComponent.ComponentDir);

            string templatePath = string.Empty;
            if ("SCHLIB".Equals(documentKind, StringComparison.OrdinalIgnoreCase) ||
                "PCBLIB".Equals(documentKind, StringComparison.OrdinalIgnoreCase))
            {
                templatePath = (GlobalVars.Client.GetDXPWorkspace().DM_Preferences() as IWorkspacePreferences)?.GetDefaultTemplateFile(documentKind);
            }

            if (string.IsNullOrEmpty(templatePath))
            {
                templatePath = targetFilePath;
            }

            var newModelDocument = GlobalVars.Client.OpenNewDocument(documentKind, templatePath, targetFilePath, false);
            if (newModelDocument is null)
            {
                throw new Exception("Cannot create model document");
            }

            // Uses the file-path overload, so the choice gets a new model link whose alternate
            // path is the new file.
            modelChoiceModel = AddModelChoiceInternal(modelKind, targetFilePath);
            modelChoiceModel.Name = name;
            modelChoiceModel.FolderGuid = GetSameKindModelFolder(modelKind);
            if (!modelChoiceModel.Save())
            {
                throw new Exception("Cannot save model document");
            }
        }

        /// <summary>
        /// Adds a model choice for a vault revision, filling it from that revision, and records an
        /// "Acquisition" usage statistic. The model link may be an existing one for the same vault
        /// revision.
        /// </summary>
        internal ModelChoiceModel AddModelFromVault(string modelKind, string vaultGuid, string revisionGuid)
        {
            var modelChoice = AddModelChoiceInternal(modelKind, vaultGuid, revisionGuid);
            modelChoice.FillFromVaultRevisionGUID(vaultGuid, revisionGuid);
            VaultHelper.SendStatisticUseItemRevision(vaultGuid, revisionGuid, "Acquisition");
            return modelChoice;
        }

        /// <summary>
        /// Replaces all model choices with the models linked to a vault component revision. The
        /// list is cleared synchronously before the background lookup starts, so it stays empty
        /// when that lookup returns null. Remote revisions are filled from their downloaded files
        /// and local ones from the revision directly.
        /// </summary>
        private async Task AddModelsFromVaultAsync(IEDMS_Vault vault, string revisionGUID)
        {
            ClearModelsChoices();
            ModelItemRevision[] modelRevisions = await Task.Run(() => GetModelItemRevisions(vault, revisionGUID));
            if (modelRevisions is null)
            {
                return;
            }

            modelRevisions.ForEach(modelRevision =>
            {
                ModelChoiceModel modelChoice = AddModelChoiceInternal(modelRevision.ModelKind);
                if (modelRevision.IsRemote)
                {
                    modelChoice.FillFromDownloadedItemRevision(modelRevision.Revision,
                        modelRevision.SourceVaultGUID, modelRevision.DownloadedPath, true);
                }
                else
                {
                    modelChoice.FillFromLocalRevision(modelRevision.Revision);
                }

                // Local revisions are reported as "Reuse" and remote ones as "Import".
                VaultHelper.SendStatisticUseItemRevision(vault.GetVaultGUID(), modelRevision.SourceGUID,
                    modelRevision.IsRemote ? "Import" : "Reuse");
                MonitorHelper.TrackFeature("SingleComponentEditorCloudModel", ModelHelper.GetModelHelper(modelRevision.ModelKind).KindHrid ?? "");
            });
        }

        /// <summary>
        /// Replaces the model choices with the models linked to a content-vault component.
        /// Revisions and their downloaded files are fetched on a pool thread. Existing choices are
        /// cleared only when at least one revision came back. Revisions and paths are paired by
        /// index.
        /// </summary>
        internal async Task AddModelsFromContentVault(string componentGuid)
        {
            IEDMS_Vault contentVault = VaultManager.ContentVault;

            Tuple<IULB_ItemRevision[], String[]> result = await Task.Run(() =>
                LoadComponentLinkedRevisionsAndModels(contentVault, componentGuid));

            if (result is null)
            {
                return;
            }

            IULB_ItemRevision[] revisions = result.Item1;
            String[] downloadedPaths = result.Item2;

            if (revisions.Any())
            {
                ClearModelsChoices();
            }

            for (int i = 0; i < revisions.Length; i++)
            {
                IULB_ItemRevision revision = revisions[i];
                string revisionContentTypeGuid = revision.GetContentTypeGUID();
                string modelKind = ModelHelper.GetModelKind(revisionContentTypeGuid);
                // Unsupported content types raise a warning dialog for each one and are skipped,
                // while later revisions are still added.
                if (!ModelHelper.SupportedContentTypes.Contains(revisionContentTypeGuid))
                {
                    Dialogs.ShowWarning($"Model kind {modelKind} is not supported, skipped.");
                    continue;
                }

                ModelChoiceModel modelChoice = AddModelChoiceInternal(modelKind);
                string contentVaultGuid = contentVault.GetVaultGUID();
                modelChoice.FillFromDownloadedItemRevision(revision, contentVaultGuid, downloadedPaths[i]);
                VaultHelper.SendStatisticUseItemRevision(contentVaultGuid, revision.GetGUID(), "Acquisition");
                MonitorHelper.TrackFeature("SingleComponentEditorCloudModel", ModelHelper.GetModelHelper(modelKind).KindHrid ?? "");
            }
        }

        /// <summary>
        /// Adds the symbols, footprints and simulation models of an import from the content vault.
        /// A model whose file path is already the alternate path of a choice is skipped. A new
        /// symbol replaces the first existing SCHLIB choice, and any other kind replaces the choice
        /// with the same revision GUID.
        /// </summary>
        internal void AddModelsFromContentVault(PartImportData importInfo)
        {
            IEDMS_Vault contentVault = VaultManager.ContentVault;
            // Union removes entries that compare equal, so a model listed in two groups is
            // processed once.
            foreach (ModelInfo model in importInfo.Symbols.Union(importInfo.Footprints).Union(importInfo.Simulations))
            {
                IULB_ItemRevision contentRevision = model.Revision;
                string modelPath = model.Path;
                string revisionContentTypeGuid = contentRevision.GetContentTypeGUID();
                string modelKind = ModelHelper.GetModelKind(revisionContentTypeGuid);
                if (!ModelHelper.SupportedContentTypes.Contains(revisionContentTypeGuid))
                {
                    Dialogs.ShowWarning($"Model kind {modelKind} is not supported, skipped.");
                    continue;
                }

                if (ModelChoices.Any(x => x.AltPath == model.Path))
                {
                    continue;
                }

                // Only the first SCHLIB choice is replaced, so importing a symbol swaps it in
                // place instead of adding a second one.
                var currentModelChoice = modelKind == "SCHLIB"
                    ? ModelChoices.FirstOrDefault(x => x.ModelKind == "SCHLIB")
                    : ModelChoices.FirstOrDefault(x => x.Revision?.GetGUID() == model.Revision.GetGUID());

                if (currentModelChoice is not null)
                {
                    // Removed straight from the collection. Unlike RemoveModelChoice, nothing here
                    // touches model links, required models or pin mappings.
                    ModelChoices.Remove(currentModelChoice);
                }

                ModelChoiceModel modelChoice = AddModelChoiceInternal(modelKind);
                string contentVaultGuid = contentVault.GetVaultGUID();
                modelChoice.FillFromDownloadedItemRevision(contentRevision, contentVaultGuid, modelPath);
                VaultHelper.SendStatisticUseItemRevision(contentVaultGuid, contentRevision.GetGUID(), "Acquisition");
                MonitorHelper.TrackFeature("SingleComponentEditorCloudModel",
                    ModelHelper.GetModelHelper(modelKind).KindHrid ?? "");
            }
        }

        /// <summary>
        /// Resolves a content-vault item GUID to its first item and revision, then loads and
        /// downloads the models linked to that revision. A revision that is not a component is
        /// logged as an error, but processing continues.
        /// </summary>
        private Tuple<IULB_ItemRevision[], string[]> LoadComponentLinkedRevisionsAndModels(IEDMS_Vault vault, string componentGuid)
        {
            IULB_ItemsResult componentResult = VaultHelper.GetItemsByGuid(vault, componentGuid);
            IULB_Item component = componentResult.GetFirstItem();
            IULB_ItemRevision componentRevision = componentResult.GetFirstItemRevision();
            if (!VaultHelper.IsComponent(componentRevision))
            {
                log.Error(component.GetHRID() + " is not a component");
            }

            return LoadComponentLinkedRevisionsAndModelsByRevision(vault, componentRevision.GetGUID());
        }

        /// <summary>
        /// Fetches the children of the revision's links, sorts them by content type with
        /// ContentTypeOrderComparer, and downloads them into the component directory. Callers pair
        /// the returned revisions and paths by index.
        /// </summary>
        private Tuple<IULB_ItemRevision[], string[]> LoadComponentLinkedRevisionsAndModelsByRevision(IEDMS_Vault vault, string revisionGUID)
        {
            IULB_ItemRevision[] revisions = GetChildRevisions(vault, VaultHelper.GetItemRevisionLinks(vault, revisionGUID).ToArray())
                ?.OrderBy(revision => revision.GetContentTypeGUID(), new ContentTypeOrderComparer()).ToArray();
            string[] downloadedPaths = VaultHelper.DownloadItemRevisionsFromVault(vault, revisions, libraryComponent.ComponentDir);
            return new Tuple<IULB_ItemRevision[], string[]>(revisions, downloadedPaths);
        }

        /// <summary>
        /// Builds one query from the child revision GUIDs joined with "|". For example, children A
        /// and B produce "A|B".
        /// </summary>
        private IULB_ItemRevision[] GetChildRevisions(IEDMS_Vault vault, IULB_ItemRevisionLink[] revisionLinks)
        {
            string childRevisionGuids = string.Join("|", revisionLinks.Select(link => link.GetChildItemRevisionGUID()));
            return VaultHelper.GetRevisionsByGUIDs(vault, childRevisionGuids);
        }

        /// <summary>
        /// Returns null when the vault returns no children. Otherwise it returns the supported
        /// children, possibly none, and logs a warning for each skipped one.
        /// </summary>
        private IULB_ItemRevision[] GetSupportedChildRevisions(IEDMS_Vault vault, IULB_ItemRevisionLink[] revisionLinks)
        {
            IULB_ItemRevision[] childRevisions = GetChildRevisions(vault, revisionLinks);
            if (childRevisions.IsNullOrEmpty())
            {
                return null;
            }

            var supportedRevisions = new List<IULB_ItemRevision>();
            childRevisions.ForEach(revision =>
            {
                if (ModelHelper.SupportedContentTypes.Contains(revision.GetContentTypeGUID()))
                {
                    supportedRevisions.Add(revision);
                }
                else
                {
                    log.Warn(revision.GetHRID() + " is skipped because its ContentType " +
                             revision.GetContentTypeGUID() + " is not supported");
                }
            });

            return supportedRevisions.ToArray();
        }

        /// <summary>
        /// The vault may return several revisions with the same GUID. They are grouped by GUID, and
        /// in each group the one with the latest release date is kept.
        /// </summary>
        private IULB_ItemRevision[] GetRevisionsBySourceGUIDs(IEDMS_Vault vault, string sourceVaultGUID, string sourceGUIDs)
        {
            IULB_ItemRevision[] revisionsBySource = VaultHelper.GetRevisionsBySourceGUIDs(vault, sourceVaultGUID, sourceGUIDs);
            if (revisionsBySource is null)
            {
                return null;
            }

            IULB_ItemRevision[] revisions = revisionsBySource
                .GroupBy(revision => revision.GetGUID())
                .Select(group => group.OrderByDescending(revision => revision.GetReleaseDate()).FirstOrDefault()).ToArray();
            return revisions;
        }

        /// <summary>
        /// Resolves the model revisions linked to a component revision. Each supported child that
        /// already has a copy in the editing component's vault becomes a local entry with no
        /// download path; the others are downloaded into the component directory as remote entries.
        /// The result is sorted by content type, then default footprint first, then footprint
        /// index.
        /// </summary>
        private ModelItemRevision[] GetModelItemRevisions(IEDMS_Vault vault, string revisionGUID)
        {
            IULB_ItemRevisionLink[] links = VaultHelper.GetItemRevisionLinks(vault, revisionGUID).ToArray();
            if (links.IsNullOrEmpty())
            {
                return null;
            }

            IULB_ItemRevision[] revisions = GetSupportedChildRevisions(vault, links);
            if (revisions.IsNullOrEmpty())
            {
                return null;
            }

            var modelRevisionList = new List<ModelItemRevision>();

            string sourceVaultGUID = vault.GetVaultGUID();
            string childRevisionGuids = string.Join("|", revisions.Select(revision => revision.GetGUID()));
            // Looked up in the editing component's vault, with the source vault GUID of the vault
            // being read. A match means that child has already been copied into this vault.
            IULB_ItemRevision[] latestRevisions = GetRevisionsBySourceGUIDs(libraryComponent.Vault, sourceVaultGUID, childRevisionGuids);
            IULB_ItemRevision[] remoteRevisions = revisions;
            if (!latestRevisions.IsNullOrEmpty())
            {
                string[] localGUIDs = latestRevisions.Select(revision => revision.GetSourceGUID()).ToArray();
                // A child counts as local when its GUID appears among the source GUIDs of the
                // local copies, ignoring case; the rest stay remote.
                remoteRevisions = revisions.Where((revision) => !localGUIDs.Contains(revision.GetGUID(), StringComparer.OrdinalIgnoreCase)).ToArray();
                latestRevisions.ForEach(revision =>
                {
                    modelRevisionList.Add(new ModelItemRevision(
                        revision,
                        sourceVaultGUID,
                        LookupFootprintData(revision.GetSourceGUID(), links),
                        null));
                });
            }

            if (!remoteRevisions.IsNullOrEmpty())
            {
                string[] downloadedPaths = VaultHelper.DownloadItemRevisionsFromVault(vault, remoteRevisions, libraryComponent.ComponentDir);
                for (int i = 0; i < remoteRevisions.Length; i++)
                {
                    IULB_ItemRevision revision = remoteRevisions[i];
                    modelRevisionList.Add(new ModelItemRevision(revision, sourceVaultGUID,
                        LookupFootprintData(revision.GetGUID(), links), downloadedPaths[i]));
                }
            }

            // Example: children S (symbol), F2 (index 2) and F1 (index 1, default) sort as S, F1,
            // F2 when the comparer places the symbol content type first. A missing FootprintData
            // counts as not default with index 0.
            return modelRevisionList.OrderBy(modelRevision => modelRevision.ContentTypeGUID,
                    new ContentTypeOrderComparer())
                .ThenByDescending(modelRevision => modelRevision.FootprintData?.IsDefaultFootprint ?? false)
                .ThenBy(modelRevision => modelRevision.FootprintData?.FootprintIndex ?? 0).ToArray();
        }

        /// <summary>
        /// Finds the link whose child revision GUID matches, ignoring case, and reads footprint
        /// data from its JSON payload. It returns null when there is no link, no data or the JSON
        /// cannot be parsed; parse errors are logged.
        /// </summary>
        private FootprintData LookupFootprintData(string revisionGUID, IULB_ItemRevisionLink[] revisionLinks)
        {
            IULB_ItemRevisionLink revisionLink = revisionLinks.FirstOrDefault(link =>
                revisionGUID.Equals(link.GetChildItemRevisionGUID(), StringComparison.OrdinalIgnoreCase));
            if (revisionLink is null)
            {
                return null;
            }

            string data = revisionLink.GetData();
            if (string.IsNullOrEmpty(data))
            {
                return null;
            }

            try
            {
                var linkData = JsonConvert.DeserializeObject<ItemRevisionLinkData>(data);
                return linkData?.Footprint;
            }
            catch (Exception e)
            {
                log.Error($"Error on parsing ItemRevsionLink data: {e}");
            }

            return null;
        }

        /// <summary>
        /// Opens the symbol wizard with a new unique SCHLIB path and, when known, the pin count.
        /// The wizard writes its result back into the same parameter string. Only a result of
        /// "True", in any case, leads to a SCHLIB choice on that path with the given name, and a
        /// failed save returns false.
        /// </summary>
        internal bool TryAddSymbolFromWizard(string name, out ModelChoiceModel symbolModel)
        {
            symbolModel = null;
            string path = FileHelper.GenerateUniqueFilePathByTemplate(
                ModelHelper.SchModelHelper.FileExtension,
                libraryComponent.ComponentDir);
            string parameters = string.Empty;
            Utils.SetParamterValue(ref parameters, "TargetFileName", path);
            string pinCount = GetPinCount();
            if (!string.IsNullOrEmpty(pinCount))
            {
                Utils.SetParamterValue(ref parameters, "PinCount", pinCount);
            }
            // The parameter string is passed by ref, so the "Result" read below comes from the
            // wizard's output.
            Utils.MessageRouterSendCommandToModule("SchLibGenerationTool:ShowSymbolWizard", ref parameters, GlobalVars.Client.GetCurrentView());

            string result = string.Empty;
            Utils.GetParamterValue(parameters, "Result", ref result);
            if (!string.Equals(result, "True", StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }

            symbolModel = AddModelChoiceInternal("SCHLIB", path);
            symbolModel.Name = name;
            if (!symbolModel.Save())
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Opens the footprint wizard with a new unique PCBLIB path and asks it to save the file.
        /// On a "True" result, a PCBLIB choice is added for that path in the folder of a released
        /// PCBLIB choice, and the choice is saved.
        /// </summary>
        internal bool TryAddFootprintFromWizard(out ModelChoiceModel footprintModel)
        {
            footprintModel = null;
            string path = FileHelper.GenerateUniqueFilePathByTemplate(
                ModelHelper.PcbModelHelper.FileExtension,
                libraryComponent.ComponentDir);
            string parameters = string.Empty;
            Utils.SetParamterValue(ref parameters, "TargetFileName", path);
            Utils.SetParamterValue(ref parameters, "NeedSave", "True");
            Utils.MessageRouterSendCommandToModule("FootprintWizard:PCBLibCreate", ref parameters, GlobalVars.Client.GetCurrentView());

            string result = string.Empty;
            Utils.GetParamterValue(parameters, "Result", ref result);
            if (!string.Equals(result, "True", StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }

            footprintModel = AddModelChoiceInternal("PCBLIB", path);
            footprintModel.FolderGuid = GetSameKindModelFolder("PCBLIB");
            if (!footprintModel.Save())
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Removes a model choice and cleans up behind it. Removing a symbol clears pin mappings.
        /// The model link is removed only if it is not the required model's default link and no
        /// other choice uses it. The required model is removed unless it is a system model or came
        /// from the template.
        /// </summary>
        internal void RemoveModelChoice(ModelChoiceModel modelChoiceModel)
        {
            // Captured before removal because the choice's ModelChoice is cleared below.
            IRequiredModel requiredModel = modelChoiceModel.RequiredModel;
            IModelLink modelLink = modelChoiceModel.ModelLink;
            if (modelChoiceModel.ModelKind == "SCHLIB")
            {
                ResetPinMappings();
            }
            if (ModelChoices.Remove(modelChoiceModel))
            {
                modelChoiceModel.ModelChoice = null;
            }
            if (modelLink != requiredModel.GetDefaultModelLink() &&
                !ModelChoices.Any(mc => mc.ModelLink == modelLink))
            {
                ModelLinks.Remove(modelLink);
            }

            if (!requiredModel.GetIsSystemModel() && !requiredModel.GetFromTemplate())
            {
                RequiredModels.Remove(requiredModel);
            }

            ModelsListUpdated?.Invoke(this, EventArgs.Empty);

            libraryComponent.SetModified();
        }

        /// <summary>
        /// Called when a symbol choice is removed. It clears the pin map on every model choice of
        /// the component that supports pin mapping.
        /// </summary>
        private void ResetPinMappings()
        {
            var modelChoices = libraryComponent.Component.ModelChoices();
            for (int i = 0; i < modelChoices.Count(); i++)
            {
                IModelChoice mc = modelChoices.Get(i);
                if (mc.SupportsPinMapping())
                {
                    mc.SetMapAsString(null);
                }
            }
        }

        /// <summary>
        /// Reuses the free required model of the kind with the lowest ID, meaning one that no model
        /// choice points to; otherwise a new one is created with a unique HRID. Example: SYM1 (ID
        /// 1, in use) and SYM2 (ID 2, free) give SYM2.
        /// </summary>
        private IRequiredModel GetOrCreateRequiredModel(string modelKind)
        {
            IRequiredModel newRequiredModel = RequiredModels
                .Where(reqModel => reqModel.GetModelKind() == modelKind && !ModelChoices.Any(model => model.RequiredModel == reqModel))
                .OrderBy(reqModel => reqModel.GetID()).FirstOrDefault();
            if (newRequiredModel is null)
            {
                // create required model if was not present in the Component Link
                newRequiredModel = libraryComponent.NewRequiredModel(modelKind, RequiredModels.GetUniqueHrid(modelKind));
                RequiredModels.Add(newRequiredModel);
            }

            return newRequiredModel;
        }

        /// <summary>
        /// Prefers an existing choice of the kind that has no model link, such as an empty slot,
        /// taking the first by required-model name, and attaches the link to it. Only when there is
        /// none is a new choice created on a free or new required model.
        /// </summary>
        private ModelChoiceModel GetOrCreateModelChoice(string modelKind, IModelLink modelLink)
        {
            var modelChoice = ModelChoices
                .Where(mc => mc.ModelKind == modelKind && mc.ModelLink is null)
                .OrderBy(mc => mc.RequiredModelName)
                .FirstOrDefault();
            if (modelChoice is null)
            {
                // create Model Choice if was not present in the Component Link
                IRequiredModel newRequiredModel = GetOrCreateRequiredModel(modelKind);
                modelChoice = ModelHelper.GetModelHelper(modelKind).Create(
                    libraryComponent.NewModelChoice(
                        newRequiredModel,
                        modelLink),
                    libraryComponent);
                ModelChoices.Add(modelChoice);
            }
            else
            {
                modelChoice.ModelLink = modelLink;
            }

            return modelChoice;
        }

        /// <summary>
        /// Always creates a new model link and registers it in ModelLinks. Its alternate path is
        /// the file path, which is null for vault-filled choices.
        /// </summary>
        private ModelChoiceModel AddModelChoiceInternal(string modelKind, string filePath = null)
        {
            IModelLink modelLink = libraryComponent.NewModelLink(modelKind);
            modelLink.SetAltPath(filePath);
            ModelLinks.Add(modelLink);
            ModelChoiceModel modelChoiceModel = GetOrCreateModelChoice(modelKind, modelLink);
            libraryComponent.SetModified();
            ModelsListUpdated?.Invoke(this, EventArgs.Empty);
            return modelChoiceModel;
        }

        /// <summary>
        /// The link may be an existing one for the same vault revision, so it is not added to
        /// ModelLinks here.
        /// </summary>
        private ModelChoiceModel AddModelChoiceInternal(string modelKind, string vaultGuid, string revisionGuid)
        {
            IModelLink modelLink = libraryComponent.GetOrCreateModelLink(modelKind, vaultGuid, revisionGuid);
            ModelChoiceModel modelChoiceModel = GetOrCreateModelChoice(modelKind, modelLink);
            libraryComponent.SetModified();
            ModelsListUpdated?.Invoke(this, EventArgs.Empty);
            return modelChoiceModel;
        }

        internal string GetSameKindModelFolder(string modelKind)
        {
            // Folder GUID of the last released choice of the kind, or null when none is released;
            // new models are filed next to it.
            return ModelChoices.Where(mc => mc.ModelKind == modelKind && mc.IsReleased).LastOrDefault()?.FolderGuid;
        }

        /// <summary>
        /// Makes the choice the default by giving it the system required model of its kind. The
        /// choice that held that required model takes over the chosen one's old required model, so
        /// the two swap slots.
        /// </summary>
        internal void SetDefaultModelChoice(ModelChoiceModel modelChoice)
        {
            var oldRequiredModel = modelChoice.RequiredModel;
            var newRequiredModel = RequiredModels.FirstOrDefault(rm => rm.GetIsSystemModel() && rm.GetModelKind() == modelChoice.ModelKind);
            var oldModelChoice = ModelChoices.FirstOrDefault(mc => mc.RequiredModel == newRequiredModel);
            modelChoice.RequiredModel = newRequiredModel;
            if (oldModelChoice is not null)
            {
                oldModelChoice.RequiredModel = oldRequiredModel;
            }
            libraryComponent.SetModified();
        }

        internal void ClearModelsChoices()
        {
            // Copied first because RemoveModelChoice changes ModelChoices while the loop runs.
            foreach (var modelChoice in ModelChoices.ToList())
            {
                RemoveModelChoice(modelChoice);
            }
        }

        /// <summary>
        /// Deletes top-level files with this extension in the component directory that no model
        /// choice references by alternate path, compared without regard to case. Any error stops
        /// the loop and is ignored, so Save still goes ahead.
        /// </summary>
        private void DeleteUnusedModelFiles(string extension)
        {
            try
            {
                var files = Directory.GetFiles(libraryComponent.ComponentDir, '*' + extension, SearchOption.TopDirectoryOnly);

                foreach (string filePath in files)
                {
                    if (ModelChoices.Any(mc => string.Equals(mc.AltPath, filePath, StringComparison.OrdinalIgnoreCase)))
                    {
                        continue;
                    }
                    File.Delete(filePath);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// All datasheets share one required model of kind "Datasheet", which is created on first
        /// use.
        /// </summary>
        private IRequiredModel GetOrCreateDatasheetRequiredModel()
        {
            IRequiredModel requiredModel = RequiredModels
                .Where(reqModel => reqModel.GetModelKind() == "Datasheet")
                .FirstOrDefault();
            if (requiredModel is null)
            {
                requiredModel = libraryComponent.NewRequiredModel("Datasheet", "Datasheet");
                RequiredModels.Add(requiredModel);
            }

            return requiredModel;
        }

        /// <summary>
        /// All datasheets also share one "Datasheet" model link.
        /// </summary>
        private IModelLink GetOrCreateDatasheetModelLink(IRequiredModel requiredModel)
        {
            IModelLink modelLink = ModelLinks.FirstOrDefault(link => link.GetModelKind() == "Datasheet");
            if (modelLink is null)
            {
                modelLink = libraryComponent.NewModelLink("Datasheet");
                modelLink.SetModelName("Datasheet");
                ModelLinks.Add(modelLink);
            }

            return modelLink;
        }

        /// <summary>
        /// Each datasheet gets its own model choice on the shared required model and link. Caption,
        /// file name and readable size come from the file, and the hash is supplied by the caller.
        /// </summary>
        internal DatasheetModel AddDatasheet(string filePath, string fileHash)
        {
            IRequiredModel requiredModel = GetOrCreateDatasheetRequiredModel();
            IModelLink modelLink = GetOrCreateDatasheetModelLink(requiredModel);
            var datasheetModel = new DatasheetModel(libraryComponent.NewModelChoice(requiredModel, modelLink), libraryComponent)
            {
                AltPath = filePath,
                Caption = Path.GetFileNameWithoutExtension(filePath),
                Hash = fileHash,
                FileName = Path.GetFileName(filePath),
                Size = Utils.GetRedableFileSize(filePath),
            };
            Datasheets.Add(datasheetModel);
            libraryComponent.SetModified();
            return datasheetModel;
        }

        /// <summary>
        /// Removes the datasheet. The shared link and required model are removed only when it was
        /// the last datasheet.
        /// </summary>
        internal void RemoveDatasheet(DatasheetModel datasheetModel)
        {
            IRequiredModel requiredModel = datasheetModel.RequiredModel;
            IModelLink modelLink = datasheetModel.ModelLink;
            Datasheets.Remove(datasheetModel);
            datasheetModel.ModelChoice = null;
            if (modelLink is not null && !Datasheets.Any())
            {
                ModelLinks.Remove(modelLink);
            }
            if (requiredModel is not null && !Datasheets.Any())
            {
                RequiredModels.Remove(requiredModel);
            }

            libraryComponent.SetModified();
        }

        internal void ClearDatasheets()
        {
            // Only empties the collection; the component is not marked modified here.
            Datasheets.Clear();
        }

        /// <summary>
        /// Downloads one datasheet into the folder of the component document and returns its path,
        /// or null when there is nothing to add. The name comes from the response URI, and the
        /// result is null when that name has no extension or is already in the set. If a file of
        /// that name already exists in the folder, its path is returned without writing.
        /// Cancellation is rethrown; other errors are logged and give null.
        /// </summary>
        internal async Task<string> TryDownloadDatasheetAsync(string url, ISet<string> existingDatasheetsFileNames, System.Threading.CancellationToken cancellationToken)
        {
            if (string.IsNullOrEmpty(url))
            {
                return null;
            }

            // Cuts off a src-supplier query parameter and everything after it. A URL ending in
            // "a.pdf?src-supplier=X" becomes "a.pdf". When neither marker appears, both IndexOf
            // calls give -1 and the URL is kept.
            int pos = Math.Max(url.IndexOf("?src-supplier=", StringComparison.OrdinalIgnoreCase),
                url.IndexOf("&src-supplier=", StringComparison.OrdinalIgnoreCase));
            if (pos > 0)
            {
                url = url.Substring(0, pos);
            }

            try
            {
                log.Info($"Download datasheet by URL: {url}");
                using (var webClient = new DatasheetsDownloadClient())
                {
                    byte[] dataSheet = await webClient.DownloadDataTaskAsync(url, cancellationToken).ConfigureAwait(false);
                    using (var dataStream = new MemoryStream(dataSheet))
                    {
                        cancellationToken.ThrowIfCancellationRequested();
                        // Uses the response URI, which can differ from the requested one, so the
                        // file name reflects where the data came from.
                        string datasheetFileName = UriHelper.GetFileName(webClient.ResponseUri);
                        if (!Path.HasExtension(datasheetFileName))
                        {
                            return null;
                        }

                        if (existingDatasheetsFileNames.Contains(datasheetFileName))
                        {
                            // the file already exists, skip
                            return null;
                        }

                        // The file goes next to the component document at FilePath, not into
                        // ComponentDir.
                        string documentFolder = Path.GetDirectoryName(FilePath);
                        string filePath = Path.Combine(documentFolder, datasheetFileName);
                        if (File.Exists(filePath))
                        {
                            // the file already exists, skip
                            return filePath;
                        }

                        // Checked again just before writing, so a cancelled batch leaves no new
                        // file behind.
                        cancellationToken.ThrowIfCancellationRequested();
                        
                        using (var fileStream = new FileStream(filePath, FileMode.Create))
                        {
                            await dataStream.CopyToAsync(fileStream).ConfigureAwait(false);
                            await fileStream.FlushAsync().ConfigureAwait(false);
                        }

                        return filePath;
                    }
                }
            }
            catch (OperationCanceledException)
            {
                log.Info("Download was cancelled");
                throw;
            }
            catch (WebException webEx)
            {
                log.Warn($"Cannot download datasheet {url}: {webEx.Message}");
            }
            catch (Exception ex)
            {
                string msg = $"Cannot download datasheet {url}: {ex.Message}";
                log.Error(msg);
            }

            return null;
        }

        // _____________________________
        // ------------PART CHOICES-------------
        internal void ClearPartChoices()
        {
            // Empties the part-choice list without flagging the list as changed or marking the
            // component modified.
            PartChoices.Clear();
        }

        /// <summary>
        /// Exact, case-sensitive name match; null when the component has no such parameter.
        /// </summary>
        public ParameterModel CommentParameter => Parameters
            .FirstOrDefault(param => param.Name == "Comment");

        public ParameterModel DescriptionParameter => Parameters
            .FirstOrDefault(param => param.Name == "Description");

        internal ParameterModel NewParameter()
        {
            // Creates a parameter under a name the collection reports as unused.
            return NewParameter(Parameters.GetUniqueName());
        }

        internal ParameterModel NewParameter(string name)
        {
            // Each parameter gets its own new required parameter, and the pair is added to the
            // collection.
            IRequiredParameter requiredParam = libraryComponent.NewRequiredParameter(name);
            ParameterModel parameterModel = new ParameterModel(libraryComponent.NewParameter(requiredParam), libraryComponent);
            Parameters.Add(parameterModel);
            libraryComponent.SetModified();
            return parameterModel;
        }

        internal void RemoveParameter(string name)
        {
            // Removes the first parameter with this exact name. The component is marked modified
            // even when none matched.
            var modelToRemove = Parameters.FirstOrDefault(param => param.Name == name);
            if (modelToRemove is not null)
            {
                Parameters.Remove(modelToRemove);
            }

            libraryComponent.SetModified();
        }

        internal void ClearParameters()
        {
            Parameters.Clear();
        }

        /// <summary>
        /// Pin count for the symbol wizard. It first takes the first component parameter whose
        /// trimmed name is a pin-count name, then the part choice models. If that first component
        /// parameter is empty, the search moves on to part choices rather than to other component
        /// parameters, and it returns an empty string when nothing is found.
        /// </summary>
        private string GetPinCount()
        {
            // Get Pin Count from component parameters
            string pinCount = Parameters.FirstOrDefault(param => pinCountParameterNames.Contains(param.Name.Trim()))?.Value;
            if (!string.IsNullOrEmpty(pinCount))
            {
                return pinCount;
            }

            // Get Pin Count from part choice
            foreach (var partChoiceModel in partChoiceModels)
            {
                pinCount = partChoiceModel.Parameters.FirstOrDefault(param => pinCountParameterNames.Contains(param.Name.Trim()))?.Value;
                if (!string.IsNullOrEmpty(pinCount))
                {
                    return pinCount;
                }
            }

            // Unknown
            return string.Empty;
        }

        /// <summary>
        /// Template revisions of the component's vault as TemplateModel objects. Select is lazy, so
        /// the models are built while the caller enumerates, after this try block has exited.
        /// </summary>
        internal IEnumerable<TemplateModel> GetTemplates()
        {
            try
            {
                return VaultHelper.SearchTemplateRevisions(Vault)
                    .Select(revision => new TemplateModel(revision, libraryComponent));
            }
            catch (Exception e)
            {
                // Search failures are rethrown as DictionaryException, naming the vault and
                // keeping the original as the inner exception.
                throw new DictionaryException($"Cannot get {Vault.GetHRID()} templates: {e.Message}", e);
            }
        }

        internal IEnumerable<IULB_Tag> GetComponentTypes()
        {
            try
            {
                // Component types are the tags of one fixed tag family in the vault, wrapped the
                // same way as templates.
                return VaultHelper.GetTagsForTagFamily(Vault, "4D9E8D0B-5C9B-43FD-8668-DD6BDD97C109");
            }
            catch (Exception e)
            {
                throw new DictionaryException($"Cannot get {Vault.GetHRID()} component types: {e.Message}", e);
            }
        }

        // ____________________________
        // ----------PART CHOICES-------
        private readonly List<PartChoiceModel> partChoiceModels = new();
        /// <summary>
        /// Rebuilds the cached part-choice models from the part-choice data. The same list instance
        /// is refilled and returned, so earlier references see the new contents; GetPinCount also
        /// reads this list.
        /// </summary>
        internal List<PartChoiceModel> RecreatePartChoiceModels()
        {
            partChoiceModels.Clear();
            var result = PartChoices.Select(partChoiceData => new PartChoiceModel(partChoiceData, libraryComponent));

            partChoiceModels.AddRange(result);

            return partChoiceModels;
        }

        /// <summary>
        /// A part counts as added when its managed part GUID is already on a part choice. Failing
        /// that, it counts when the unique key computed from the part is already present.
        /// </summary>
        internal bool HasAddedPartChoice(ManufacturerPart part)
        {
            string managedPartGuid = part.ManagedPartGuid;
            if (!string.IsNullOrEmpty(managedPartGuid) && PartChoices.ContainsManagedPartGuid(managedPartGuid))
            {
                return true;
            }

            string cloudUniquePartKey = PartCatalogHelper.CalculatePartUniqueKey(part);
            if (PartChoices.ContainsKey(cloudUniquePartKey))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Adds part choices for the given parts from the vault's part catalog. It returns silently
        /// when no catalog is available and skips parts already added. The component is flagged and
        /// marked modified only if at least one choice was added.
        /// </summary>
        internal void AddPartChoicesFromParts(IEnumerable<ManufacturerPart> parts)
        {
            if (VaultHelper.GetPartCatalogServiceSafe(Vault, out IPartCatalog2 partCatalog, showError: false) is false)
            {
                return;
            }

            bool wereChanged = false;
            foreach (ManufacturerPart part in parts)
            {
                if (HasAddedPartChoice(part))
                {
                    continue;
                }

                string partSourceName = part.ProviderInfo.Name;
                string partSourceGuid = part.ProviderInfo.Guid;
                var partIdentifier = new PartIdentifier(partSourceGuid, part.Id, part.PartNumber, part.Manufacturer);

                var partChoices = PartCatalogHelper.RequestPartChoices(partCatalog, partIdentifier);

                foreach (var partChoice in partChoices)
                {
                    // Each returned choice is tagged with the part's source name and managed part
                    // GUID before it is stored.
                    PartCatalogHelper.FixPartChoice(partChoice, partSourceName, part.ManagedPartGuid);
                    AddPartChoiceData(partChoice);
                    wereChanged = true;
                    MonitorHelper.TrackFeature("SingleComponentEditor", "Add.PartChoice");
                }
            }

            if (wereChanged)
            {
                Component.SetPartChoiceListChanged(true);
                libraryComponent.SetModified();
            }
        }

        internal void RemovePartChoice(PartChoiceModel partChoiceModel)
        {
            // Also flags the part-choice list as changed so the change is persisted.
            PartChoices.Remove(partChoiceModel.PartChoiceData);
            Component.SetPartChoiceListChanged(true);
            libraryComponent.SetModified();
        }

        /// <summary>
        /// Copies the part choices stored for a vault item revision. A service error is shown as an
        /// error dialog, and no choice is added. Choices are added without duplicate checks. Only
        /// SetModified is called; the part-choice-changed flag is not set.
        /// </summary>
        private void AddPartChoicesByItem(IEDMS_Vault vault, string itemGUID, string revisionGUID)
        {
            if (VaultHelper.GetPartChoicesServiceSafe(vault, out IPartChoicesClient partChoicesClient, showError: false) is false)
            {
                return;
            }

            var componentIds = new PartChoiceComponentIDList();
            componentIds.Add(new PartChoiceComponentID(itemGUID, revisionGUID));
            IPartChoice2ExtListResult partChoiceListResult = partChoicesClient.GetPartChoicesByMultipleComponents(componentIds, null);
            string errorMessage = partChoiceListResult.GetErrorMessage();
            if (!string.IsNullOrEmpty(errorMessage))
            {
                Dialogs.ShowError(errorMessage);
                return;
            }

            var partChoiceList = PartCatalogHelper.AsEnumerable(partChoiceListResult.GetPartChoiceList());
            foreach (var bomPartChoice in partChoiceList)
            {
                AddPartChoiceData(bomPartChoice);
                MonitorHelper.TrackFeature("SingleComponentEditor", "Add.PartChoice");
            }

            if (partChoiceList.Any())
            {
                libraryComponent.SetModified();
            }
        }

        /// <summary>
        /// Adds catalog part choices for an MPN and manufacturer, skipping any whose unique key is
        /// already present. The catalog is fetched on the calling thread and queried on a pool
        /// thread.
        /// </summary>
        internal async Task AddPartChoicesByMpnAndManufacturer(string partSourceName, string partSourceGuid, string mpn, string manufacturer, string partId)
        {
            using var timeTracker = TimeTracker.For("Adding part choices");

            var partKeyHashes = new HashSet<string>();
            foreach (IPartChoiceData partChoice in PartChoices)
            {
                string partKeyHash = PartCatalogHelper.CalculatePartUniqueKey(partChoice);
                partKeyHashes.Add(partKeyHash);
            }

            var partIdentifier = new PartIdentifier(partSourceGuid, partId, mpn, manufacturer);
            bool wasModified = false;

            IPartCatalog2 partCatalog = VaultHelper.GetPartCatalogService(Vault);

            var partChoices =
                await Task.Run(() => PartCatalogHelper.RequestPartChoices(partCatalog, partIdentifier));

            foreach (IPartChoice2 part in partChoices)
            {
                PartCatalogHelper.FixPartChoice(part, partSourceName);
                string partchoiceHash = PartCatalogHelper.CalculatePartUniqueKey(part);
                // HashSet.Add returns false for a key already seen, which also drops duplicates
                // within the returned batch.
                if (partKeyHashes.Add(partchoiceHash) == false)
                {
                    // skip added
                    continue;
                }

                AddPartChoiceData(part);
                wasModified = true;
            }

            if (wasModified)
            {
                Component.SetPartChoiceListChanged(true);
                libraryComponent.SetModified();
            }
        }

        /// <summary>
        /// Places the choice on a free required part choice, meaning the first that no part choice
        /// refers to, or on a new one with a unique name. Example: RPC1 in use and RPC2 free gives
        /// RPC2.
        /// </summary>
        private void AddPartChoiceData(IPartChoice2 partChoice)
        {
            IRequiredPartChoice requiredPartChoice = RequiredPartChoices.FirstOrDefault(reqPartChoice =>
                PartChoices.All(pc => pc.GetRequiredPartChoice() != reqPartChoice));
            if (requiredPartChoice is null)
            {
                requiredPartChoice = libraryComponent.NewRequiredPartChoice(RequiredPartChoices.GetUniqueName());
                RequiredPartChoices.Add(requiredPartChoice);
            }

            PartChoices.Add(libraryComponent.NewPartChoiceData(requiredPartChoice, partChoice));
        }

        /// <summary>
        /// Replaces the datasheets with those linked to the vault item. The list is cleared before
        /// the background download and stays empty when nothing is found; each file is added with
        /// its MD5 hash.
        /// </summary>
        private async Task AddDatasheetsFromVaultAsync(IEDMS_Vault vault, string itemGUID)
        {
            ClearDatasheets();
            string[] downloadedPaths = await Task.Run(() => DownloadItemDatasheets(vault, itemGUID));
            if (downloadedPaths is null)
            {
                return;
            }

            downloadedPaths.ForEach(datasheetPath =>
            {
                AddDatasheet(datasheetPath, Utils.GetFileMD5Hash(datasheetPath));
            });
        }

        private string[] DownloadItemDatasheets(IEDMS_Vault vault, string itemGUID)
        {
            // Item links of one fixed link type lead to the datasheet items. Their GUIDs are
            // joined with "|" into one revision query, and the revisions are downloaded into the
            // component directory.
            IEnumerable<IULB_ItemLink> links = VaultHelper.GetItemLinksByType(vault, itemGUID, "3F4AE0F7-CE34-4626-B5AE-C87D2E3AE56D");
            if (links.IsNullOrEmpty())
            {
                return null;
            }

            string datasheetGuids = string.Join("|", links.Select(link => link.GetChildItemGUID()));
            var datasheets = VaultHelper.GetRevisionsByItemGUIDs(vault, datasheetGuids);
            if (datasheets.IsNullOrEmpty())
            {
                return null;
            }

            string[] downloadedPaths = VaultHelper.DownloadItemRevisionsFromVault(vault, datasheets, libraryComponent.ComponentDir);
            return downloadedPaths;
        }

        protected override bool SupportsServiceImpl(string argServiceName)
        {
            // Adds the ComponentLibraryCommandHandler service name to those the base class already
            // supports.
            return base.SupportsServiceImpl(argServiceName)
                   || argServiceName == nameof(ComponentLibraryCommandHandler);
        }

        #region IReleasableComponent

        /// <summary>
        /// The releaser reads the same cached collections the editor shows, through this interface.
        /// </summary>
        ICollection<ModelChoiceModel> IReleasableComponent.ModelChoices => ModelChoices;
        ICollection<DatasheetModel> IReleasableComponent.Datasheets => Datasheets;

        #endregion

        // The parameters that the vault keeps on the released revision beside the component's own.
        internal IEnumerable<ItemParameterModel> GetItemParameters()
        {
            // Reads the component's released revision from its vault and returns the parameters
            // that no component parameter matches by name, ignoring case. It returns an empty
            // sequence when the revision is not found. ToList evaluates the result at once,
            // against the Parameters collection as it is now.
            IULB_ItemRevision revision = Vault.ItemRevisionByGUID(libraryComponent.RevisionGuid);
            if (revision is null)
            {
                return Enumerable.Empty<ItemParameterModel>();
            }

            return Enumerable.Range(0, revision.GetParameterCount())
                .Select(revision.GetParameter)
                .Where(itemParam => !Parameters.Any(parameter => string.Equals(parameter.Name, itemParam.GetParameterName(), StringComparison.OrdinalIgnoreCase)))
                .Select(CreateItemParameterModel)
                .ToList();
        }

        private ItemParameterModel CreateItemParameterModel(IEDM_Parameter itemParam)
        {
            // Wraps a vault parameter together with the library component for display.
            return new ItemParameterModel(itemParam, libraryComponent);
        }

    }
}
