/*
 * Carries out the release workflow's host and UI calls: resolving the component library manager,
 * replacing revision links, preparing release scripts, and showing the two release-notes dialogs.
 * Both dialog methods signal cancellation by throwing OperationCanceledException and otherwise
 * return the entered data.
 */
using ComponentLib;
using DXP;
using SingleComponentEditor.Infrastructure.Interfaces;
using SingleComponentEditor.Model.Releaser;
using SingleComponentEditor.Model.Releaser.Preparers;
using SingleComponentEditor.ViewModel;
using SingleComponentEditor.WpfView;
using System;

#nullable disable

namespace SingleComponentEditor.Infrastructure.Services
{
    class ReleaseInteractionService : IReleaseInteractionService
    {
        /// <summary>
        /// Looked up from the host on every access rather than cached, and throws
        /// InvalidOperationException if the module is missing or does not implement the interface.
        /// </summary>
        private static IComponentLibraryManager LibraryManager
        {
            get
            {
                return GlobalVars.Client.GetServerModuleByName("UnifiedComponent") as IComponentLibraryManager ?? throw new InvalidOperationException("Cannot get Component Library Manager");
            }
        }

        public IReplaceComponentRevisionLinkInfo CreateReplaceComponentRevisionLinkInfo(
          string oldRevisionGUID,
          IULB_ItemRevision newRevision,
          IInterfaceList items)
        {
            return IComponentLibraryManagerHelper.CreateReplaceComponentRevisionLinkInfo(LibraryManager, oldRevisionGUID, newRevision, items);
        }

        public bool DownloadWithReplacementComponentLinks(IEDMS_Vault argVault, IInterfaceList argReplaceInfoList)
        {
            return LibraryManager.DownloadWithReplacementComponentLinks(argVault, argReplaceInfoList);
        }

        public bool PrepareScriptByReleaseManager(IScriptDirective directive, string documentPath, string documentKind, IEDM_Script script, out string errMsg)
        {
            return GlobalVars.EDesignData.GetState_ReleaseManager().PrepareScript(directive, documentPath, documentKind, script, out errMsg);
        }

        public ComponentReleaseNotesDialogResult ShowComponentReleaseNotesDialog(
          PreparerAsyncWorker worker,
          IReleasableComponent component)
        {
            ReleaseNotesDialog releaseNotesDialog = new ReleaseNotesDialog();
            ReleaseNotesViewModel viewModel = new ReleaseNotesViewModel(worker, component.Id);
            releaseNotesDialog.DataContext = viewModel;
            // ShowDialog returns a nullable bool, and both null and false count as cancel. Name
            // and description are trimmed, while the release notes pass through unchanged.
            return releaseNotesDialog.ShowDialog().GetValueOrDefault() ? new ComponentReleaseNotesDialogResult()
            {
                ReleaseNotes = viewModel.ReleaseNotes,
                ComponentName = viewModel.ComponentName?.Trim(),
                Description = viewModel.Description?.Trim(),
                AdvancedOpen = viewModel.AdvancedOpen,
                KeepLifecycleState = viewModel.KeepLifecycleState
            } : throw new OperationCanceledException();
        }

        public ReleaseNotesDialogResult ShowReleaseNotesDialog(
          ref IULB_ItemRevision revision,
          string skipItemGUID,
          string vaultGuid)
        {
            // Parameters travel as one string edited by the Utils helpers: the vault GUID and a
            // flag that forbids revision changes go in, and the release note comes back out under
            // ReleaseNote.
            string parameters = string.Empty;
            Utils.SetParamterValue(ref parameters, "VaultGUID", vaultGuid);
            Utils.SetParamterValue(ref parameters, "CanChangeRevision", "False");
            bool isCancelled;
            ADStrings skipItemGuids = new ADStrings();
            // An empty skip GUID leaves the skip list empty instead of adding a blank entry.
            if (!string.IsNullOrEmpty(skipItemGUID))
                skipItemGuids.Add(skipItemGUID);
            IInterfaceList revisionsToUpdate;
            // The prepared revision replaces the caller's through ref; a null result is taken as
            // the user cancelling.
            revision = GlobalVars.EDesignData.PrepareRevisionForReleaseExt(revision, ref parameters, (IStrings)skipItemGuids, out isCancelled, out revisionsToUpdate);
            if (revision == null)
                throw new OperationCanceledException();
            string releaseNotes = string.Empty;
            // releaseNotes starts empty and is filled from the parameters string returned by the
            // prepare call.
            Utils.GetParamterValue(parameters, "ReleaseNote", ref releaseNotes);
            return new ReleaseNotesDialogResult()
            {
                ReleaseNotes = releaseNotes,
                RevisionsToUpdate = revisionsToUpdate
            };
        }
    }
}
