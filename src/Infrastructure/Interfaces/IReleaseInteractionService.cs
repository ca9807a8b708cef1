/*
 * Host-side steps that the releaser hands off: building and downloading with replacement component
 * revision links, preparing a release script, and the two release-notes dialogs, one shown through
 * a preparer worker for a single component.
 */
using ComponentLib;
using DXP;
using SingleComponentEditor.Model.Releaser;
using SingleComponentEditor.Model.Releaser.Preparers;

namespace SingleComponentEditor.Infrastructure.Interfaces;

internal interface IReleaseInteractionService
{
    IReplaceComponentRevisionLinkInfo CreateReplaceComponentRevisionLinkInfo(string oldRevisionGUID, IULB_ItemRevision newRevision, IInterfaceList items);
    bool DownloadWithReplacementComponentLinks(IEDMS_Vault argVault, IInterfaceList argReplaceInfoList);
    bool PrepareScriptByReleaseManager(IScriptDirective directive, string documentPath, string documentKind, IEDM_Script script, out string errMsg);
    ComponentReleaseNotesDialogResult ShowComponentReleaseNotesDialog(PreparerAsyncWorker worker, IReleasableComponent component);
    /// <summary>
    /// The revision is passed by ref, so the dialog can hand back a different revision object than
    /// the one it was given.
    /// </summary>
    ReleaseNotesDialogResult ShowReleaseNotesDialog(ref IULB_ItemRevision revision, string skipItemGUID, string vaultGuid);
}
