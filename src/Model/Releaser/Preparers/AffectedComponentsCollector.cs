/*
 * Collects component-revision link replacements produced while a release is prepared. When the
 * vault supports UpdateModelToLatestSupport, the first revision added is recorded in
 * ModelRevisionGuids and its replacement info is held back. Later additions go to ReplaceInfoList.
 * The first of these also appends the held-back info after itself, so that entry then reaches
 * ReplaceInfoList as well.
 */
using System.Collections.Generic;
using DXP;
using SingleComponentEditor.Infrastructure.Interfaces;

namespace SingleComponentEditor.Model.Releaser.Preparers;

class AffectedComponentsCollector
{
    private readonly IEDMS_Vault vault;
    private readonly IReleaseInteractionService interactionService;
    private ComponentLib.IReplaceComponentRevisionLinkInfo firstItemReplaceInfo;

    public IInterfaceList ReplaceInfoList { get; }
    public List<string> ModelRevisionGuids { get; } = new();

    public AffectedComponentsCollector(IEDMS_Vault vault, IReleaseInteractionService interactionService)
    {
        this.vault = vault;
        this.interactionService = interactionService;
        this.ReplaceInfoList = IEDMS_VaultHelper.CreateInterfaceList(vault);
    }

    public void Add(string oldRevisionGuid, IULB_ItemRevision newRevision, IInterfaceList componentRevisionsToUpdate)
    {
        // Only the first Add can take this branch, because it records a GUID and
        // CanAddToUpdateOnServer requires the GUID list to be empty.
        if (CanAddToUpdateOnServer)
        {
            ModelRevisionGuids.Add(newRevision.GetGUID());
            firstItemReplaceInfo = interactionService.CreateReplaceComponentRevisionLinkInfo(oldRevisionGuid, newRevision, componentRevisionsToUpdate);
        }
        else
        {
            var replaceInfo = interactionService.CreateReplaceComponentRevisionLinkInfo(oldRevisionGuid, newRevision, componentRevisionsToUpdate);
            ReplaceInfoList.Add(replaceInfo);

            /*since servers from version 24.0 we cannot change ReplacedRevisionGUID for IComponentTemplateRevisionHistory objects,
            so we should add row with UpdateModelToLatestSupport and UpdateLinks in row for update this ReplacedRevisionGUID*/
            if (firstItemReplaceInfo != null)
            {
                this.ReplaceInfoList.Add(firstItemReplaceInfo);
                firstItemReplaceInfo = null;
            }
        }
    }

    /// <summary>
    /// Becomes false for good once one GUID has been recorded, since nothing here removes GUIDs.
    /// </summary>
    private bool CanAddToUpdateOnServer => vault.IsFeatureSupported("UpdateModelToLatestSupport") && ModelRevisionGuids.Count < 1;
}
