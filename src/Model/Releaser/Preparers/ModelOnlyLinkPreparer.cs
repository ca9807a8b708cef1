/*
 * For a model that is already in the vault, nothing is added to the script. The component preparer
 * still calls CreateItemRevisionLink on it to link the component revision to the existing model.
 */
using System.Windows.Threading;
using SingleComponentEditor.Model.ModelChoices;

namespace SingleComponentEditor.Model.Releaser.Preparers
{
	internal class ModelOnlyLinkPreparer : ModelPreparerBase
	{
		public ModelOnlyLinkPreparer(IModelChoiceModel modelChoice, Infrastructure.Interfaces.ISingleComponentLibrary component,
			Infrastructure.Interfaces.ILifeCycleDefinitionManager lifeCycleDefinitionManager,
			Infrastructure.Interfaces.IRevisionNamingSchemeManager revisionNamingSchemeManager, ISnapshotManager snapshotManager,
			Infrastructure.Interfaces.IReleaseInteractionService interactionService, Dispatcher dispatcher)
			: base(modelChoice, component, lifeCycleDefinitionManager, revisionNamingSchemeManager, snapshotManager, interactionService,
				dispatcher)
		{
		}

		public override void PrepareScript(DXP.IEDM_Script script)
		{
		}
	}
}
