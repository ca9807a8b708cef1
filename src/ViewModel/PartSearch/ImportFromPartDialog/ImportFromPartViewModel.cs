/*
 * Drives the dialog that imports data from a manufacturer part into an existing component. The
 * constructor runs LoadData on a thread-pool task, and LoadData does four things: it fetches the
 * part details, downloads symbol, footprint and simulation models when the part's content vault
 * item has a revision, builds the parameter, model and datasheet aspect view models, and wires
 * extra-data events into them. A continuation runs on the constructing thread's synchronization
 * context. If loading failed, it shows the error and raises CancelRequested. The aspect properties
 * stay null until loading succeeds, so the Checked* and Choose* getters, which read them, rely on
 * IsReady having become true.
 */
using Altium.Controls.Wpf;
using Altium.Controls.Wpf.Dialogs;
using Altium.Edp.PartSearch.Interfaces;
using Altium.Edp.SupplyChain.Contracts;
using Altium.Edp.SupplyChain.Contracts.Dto;
using Altium.SupplyChain.Views.ViewModels;
using Altium.SupplyChain.Views.ViewModels.PartExtraData;
using ComponentLib;
using DevExpress.Xpf.Core;
using SingleComponentEditor.Infrastructure.Helpers;
using SingleComponentEditor.Infrastructure.Services;
using SingleComponentEditor.Model;
using SingleComponentEditor.Model.PartSearch;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using DXP;
using SingleComponentEditor;
using IGlobalVarsEx = DXP.IGlobalVarsEx;
using SingleComponentEditor.Infrastructure.PartsProvider;
using SingleComponentEditor.Model.Parameters;
using SingleComponentEditor.Properties;
using Altium.SupplyChain.Views.Helpers;
using SingleComponentEditor.Infrastructure.Helpers.MultipleSiteAcquisition;
using SingleComponentEditor.WpfView;

namespace SingleComponentEditor.ViewModel.PartSearch.ImportFromPartDialog
{
    class ImportFromPartViewModel : ViewModelBase
    {
        /// <summary>
        /// The component being edited; its directory receives downloaded models and its template
        /// parameters feed FixMappings.
        /// </summary>
        private readonly ComponentModel originalComponent;
        /// <summary>
        /// The part chosen in search; kept for its certify data and manufacturer fields used by
        /// InitModelInfo.
        /// </summary>
        private readonly PartModel originalPart;
        private bool isLoading;
        private bool isReady;
        private ExtraParametersViewModel extraParameters;
        /// <summary>
        /// Stays null unless a content vault revision was found and the component's vault supports
        /// multiple acquisition.
        /// </summary>
        private PartSourceInfo sourceInfo;

        /// <summary>
        /// Read from the singleton on every access and may be null; InitModelInfo checks for that
        /// before use.
        /// </summary>
        private IModelInfoManager ModelInfoManager => SupplyChainEntry.Instance.ModelInfoManager;

        public ImportFromPartViewModel(ComponentModel originalComponent, PartModel part)
        {
            PartName = part.ManufacturerPartNumber;
            ImportOptionsCommand = new SimpleCommand(ImportOptions);
            FixMappingsCommand = new SimpleCommand(FixMappings);
            this.originalComponent = originalComponent;
            this.originalPart = part;
            // Set before the task starts so the view shows the loading state at once; LoadData
            // sets it again and clears it in its finally block.
            IsLoading = true;
            // TaskScheduler.FromCurrentSynchronizationContext throws when the current thread has
            // no synchronization context, so this constructor must run on the UI thread.
            Task.Run(() => LoadData(part)).ContinueWith(DataLoadContinuation, TaskScheduler.FromCurrentSynchronizationContext());
        }

        /// <summary>
        /// Only the faulted case needs work here, because a successful LoadData has already raised
        /// every property change the view needs.
        /// </summary>
        private void DataLoadContinuation(Task task)
        {
            // FlattenMessage turns the task's AggregateException into text, which includes the
            // wrapped message built by GetPartDetails.
            if (task.IsFaulted)
            {
                Altium.Controls.Wpf.Dialogs.MessageBox.Show("Error", task.Exception.FlattenMessage(), MessageBoxImage.Error);
                CancelRequested?.Invoke();
            }
        }

        public ICommand ImportOptionsCommand { get; }
        public ICommand FixMappingsCommand { get; }
        public ExtraParametersViewModel ExtraParameters
        {
            get => extraParameters;
            set => Set(ref extraParameters, value);
        }

        public PartSourceInfo SourceInfo => sourceInfo;

