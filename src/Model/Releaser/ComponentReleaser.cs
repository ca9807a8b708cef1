/*
 * Releases one library component to a vault and then syncs its part choices. Run reads the vault's
 * PCL feature flags, then Prepare builds an atomic vault script through ComponentPreparer. Release
 * executes that script and turns a failed result into a VaultException. ReleasePartChoices sends
 * part-choice additions and deletions to either the part-choices client or the part catalog
 * service, and OpenAffectedComponents hands the collected link replacements to the interaction
 * service. Prepare must run before Release, because it creates the script, component GUID,
 * collector and released revision that the later steps read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Threading;
using ComponentLib;
using DXP;
using SCH;
using EDP;
using SingleComponentEditor.Infrastructure;
using SingleComponentEditor.Infrastructure.Exceptions;
using SingleComponentEditor.Infrastructure.Helpers;
using SingleComponentEditor.Infrastructure.Interfaces;
using SingleComponentEditor.Infrastructure.Managers;
using SingleComponentEditor.Infrastructure.Services;
using SingleComponentEditor.Model.Releaser.Preparers;
using Guid = System.Guid;
using GlobalVars = DXP.GlobalVars;

namespace SingleComponentEditor.Model.Releaser;

class ComponentReleaser
{
    /// <summary>
    /// These are part-choice type values used when building PartChoice records: zero for deletions
    /// and the dummy entry, four to recognise online parts.
    /// </summary>
    private const int NotSetPartChoiceType = 0;
    private const int OnlinePartChoiceType = 4;
    /// <summary>
    /// Assigned as the part source of online-type part choices that arrive without a source GUID.
    /// </summary>
    private const string OnlinePartSourceGuid = "7A819525-F41E-4ADC-9CD0-9D9FA8B5FCE8";

    private static readonly ILogger log;

    /// <summary>
    /// Creates the shared logger once per type. It is only passed to VaultExceptionFactory when a
    /// script result reports failure.
    /// </summary>
    static ComponentReleaser()
    {
        log = ILogManagerHelper.CreateLogger(IClientAPI_InterfaceHelper.GetLogManager(IClientHelper.GetClientAPI(GlobalVars.Client)), "SingleComponentEditor");
    }

    private readonly ISingleComponentLibrary libraryComponent;
    private readonly IReleasableComponent componentModel;
    private readonly IReleaseInteractionService interactionService;
    private readonly Dispatcher dispatcher;
    private readonly IDialogsService dialogsService;
    private readonly bool silentMode;
    private IEDM_Script script;
    private string componentGuid;
    private AffectedComponentsCollector affectedComponentsCollector;
    private bool pclControlSupport;
    private bool fullPclControlMode;
    private IULB_ItemRevision componentItemRevision;

    public ComponentReleaser(ISingleComponentLibrary libraryComponent, IReleasableComponent componentModel, IReleaseInteractionService interactionService, Dispatcher dispatcher, IDialogsService dialogsService, bool silentMode)
    {
        this.libraryComponent = libraryComponent;
        this.componentModel = componentModel;
        this.interactionService = interactionService;
        this.dispatcher = dispatcher;
        this.dialogsService = dialogsService;
        this.silentMode = silentMode;
    }

    /// <summary>
    /// Returns true when the release and its follow-up steps finish, and false on cancellation or
    /// after showing an error. Part choices are written when the caller asks or when full PCL
    /// control is on, and even then only if the component permits part-choice changes.
    /// </summary>
    public bool Run(Benchmark benchmark, bool needUpdatePartChoices)
    {
        try
        {
            // The feature flags are read before Prepare because ReleasePartChoices,
            // TryGetPartChoices and TryModifyPartChoices branch on them. Full control mode also
            // requires the vault feature.
            pclControlSupport = libraryComponent.Vault.IsFeatureSupported("PCLControlSupport");
            fullPclControlMode = pclControlSupport && EDP.Utils.GetPartChoicesManager().IsFullPCLControlEnabledExt(true);
            Prepare(benchmark);
            Release();

            if (needUpdatePartChoices || fullPclControlMode)
            {
                if (libraryComponent.Component.GetCanChangePartChoices())
                    ReleasePartChoices();
            }

            OpenAffectedComponents();
        }
        catch (Exception ex)
        {
            // Wrapped exceptions are unwrapped first, so cancellation and vault errors are
            // recognised by their real type.
            var realException = ex.GetFirstRealException();

            if (realException is OperationCanceledException)
                return false;

            if (realException is VaultException vaultEx)
                return HandleVaultException(benchmark, vaultEx);

            return HandleException(benchmark, realException);
        }

        return true;
    }

    /// <summary>
    /// The benchmark is paused while the modal dialog is open, so time spent in the dialog is left
    /// out of the measurement. The finally block restarts it even if showing the dialog throws.
    /// </summary>
    private static bool HandleException(Benchmark benchmark, Exception ex)
    {
        benchmark.Stop();

        try
        {
            Dialogs.ShowError(ex.Message);
        }
        finally
        {
            benchmark.Start();
        }

        return false;
    }

    /// <summary>
    /// Uses the same pause-and-resume pattern as HandleException but shows the vault-specific error
    /// box.
    /// </summary>
    private static bool HandleVaultException(Benchmark benchmark, VaultException ex)
    {
        benchmark.Stop();

        try
        {
            VaultErrorMessageBox.Show(ex);
        }
        finally
        {
            benchmark.Start();
        }

        return false;
    }

    /// <summary>
    /// Opens an atomic script group and creates a fresh collector. It reuses the library
    /// component's item GUID, or generates a new one when that GUID is null or empty. The preparer
    /// fills the script, and the revision it exposes afterwards supplies ItemRevisionGuid for new
    /// part choices.
    /// </summary>
    public void Prepare(Benchmark benchmark)
    {
        using var initBenchmark = MonitorHelper.TrackPerformance("SCE.Preparer.Init");

        script = IEDMS_VaultHelper.CreateScript(libraryComponent.Vault);
        script.StartAtomicGroup("Release single component");

        affectedComponentsCollector = new AffectedComponentsCollector(libraryComponent.Vault, interactionService);
        componentGuid = string.IsNullOrEmpty(libraryComponent.ItemGuid) ? Guid.NewGuid().ToString() : libraryComponent.ItemGuid;
        var preparer = new ComponentPreparer(componentModel, componentGuid, affectedComponentsCollector, libraryComponent, new LifeCycleDefinitionManager(libraryComponent.Vault), new RevisionNamingSchemeManager(libraryComponent.Vault), interactionService, dispatcher, new HridGeneratorService(), benchmark, dialogsService, silentMode);

        // Stopped before PrepareScript so that only setup time is counted under SCE.Preparer.Init.
        initBenchmark.Stop();
        preparer.PrepareScript(script);

        componentItemRevision = preparer.ItemRevision;
    }

    public void Release()
    {
        using var _ = MonitorHelper.TrackPerformance("SCE.Releaser.Execute");

        // Executes the prepared script with vault scripting, CAD file processing and the
        // promote-revision proxy bypassed, passing no callback or context, and unwraps the async
        // result through GetResult.
        var scriptResult = IEDM_AsyncScriptResultHelper.GetResult(
            IEDMS_VaultHelper.ExecuteScript(
            libraryComponent.Vault,
            "Component Release",
            script,
            new TEDMS_VaultFlagSet
            {
                TEDMS_VaultFlag.TEDMS_VaultFlag_BypassScripting,
                TEDMS_VaultFlag.TEDMS_VaultFlag_BypassCadFileProcessing,
                TEDMS_VaultFlag.TEDMS_VaultFlag_BypassPromoteRevisionProxy
            },
            (IEDM_AsyncCallback)null,
            (IEDM_AsyncContext)null));

        HandleResultErrors(scriptResult);
    }

    /// <summary>
    /// A null result is treated as success. Only an explicit failure raises a VaultException
    /// carrying the formatted errors, which Run then routes to HandleVaultException.
    /// </summary>
    private void HandleResultErrors(IEDM_ScriptResult scriptResult)
    {
        if (scriptResult == null)
            return;

        if (!scriptResult.GetSuccess())
            throw VaultExceptionFactory.Create($"Release operation failed: {ScriptResultTextFormatter.ErrorsToString(scriptResult)}", scriptResult, log);
    }

    /// <summary>
    /// Uses the part-choices client when the vault supports PCL control and the vault's part
    /// catalog service otherwise; both report failure through the out message.
    /// </summary>
    private bool TryModifyPartChoices(PartChoice2List partChoices, out string errorMessage)
    {
        if (pclControlSupport)
        {
            return EDP.Utils.TryModifyPartChoices(EDP.Utils.GetPartChoicesClient(""), partChoices, out errorMessage);
        }

        return PartCatalogHelper.TryModifyPartChoices(VaultHelper.GetPartCatalogService(libraryComponent.Vault), partChoices, out errorMessage);
    }

    /// <summary>
    /// Builds one batch: deletions first, then additions. Deletions are added only for a component
    /// that already has a revision and only outside full control mode, because full mode re-sends
    /// the whole current list. An empty batch is skipped, except in full control mode, where a
    /// dummy entry is sent instead.
    /// </summary>
    private void ReleasePartChoices()
    {
        using var _ = MonitorHelper.TrackPerformance("SCE.Releaser.ReleasePartChoices");

        var list = new PartChoice2List();

        if (libraryComponent.HasRevision && !fullPclControlMode)
            FillPartChoiceListToRemove(list);

        FillPartChoiceListToAdd(list);

        if (list.GetCount() == 0)
        {
            if (fullPclControlMode)
                AddDummyPartChoice(list);
            else
                return;
        }

        // A modification failure is shown in a dialog and does not make Run return false.
        if (!TryModifyPartChoices(list, out var errorMessage))
            dialogsService.ShowError(errorMessage);
    }

    private void OpenAffectedComponents()
    {
        using var _ = MonitorHelper.TrackPerformance("SCE.Releaser.OpenAffectedComponents");

        // Only replacements queued in ReplaceInfoList are passed on. An entry the collector is
        // still holding back is not included.
        if (affectedComponentsCollector.ReplaceInfoList.GetCount() > 0)
            interactionService.DownloadWithReplacementComponentLinks(libraryComponent.Vault, affectedComponentsCollector.ReplaceInfoList);
    }

    /// <summary>
    /// With PCL control, asks the part-choices client for this one component with no part-source
    /// filter and returns its list, error message and success flag. Otherwise it delegates to the
    /// part catalog helper.
    /// </summary>
    private bool TryGetPartChoices(string itemGuid, out IEnumerable<IPartChoice2> partChoices, out string errorMessage)
    {
        if (pclControlSupport)
        {
            var list = new PartChoiceComponentIDList();
            list.Add(new PartChoiceComponentID(itemGuid, null));
            var result = IPartChoicesClientHelper.GetPartChoicesByMultipleComponents(EDP.Utils.GetPartChoicesClient(""), list, (IPartSourceList)null);
            partChoices = PartCatalogHelper.AsEnumerable<IPartChoice2>(IPartChoice2ExtListResultHelper.GetPartChoiceList(result));
            errorMessage = result.GetErrorMessage();
            return result.GetIsSuccess();
        }

        return PartCatalogHelper.TryGetPartChoices(VaultHelper.GetPartCatalogService(libraryComponent.Vault), itemGuid, out partChoices, out errorMessage);
    }

    /// <summary>
    /// Returns null rather than an empty list when there is no sub-choice list;
    /// AddPartChoiceToRemove treats null as having no children.
    /// </summary>
    private IEnumerable<string> GetSubPartChoiceGuidList(ISubPartChoiceDataList subPartChoiceDataList)
    {
        if (subPartChoiceDataList == null)
            return null;

        var result = new List<string>();

        for (int i = 0; i < subPartChoiceDataList.Count(); i++)
        {
            var subPartChoiceData = ISubPartChoiceDataListHelper.Get(subPartChoiceDataList, i);
            result.Add(subPartChoiceData.GetGUID());
        }

        return result;
    }

    /// <summary>
    /// Adds a delete record that carries only the GUIDs, then recurses for each sub part choice
    /// with null children, so nesting is followed one level deep. Null or empty GUIDs are skipped.
    /// </summary>
    private void AddPartChoiceToRemove(string partChoiceGuid, IEnumerable<string> subPartChoiceGuidList, string componentGuid, PartChoice2List list)
    {
        if (string.IsNullOrEmpty(partChoiceGuid))
            return;

        var deletedPartChoice = new PartChoice4(partChoiceGuid, componentGuid, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, 0, NotSetPartChoiceType, TActionPartChoice.TActionPartChoice_Delete);

        list.Add(deletedPartChoice);

        if (subPartChoiceGuidList != null)
        {
            foreach (var subPartChoiceGuid in subPartChoiceGuidList)
            {
                AddPartChoiceToRemove(subPartChoiceGuid, null, componentGuid, list);
            }
        }
    }

    private class ValidationException : Exception
    {
        public ValidationException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// When the original part-choice list is loaded, the deletions are the originals no longer
    /// present in the current list, matched by unique key and rank. Otherwise every part choice
    /// currently saved on the server for the component is deleted. If that lookup fails, an error
    /// is shown and the list is left unchanged.
    /// </summary>
    private void FillPartChoiceListToRemove(PartChoice2List list)
    {
        if (libraryComponent.Component.GetOriginalPartChoiceListLoaded())
        {
            foreach (var deletedPartChoice in GetMissingPartChoiceDataList(OriginalPartChoiceDatas.ToList(), PartChoiceDatas.ToList()))
            {
                var subPartChoiceGuidList = GetSubPartChoiceGuidList(IPartChoiceDataHelper.GetSubPartChoiceDatas(deletedPartChoice));
                AddPartChoiceToRemove(deletedPartChoice.GetGUID(), subPartChoiceGuidList, componentGuid, list);
            }
        }
        else
        {
            if (TryGetPartChoices(componentGuid, out var savedPartChoices, out var errorMessage))
            {
                foreach (var savedPartChoice in savedPartChoices)
                {
                    // Sub part choices are read only from the IPartChoice5 shape; any other shape
                    // contributes no children.
                    var savedPartChoice5 = savedPartChoice as IPartChoice5;
                    var subPartChoiceList = savedPartChoice5 == null ? null : IPartChoice5Helper.GetSubPartChoiceList(savedPartChoice5);
                    var subPartChoiceGuidList = subPartChoiceList == null ? null : PartCatalogHelper.AsEnumerable<IPartChoice2>(subPartChoiceList).Select(i => i.GetGUID());
                    AddPartChoiceToRemove(savedPartChoice.GetGUID(), subPartChoiceGuidList, componentGuid, list);
                }
            }
            else
            {
                dialogsService.ShowError(errorMessage);
            }
        }
    }

    /// <summary>
    /// Both properties re-read the lists from the component definition on every access.
    /// </summary>
    private IEnumerable<IPartChoiceData> PartChoiceDatas => PartCatalogHelper.AsEnumerable<IPartChoiceData>(IComponentDefinitionHelper.GetPartChoiceDatas(libraryComponent.Component));

    private IEnumerable<IPartChoiceData> OriginalPartChoiceDatas => PartCatalogHelper.AsEnumerable<IPartChoiceData>(IComponentDefinitionHelper.GetOriginalPartChoiceDatas(libraryComponent.Component));

    /// <summary>
    /// Stays null while componentItemRevision is unset.
    /// </summary>
    private string ItemRevisionGuid => componentItemRevision?.GetGUID();

    private void FillPartChoiceListToAdd(PartChoice2List list)
    {
        // In full control mode, or when the originals are not loaded, every current part choice is
        // added. Otherwise only those absent from the originals are added: with originals {A rank
        // 1} and current {A rank 1, B rank 2}, only B is added.
        var partChoiceList = fullPclControlMode || !libraryComponent.Component.GetOriginalPartChoiceListLoaded()
            ? PartChoiceDatas.ToList()
            : GetMissingPartChoiceDataList(PartChoiceDatas.ToList(), OriginalPartChoiceDatas.ToList());

        var addedParts = new HashSet<string>();

        foreach (var partChoice in partChoiceList)
        {
            var uniqueKey = PartCatalogHelper.CalculatePartUniqueKey(partChoice);

            // HashSet.Add returns false for a repeated key, so only the first occurrence of each
            // part is sent. Here the key alone decides, compared case-sensitively and without
            // rank.
            if (!addedParts.Add(uniqueKey)) //part is duplicated
                continue;

            var partSourceGuid = partChoice.GetPartSourceGUID();

            if (string.IsNullOrEmpty(partSourceGuid) && partChoice.GetPartChoiceType() == OnlinePartChoiceType)
                partSourceGuid = OnlinePartSourceGuid;

            // Each added choice gets a fresh GUID and is tied to both the component GUID and the
            // released revision GUID.
            var newPartChoice = new PartChoice5(Guid.NewGuid().ToString(), componentGuid, ItemRevisionGuid, string.Empty, partSourceGuid, partChoice.GetPartID(), partChoice.GetMPN(), partChoice.GetManufacturerName(), partChoice.GetDescription(), partChoice.GetRank(), partChoice.GetPartChoiceType(), TActionPartChoice.TActionPartChoice_Add);
            list.Add(newPartChoice);
        }
    }

    private void AddDummyPartChoice(PartChoice2List list)
    {
        // The dummy has empty fields, a fresh GUID and the default action value rather than Add or
        // Delete.
        var dummyPartChoice = new PartChoice5(Guid.NewGuid().ToString(), componentGuid, ItemRevisionGuid, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, 0, NotSetPartChoiceType, default(TActionPartChoice));
        list.Add(dummyPartChoice);
    }

    /// <summary>
    /// Two entries match when their unique keys are equal ignoring case and their ranks are equal.
    /// The same part at a different rank counts as a different entry.
    /// </summary>
    private bool ListContainsPartChoiceData(IPartChoiceData partChoiceData, List<IPartChoiceData> partChoiceDataList)
    {
        var uniqueKey = PartCatalogHelper.CalculatePartUniqueKey(partChoiceData);

        foreach (var part in partChoiceDataList)
        {
            var uniqueKeyOfList = PartCatalogHelper.CalculatePartUniqueKey(part);

            if (string.Equals(uniqueKeyOfList, uniqueKey, System.StringComparison.OrdinalIgnoreCase) && partChoiceData.GetRank() == part.GetRank())
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Returns the entries of listToCheck that have no match in baseList, in their original order.
    /// The nested scan recomputes the base entries' keys for every checked entry.
    /// </summary>
    List<IPartChoiceData> GetMissingPartChoiceDataList(List<IPartChoiceData> listToCheck, List<IPartChoiceData> baseList)
    {
        var result = new List<IPartChoiceData>();

        foreach (var partChoice in listToCheck)
        {
            if (!ListContainsPartChoiceData(partChoice, baseList))
                result.Add(partChoice);
        }

        return result;
    }
}
