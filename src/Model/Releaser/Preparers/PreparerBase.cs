/*
 * Common base for release preparers, each of which adds its own steps to a vault release script
 * through PrepareScript. It gives subclasses the component, the lifecycle and naming-scheme
 * managers, the interaction service and the dispatcher. It also offers two helpers. One creates a
 * new vault item and first revision for a model and has the release manager copy the model file
 * into the script. The other adds an acquisition pointer to the script.
 */
using System;
using System.Collections.Generic;
using DXP;
using SingleComponentEditor.Infrastructure.Exceptions;
using SingleComponentEditor.Infrastructure.Helpers;
using SingleComponentEditor.Infrastructure.Interfaces;
using SingleComponentEditor.Infrastructure.Managers;
using SingleComponentEditor.Model.ModelChoices;
using System.Windows.Threading;

namespace SingleComponentEditor.Model.Releaser.Preparers
{
    internal abstract class PreparerBase
    {
        protected readonly ISingleComponentLibrary Component;
        protected readonly ILifeCycleDefinitionManager LifeCycleDefinitionManager;
        protected readonly IRevisionNamingSchemeManager RevisionNamingSchemeManager;
        protected readonly IReleaseInteractionService InteractionService;
        protected readonly Dispatcher Dispatcher;

        public abstract void PrepareScript(IEDM_Script script);

        public PreparerBase(ISingleComponentLibrary component, ILifeCycleDefinitionManager lifeCycleDefinitionManager,
            IRevisionNamingSchemeManager revisionNamingSchemeManager, IReleaseInteractionService interactionService,
            Dispatcher dispatcher)
        {
            Component = component;
            LifeCycleDefinitionManager = lifeCycleDefinitionManager;
            RevisionNamingSchemeManager = revisionNamingSchemeManager;
            InteractionService = interactionService;
            Dispatcher = dispatcher;
        }

        /// <summary>
        /// When snapshotPath is given, it replaces model.AltPath as the file handed to the release
        /// manager.
        /// </summary>
        protected IULB_ItemRevision PrepareModelItemScript(IEDM_Script script, IModelChoiceModelBase model,
            IULB_Folder folder, string snapshotPath = null,
            IDictionary<string, ItemHridGenerator> modelKindToItemHridGenerator = null)
        {
            var item = IEDMS_VaultHelper.CreateItem(Component.Vault);
            item.SetGUID(Guid.NewGuid().ToString());
            item.SetFolderGUID(folder.GetGUID());

            string contentTypeGuid = ModelHelper.GetModelHelper(model.ModelKind).ContentTypeGuid;
            item.SetContentTypeGUID(contentTypeGuid);

            // A caller preparing several models can pass one generator per model kind, so that
            // HRID reservations for that kind come from the same generator. Otherwise a new
            // generator is created for this item's folder and content type.
            var hridGenerator = modelKindToItemHridGenerator != null && modelKindToItemHridGenerator.ContainsKey(model.ModelKind)
                ? modelKindToItemHridGenerator[model.ModelKind]
                : new ItemHridGenerator(Component.Vault, contentTypeGuid, folder);

            item.SetHRID(hridGenerator.GetNextReservedHrid());

            // The lifecycle definition and naming scheme are picked by the model's content type;
            // if either is missing, a plain Exception is thrown before anything is added to the
            // script.
            if (!LifeCycleDefinitionManager.TryGetDefinitionByContentType(contentTypeGuid, out var lifecycleDefinition))
            {
                throw new Exception("lifecycle definition for content type " + contentTypeGuid + " is not set");
            }

            item.SetLifeCycleDefinitionGUID(lifecycleDefinition.GetGUID());

            if (!RevisionNamingSchemeManager.TryGetSchemeByContentType(contentTypeGuid, out var revisionNamingScheme))
            {
                throw new Exception("revision naming scheme for content type " + contentTypeGuid + " is not set");
            }

            item.SetRevisionNamingSchemeGUID(revisionNamingScheme.GetGUID());

            var itemRevision = DXP.IEDMS_VaultHelper.CreateItemRevision(Component.Vault);
            itemRevision.SetGUID(Guid.NewGuid().ToString());
            itemRevision.SetItemGUID(item.GetGUID());

            // Only a ModelChoiceModel supplies a description; other models leave it unset.
            if (model is ModelChoiceModel modelChoiceModel)
            {
                itemRevision.SetDescription(modelChoiceModel.Description);
            }

            var directive = new ScriptDirective(Component.Vault)
            {
                Action = TScriptAction.eScriptAction_Copy,
                Item = item,
                Revision = itemRevision,
            };
            // A Copy directive creates the new item, and a failure throws
            // ReleaseOperationException carrying the release manager's message.
            if (!InteractionService.PrepareScriptByReleaseManager(directive, snapshotPath ?? model.AltPath,
                model.DocumentKind, script, out var errorMessage))
            {
                throw new ReleaseOperationException("Cannot prepare script: " + errorMessage);
            }

            // The returned revision carries the new item's GUID, so callers can link to it.
            return itemRevision;
        }

        protected void AddAcquisitionPointer(IEDMS_Vault vault, string targetGuid, string sourceGuid, string sourceVaultGuid, int objectType, IEDM_Script script)
        {
            // The pointer uses targetGuid as both its GUID and HRID, and it is created in the
            // vault passed in, which need not be Component.Vault.
            var acquisition = DXP.IEDMS_VaultHelper.CreateAcquisitionPointer(vault);
            acquisition.SetGUID(targetGuid);
            acquisition.SetHRID(targetGuid);
            acquisition.SetSourceGUID(sourceGuid);
            acquisition.SetSourceVaultGUID(sourceVaultGuid);
            acquisition.SetObjectType(objectType);
            script.AddAcquisitionPointer(acquisition);
        }
    }
}