        /// <summary>
        /// Opens the application preferences directly on the parts providers page.
        /// </summary>
        private void ImportOptions()
        {
            string command = "SetupPreferences";
            // Passed by ref because LaunchCommand takes its parameter string that way.
            string setupPage = "Server=IntegratedLibrary|PageName=Parts Providers";
            DXP.IClientHelper.GetCommandLauncher(DXP.GlobalVars.Client).LaunchCommand(command, ref setupPage, null);
        }

        /// <summary>
        /// Gathers part parameters that have no component parameter, plus template parameters not
        /// used by any mapped parameter name, and lets the user pair them. For example, with rows A
        /// (mapped) and B (unmapped) and templates {A, C}, the dialog gets [B] and [C].
        /// </summary>
        private void FixMappings()
        {
            ParameterMappingConfiguration editMappingWindow = new ParameterMappingConfiguration();

            // Lazy query: it is evaluated once by Except and again by ToList below, both times
            // against the current Items.
            var unmappedParameters = ParametersAspect.Items.Where(parameter => !parameter.IsMapped);
            List<string> mappedParametersNames = ParametersAspect.Items
                .Except(unmappedParameters)
                .Select(paramater => paramater.Name).ToList();

            List<ComponentLib.IComponentTemplateParameter> unmappedTemplates = originalComponent.TemplateParametersDictionary
                .Where(par => !mappedParametersNames.Contains(par.Key))
                .Select(par => par.Value).ToList();


            ParameterMappingConfigurationViewModel viewModel = new ParameterMappingConfigurationViewModel(unmappedParameters.ToList(), unmappedTemplates);

            editMappingWindow.DataContext = viewModel;
            // ShowDialog returns a nullable bool, and only an explicit true means the user
            // confirmed.
            if (editMappingWindow.ShowDialog() == true)
            {
                // Save writes to global options only when the dialog view model allows it; the
                // assigned pairs are applied to this dialog's rows either way.
                viewModel.Save();
                ParametersAspect?.FixUnmappedParameters(viewModel.GetAssignedParameters());
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread. Any exception escapes to DataLoadContinuation after the
        /// finally block clears IsLoading.
        /// </summary>
        private void LoadData(PartModel part)
        {
            try
            {
                IsLoading = true;

                // Get part information
                PartDetails = GetPartDetails(part);

                // Downloaded models are written under the component's own directory.
                string componentPath = originalComponent.ComponenetDir;

                List<ModelInfo> models = new List<ModelInfo>();

                string revisionGuid = null;
                DateTime revisionDate = DateTime.MinValue;
                // The && short-circuits, so without an item GUID no vault query runs. revisionGuid
                // then stays null, revisionDate stays MinValue and models stays empty.
                bool itemHasRevision = !string.IsNullOrEmpty(PartDetails.ContentVaultItemGuid)
                    && GetLatestRevisionGuid(VaultManager.ContentVault, PartDetails.ContentVaultItemGuid,
                        out revisionGuid, out revisionDate);

                if (itemHasRevision)
                {
                    sourceInfo = GetSourceInfo(VaultManager.ContentVault.GetVaultGUID(), PartDetails.ContentVaultItemGuid, revisionGuid);
                    // Returns three separate lists that are merged below into one list for the
                    // models aspect.
                    DownloadModelsHelper.Download(VaultManager.ContentVault, revisionGuid, componentPath, out var symbols, out var footprints, out var simulations);
                    // Union drops repeated references; ModelInfo does not override Equals, so only
                    // identical instances are merged.
                    models = symbols.Union(footprints).Union(simulations).ToList();
                }

                // The parameters aspect is built before ExtraParameters so the event handlers
                // below can reach it.
                ParametersAspect = new ComponentParametersAspectViewModel(originalComponent, PartDetails);
                ExtraParameters = new ExtraParametersViewModel(part.ManufacturerName, part.ManufacturerPartNumber, true);
                // When extra parametric data arrives later, it is appended to the parameter rows.
                ExtraParameters.ExtraData.PartExtraParameterAdded += (o, e) => ParametersAspect.AddExtraParameters(ExtraParameters.Parameters, e.ParametricData);
                ModelsAspect = new ComponentAllModelsAspectViewModel(originalComponent, models);
                DatasheetsAspect = new ComponentDatasheetsAspectViewModel(originalComponent, PartDetails, "E7A7EE4E-DBDC-4997-A540-238752C22516");
                // The same event goes to two handlers, one adding datasheet links and one updating
                // the Name and Description rows.
                ExtraParameters.ExtraData.PartExtraDocumentReferencesAdded += (o, e) => DatasheetsAspect.OnPartExtraDocumentReferencesAdded(o, e);
                ExtraParameters.ExtraData.PartExtraDocumentReferencesAdded += (o, e) => ParametersAspect.OnNameDescriptionChanged(o, e);

                // Blocks this background thread until the extra-parameter prefetch finishes, so
                // its results are in place before IsReady is set.
                InitParameters();

                bool isEDMSQualifiedModelsEnabled = false;
                // Client options are read on the UI thread through the dispatcher. The option must
                // both exist and be true; a missing option counts as disabled.
                Application.Current.Dispatcher.Invoke(() => isEDMSQualifiedModelsEnabled = IClientHelper.GetInternalOptions(GlobalVars.Client).OptionExists("EDMS.QualifiedModels")
                && IClientHelper.GetInternalOptions(GlobalVars.Client).ReadBoolean("EDMS.QualifiedModels"));
                if (isEDMSQualifiedModelsEnabled)
                {
                    // A null content vault yields false through the ?? operator, which skips model
                    // info.
                    if (VaultManager.ContentVault?.IsFeatureSupported("ComponentCertificationSupport") ?? false)
                        InitModelInfo(revisionGuid, revisionDate);
                }

                // These properties have plain setters without notification, so the view is told
                // about them explicitly once they are all built.
                RaisePropertyChanged(nameof(ParametersAspect));
                RaisePropertyChanged(nameof(ModelsAspect));
                RaisePropertyChanged(nameof(DatasheetsAspect));

                // Reached only when nothing above threw, so IsReady true means every aspect is
                // non-null.
                IsReady = true;
            }
            finally
            {
                // Runs on success and on failure, so the loading indicator never stays on.
                IsLoading = false;
            }
        }

        /// <summary>
        /// Loads certification info for the downloaded revision and shows it only when the level is
        /// above None.
        /// </summary>
        private void InitModelInfo(string revisionGuid, DateTime revisionDate)
        {
            // Without a revision or a manager there is nothing to query.
            if (string.IsNullOrEmpty(revisionGuid) || ModelInfoManager == null)
                return;
            Altium.Edp.SupplyChain.Contracts.Dto.ModelInfo modelInfo = null;
            // Blocks the calling thread until the async lookup finishes. The part's certify level
            // is passed only when the part allows it; otherwise both level arguments are null.
            AsyncHelper.RunSync(async () =>
            {
                if (originalPart.CanUseCertifyInfo)
                    modelInfo = await ModelInfoManager.GetModelInfo(revisionGuid, revisionDate, originalPart.CertifyLevel, originalPart.CertifyLevelName).ConfigureAwait(false);
                else
                    modelInfo = await ModelInfoManager.GetModelInfo(revisionGuid, revisionDate, null, null).ConfigureAwait(false);
            });
            // A null result or a None level leaves ModelInfo null, and the datasheets stay as they
            // are.
            if (modelInfo != null && modelInfo.CertifyLevel != CertifyLevel.None)
            {
                // An absent manufacturer component id becomes an empty string.
                ModelInfo = new ModelInfoViewModel(originalPart.ManufacturerComponentId?.ToString() ?? string.Empty,
                    originalPart.ManufacturerName, originalPart.ManufacturerPartNumber, true);
                ModelInfo.SetModelInfo(modelInfo);
                RaisePropertyChanged(nameof(ModelInfo));
                DatasheetsAspect.AddManufacturerDatasheet(modelInfo);
            }
        }

        /// <summary>
        /// Assigned by LoadData; see the explicit notifications raised there.
        /// </summary>
        public AltiumManufacturerPart PartDetails { get; set; }
        public ComponentParametersAspectViewModel ParametersAspect { get; set; }
        public ComponentAllModelsAspectViewModel ModelsAspect { get; set; }
        public ComponentDatasheetsAspectViewModel DatasheetsAspect { get; set; }
        public ModelInfoViewModel ModelInfo { get; private set; }

        /// <summary>
        /// Name and Description are left out here because ChoosedName and ChooseDescription expose
        /// them separately.
        /// </summary>
        public IEnumerable<Parameter> CheckedParameters
        {
            get { return ParametersAspect.Items.Where(x => x.IsChecked && x.Name != "Name" && x.Name != "Description").Select(x => x.PartParameter); }
        }

        /// <summary>
        /// Each of the three model getters keeps the checked rows whose revision content type
        /// equals a fixed GUID string.
        /// </summary>
        public IEnumerable<ModelInfo> CheckedSymbols
        {
            get { return ModelsAspect.Items.Where(x => x.IsChecked && x.ContentTypeGuid == "CB22DA24-E317-11DF-B822-12313F0024A2").Select(x => x.Model); }
        }

        public IEnumerable<ModelInfo> CheckedFootprints
        {
            get { return ModelsAspect.Items.Where(x => x.IsChecked && x.ContentTypeGuid == "CB09A478-E317-11DF-B822-12313F0024A2").Select(x => x.Model); }
        }

        public IEnumerable<ModelInfo> CheckedSimulations
        {
            get { return ModelsAspect.Items.Where(x => x.IsChecked && x.ContentTypeGuid == "CB8A2ED6-E317-11DF-B822-12313F0024A2").Select(x => x.Model); }
        }

        /// <summary>
        /// OfType skips aspect items that are not datasheet rows; each result is the URI exactly as
        /// originally given.
        /// </summary>
        public IEnumerable<string> CheckedDatasheets
        {
            get { return DatasheetsAspect.Items.OfType<DatasheetItemViewModel>().Where(x => x.IsChecked).Select(x => x.Uri.OriginalString); }
        }

        /// <summary>
        /// Null when the Name row is unchecked, which lets a caller tell an unchosen name from a
        /// chosen empty value.
        /// </summary>
        public string ChoosedName
        {
            get { return ParametersAspect.NameParameter.IsChecked ? ParametersAspect.NameParameter.Value : null; }
        }

        public string ChooseDescription
        {
            get { return ParametersAspect.DescriptionParameter.IsChecked ? ParametersAspect.DescriptionParameter.Value : null; }
        }

        public bool IsLoading
        {
            get { return isLoading; }
            set { Set(ref isLoading, value); }
        }

        public bool IsReady
        {
            get { return isReady; }
            set { Set(ref isReady, value); }
        }

        public string PartName
        {
            get; set;
        }

        /// <summary>
        /// Read from the component's own settings each time it is accessed.
        /// </summary>
        public bool CanChangePartChoices => originalComponent.Component.GetCanChangePartChoices();

        public void SaveOptions()
        {
            ParametersAspect.SaveOptions();
        }

        /// <summary>
        /// Raised from DataLoadContinuation after a failed load so the dialog can close.
        /// </summary>
        public event Action CancelRequested;

        /// <summary>
        /// Gets AltiumManufacturerPart from server by manufacturer component id value.
        /// </summary>
        /// <param name="part">The part.</param>
        /// <returns>AltiumComponent.</returns>
        private AltiumManufacturerPart GetPartDetails(PartModel part)
        {
            try
            {
                SupplyChainProvider provider = new SupplyChainProvider();
                // With a manufacturer component id, the full details come from the provider.
                if (part.ManufacturerComponentId.HasValue)
                {
                    return provider.GetDetails(part.ManufacturerComponentId.Value);
                }
                else
                {
                    // Without an id, a minimal part is built from the search result. The empty
                    // arrays let the aspects iterate without null checks.
                    return new AltiumManufacturerPart()
                    {
                        ProviderInfo = part.ProviderInfo,
                        Manufacturer = part.ManufacturerName,
                        PartNumber = part.ManufacturerPartNumber,
                        Parameters = Array.Empty<Parameter>(),
                        DatasheetUrls = Array.Empty<string>()
                    };
                }
            }
            catch (Exception exception)
            {
                // Wraps any failure with the part number and keeps the original as the inner
                // exception.
                throw new Exception($"Cannot get component {part.ManufacturerPartNumber} details: {exception.Message}.",
                    exception);
            }
        }

        /// <summary>
        /// Runs on LoadData's background thread, so blocking here does not freeze the UI.
        /// </summary>
        private void InitParameters()
        {
            AsyncHelper.RunSync(async () =>
            {
                await ExtraParameters.InitParametersWithPrefetchExtraAsync(null).ConfigureAwait(false);
            });
        }

        /// <summary>
        /// Returns true only when the vault yields a revision for the item. The out values are
        /// reset first, so every false path leaves null and MinValue.
        /// </summary>
        private bool GetLatestRevisionGuid(IEDMS_Vault vault, string itemGuid, out string revisionGuid, out DateTime revisionDate)
        {
            revisionGuid = null;
            revisionDate = DateTime.MinValue;
            if (vault == null || string.IsNullOrEmpty(itemGuid))
                return false;
            // Takes whichever revision the helper returns first from the items found by GUID.
            IULB_ItemRevision revision = IULB_ItemsResultHelper.GetFirstItemRevision(VaultHelper.GetItemsByGuid(vault, itemGuid));
            if (revision == null)
                return false;
            revisionGuid = revision?.GetGUID();
            // The release date arrives as an OLE Automation date number and is converted to
            // DateTime here.
            revisionDate = DateTime.FromOADate(revision.GetReleaseDate());
            return true;
        }

        /// <summary>
        /// The feature check uses the component's own vault, while the GUIDs passed in come from
        /// the content vault.
        /// </summary>
        private PartSourceInfo GetSourceInfo(string vaultGuid, string itemGuid, string revisionGuid)
        {
            if (!originalComponent.Vault.IsFeatureSupported("MultipleAcquisitionSupport"))
                return null;
            return new PartSourceInfo(vaultGuid, itemGuid, revisionGuid);
        }
    }
}
