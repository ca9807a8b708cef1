/*
 * Adds a new revision of an existing model item to the release script when the chosen model was
 * modified. PrepareScript first checks that the model lives in the component's vault and that its
 * item exists. It then builds a revision descended from the model's current revision. If the model
 * is used elsewhere, the revision gets a generated HRID and release notes from a dialog, and any
 * revisions the user chooses to update go to the affected-components collector. Finally it
 * snapshots the model, hands an Add directive to the release manager and, on success, points the
 * model choice at the new revision.
 */
using System;
using DXP;
using SingleComponentEditor.Infrastructure.Exceptions;
using SingleComponentEditor.Infrastructure.Helpers;
using SingleComponentEditor.Infrastructure.Interfaces;
using SingleComponentEditor.Model.ModelChoices;
using System.Windows.Threading;

namespace SingleComponentEditor.Model.Releaser.Preparers
{
    internal class ModelRevisionPreparer : ModelPreparerBase
    {
        /// <summary>
        /// Receives the old model revision GUID, the new revision and the revisions the user chose
        /// to update.
        /// </summary>
        private readonly AffectedComponentsCollector affectedComponentsCollector;
        private readonly IHridGeneratorService hridGeneratorService;

        public ModelRevisionPreparer(IModelChoiceModel modelChoice,  AffectedComponentsCollector affectedComponentsCollector, ISingleComponentLibrary component, ILifeCycleDefinitionManager lifeCycleDefinitionManager,
            IRevisionNamingSchemeManager revisionNamingSchemeManager, ISnapshotManager snapshotManager,
            IReleaseInteractionService interactionService, Dispatcher dispatcher, IHridGeneratorService hridGeneratorService)
            : base(modelChoice, component, lifeCycleDefinitionManager, revisionNamingSchemeManager, snapshotManager,
                interactionService, dispatcher)
        {
            this.affectedComponentsCollector = affectedComponentsCollector;
            this.hridGeneratorService = hridGeneratorService;
        }

        public override void PrepareScript(IEDM_Script script)
        {
            // An unmodified model adds nothing to the script.
            if (!ModelChoice.ModelModified)
            {
                return;
            }

            if (ModelChoice.VaultGuid != Component.VaultGuid)
            {
                throw new InvalidOperationException("model is linked with another Vault " + ModelChoice.VaultGuid);
            }

            if (!VaultHelper.TryGetItemByGuid(Component.Vault, ModelChoice.ItemGuid, true, out IULB_Item item))
            {
                throw new ItemNotFoundException("item " + ModelChoice.ItemGuid +
                                                " has a released state but is not found in Vault");
            }

            IULB_ItemRevision itemRevision = IEDMS_VaultHelper.CreateItemRevision(Component.Vault);
            itemRevision.SetItemGUID(item.GetGUID());
            itemRevision.SetAncestorRevisionGUID(ModelChoice.RevisionGuid);
            // The content type follows the model kind, and the ancestor link ties the new revision
            // to the model's current one.
            itemRevision.SetContentTypeGUID(ModelHelper.GetModelHelper(ModelChoice.ModelKind).ContentTypeGuid);

            // Generated up front so that the collector and the directive see the same GUID.
            string revisionGuid = Guid.NewGuid().ToString();

            itemRevision.SetName(ModelChoice.ModelName);
            itemRevision.SetDescription(ModelChoice.Description);

            string releaseNotes = string.Empty;
            // Only a model with where-used entries gets a generated HRID and the release notes
            // dialog; otherwise the release notes stay empty.
            if (ModelChoice.GetWhereUsedCount() > 0)
            {
                var nextRevisionHrid = GenerateRevisionHridForReleasedModel(ModelChoice.ItemGuid);
                itemRevision.SetHRID(nextRevisionHrid);
                var editedComponentGuid = Component.IsAssigned ? Component.ItemGuid : string.Empty;
                // The dialog takes the revision by ref and may edit it, so its name and
                // description are copied back to the model choice afterwards.
                var dialogResult = InteractionService.ShowReleaseNotesDialog(ref itemRevision,
                    editedComponentGuid, Component.VaultGuid);
                releaseNotes = dialogResult.ReleaseNotes;
                if (dialogResult.RevisionsToUpdate != null)
                {
                    itemRevision.SetGUID(revisionGuid);
                    affectedComponentsCollector.Add(ModelChoice.RevisionGuid, itemRevision,
                        dialogResult.RevisionsToUpdate);
                }

                ModelChoice.ModelName = itemRevision.GetName();
                ModelChoice.Description = itemRevision.GetDescription();
            }

            // Set again because the revision object returned by the dialog may differ from the one
            // given the GUID above.
            itemRevision.SetGUID(revisionGuid);
            var directive = new ScriptDirective(Component.Vault)
            {
                Action = TScriptAction.eScriptAction_Add,
                Item = item,
                Revision = itemRevision,
                ReleaseNotes = releaseNotes,
            };
            var modelSnapshotPath = MakeModelSnapshot();
            if (!InteractionService.PrepareScriptByReleaseManager(directive, modelSnapshotPath, ModelChoice.DocumentKind, script,
                out string errorMessage))
            {
                throw new ReleaseOperationException(errorMessage);
            }

            // Updated only after the release manager succeeds; if an exception is thrown, the
            // model stays on its old revision.
            ModelChoice.RevisionGuid = itemRevision.GetGUID();
        }

        private string GenerateRevisionHridForReleasedModel(string itemGuid)
        {
            var lastRevision = IEDMS_VaultHelper.GetLastItemRevision(Component.Vault, itemGuid);
            if (lastRevision == null)
            {
                // A released model must have a last revision from which to derive the next HRID.
                throw new ItemNotFoundException("Cannot find last revision of item " + itemGuid + ".");
            }

            return hridGeneratorService.GenerateRevisionHridForReleasedItem(lastRevision, itemGuid, Component.Vault);
        }
    }
}
