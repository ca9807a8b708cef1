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
            return LibraryManager.DownloadWithReplacementComponentLinks((object)argVault, (object)argReplaceInfoList);
        }

        public bool PrepareScriptByReleaseManager(IScriptDirective directive, string documentPath, string documentKind, IEDM_Script script, out string errMsg)
        {
            return GlobalVars.EDesignData.GetState_ReleaseManager().PrepareScript((object)directive, documentPath, documentKind, (object)script, out errMsg);
        }

        public ComponentReleaseNotesDialogResult ShowComponentReleaseNotesDialog(
          PreparerAsyncWorker worker,
          IReleasableComponent component)
        {
            ReleaseNotesDialog releaseNotesDialog = new ReleaseNotesDialog();
            ReleaseNotesViewModel viewModel = new ReleaseNotesViewModel(worker, component.Id);
            releaseNotesDialog.DataContext = (object)viewModel;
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
            string ParamList = string.Empty;
            Utils.SetParamterValue(ref ParamList, "VaultGUID", vaultGuid);
            Utils.SetParamterValue(ref ParamList, "CanChangeRevision", "False");
            bool oCancel;
            ADStrings Errors = new ADStrings();
            if (!string.IsNullOrEmpty(skipItemGUID))
                Errors.Add(skipItemGUID);
            IInterfaceList Revisions;
            revision = GlobalVars.EDesignData.PrepareRevisionForReleaseExt(revision, ref ParamList, (IStrings)Errors, out oCancel, out Revisions);
            if (revision == null)
                throw new OperationCanceledException();
            string Output1 = string.Empty;
            Utils.GetParamterValue(ParamList, "ReleaseNote", ref Output1);
            return new ReleaseNotesDialogResult()
            {
                ReleaseNotes = Output1,
                RevisionsToUpdate = Revisions
            };
        }
    }
}
