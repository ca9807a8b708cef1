/*
 * Releases a never-released model as a new vault item. It snapshots the model, then scripts the
 * item and revision in the given folder using the per-kind HRID generators, whose HRIDs the
 * component preparer reserved beforehand. When the model has source information, acquisition
 * pointers are added. The new revision GUID is stored on the model choice.
 */
using SingleComponentEditor.Infrastructure.Managers;
using SingleComponentEditor.Model.ModelChoices;
using System.Collections.Generic;
using System.Windows.Threading;

namespace SingleComponentEditor.Model.Releaser.Preparers
{
	internal class ModelItemPreparer : ModelPreparerBase
	{
		private readonly DXP.IULB_Folder folder;
		private readonly IDictionary<string, ItemHridGenerator> modelKindToItemHridGenerator;

		public ModelItemPreparer(IModelChoiceModel modelChoice, DXP.IULB_Folder folder, Infrastructure.Interfaces.ISingleComponentLibrary component,
			Infrastructure.Interfaces.ILifeCycleDefinitionManager lifeCycleDefinitionManager,
			Infrastructure.Interfaces.IRevisionNamingSchemeManager revisionNamingSchemeManager, ISnapshotManager snapshotManager,
			Infrastructure.Interfaces.IReleaseInteractionService interactionService, Dispatcher dispatcher, IDictionary<string, ItemHridGenerator> modelKindToItemHridGenerator)
			: base(modelChoice, component, lifeCycleDefinitionManager, revisionNamingSchemeManager, snapshotManager, interactionService,
				dispatcher)
		{
			this.folder = folder;
			this.modelKindToItemHridGenerator = modelKindToItemHridGenerator;
		}

		private void CheckAddAcquisitionPointers(DXP.IEDM_Script script, DXP.IULB_ItemRevision itemRevision)
		{
			// Pointers are added only when all three source GUIDs are present. One goes from the
			// new item to the source item, and one from the new revision to the source revision.
			if (string.IsNullOrEmpty(ModelChoice.SourceVaultGUID) ||
				string.IsNullOrEmpty(ModelChoice.SourceItemGUID) ||
				string.IsNullOrEmpty(ModelChoice.SourceRevisionGUID))
			{
				return;
			}

			AddAcquisitionPointer(Component.Vault, itemRevision.GetItemGUID(), ModelChoice.SourceItemGUID, ModelChoice.SourceVaultGUID,
				0,
				script);
			AddAcquisitionPointer(Component.Vault, itemRevision.GetGUID(), ModelChoice.SourceRevisionGUID, ModelChoice.SourceVaultGUID,
				1,
				script);
		}

		public override void PrepareScript(DXP.IEDM_Script script)
		{
			var modelSnapshotPath = MakeModelSnapshot();

			var itemRevision = PrepareModelItemScript(script, ModelChoice, folder, modelSnapshotPath, modelKindToItemHridGenerator);

			CheckAddAcquisitionPointers(script, itemRevision);

			// Stored on the model choice so that the revision link built afterwards can refer to
			// it.
			ModelChoice.RevisionGuid = itemRevision.GetGUID();
		}
	}
}
