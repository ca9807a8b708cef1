/*
 * Shared base for preparers that release a chosen model for a component. It links a component
 * revision to the model's revision within the component's vault, attaching footprint and pin-map
 * data for PCB and simulation models. Before release it snapshots the model file together with the
 * dependent files it references by relative path.
 */
using System.IO;
using System.Windows.Threading;
using DXP;
using Newtonsoft.Json;
using SingleComponentEditor.Infrastructure.Helpers;
using SingleComponentEditor.Infrastructure.Interfaces;
using SingleComponentEditor.Model.ModelChoices;

namespace SingleComponentEditor.Model.Releaser.Preparers
{
    internal abstract class ModelPreparerBase : PreparerBase
    {
        protected readonly IModelChoiceModel ModelChoice;
        protected readonly ISnapshotManager SnapshotManager;

        public ModelPreparerBase(IModelChoiceModel modelChoice, ISingleComponentLibrary component,
            ILifeCycleDefinitionManager lifeCycleDefinitionManager,
            IRevisionNamingSchemeManager revisionNamingSchemeManager, ISnapshotManager snapshotManager,
            IReleaseInteractionService interactionService, Dispatcher dispatcher) : base(component,
            lifeCycleDefinitionManager, revisionNamingSchemeManager, interactionService, dispatcher)
        {
            ModelChoice = modelChoice;
            SnapshotManager = snapshotManager;
        }

        /// <summary>
        /// footprintIndex is a running counter shared across calls, and only PCBLIB links use and
        /// advance it. For example, starting at 0, two PCBLIB models get indices 0 and 1 and leave
        /// the counter at 2, while a SIM model always records 0 and does not advance it.
        /// </summary>
        public IULB_ItemRevisionLink CreateItemRevisionLink(IULB_ItemRevision componentRevision, ref int footprintIndex)
        {
            IULB_ItemRevisionLink itemRevisionLink = IEDMS_VaultHelper.CreateItemRevisionLink(Component.Vault);

            itemRevisionLink.SetParentVaultGUID(Component.VaultGuid);
            itemRevisionLink.SetParentItemRevisionGUID(componentRevision.GetGUID());
            itemRevisionLink.SetChildVaultGUID(Component.VaultGuid);
            itemRevisionLink.SetChildItemRevisionGUID(ModelChoice.RevisionGuid);
            itemRevisionLink.SetHRID(ModelChoice.RequiredModelName);

            // Model kinds other than PCBLIB and SIM get a link with no data payload.
            if (ModelChoice.ModelKind == "PCBLIB" || ModelChoice.ModelKind == "SIM")
            {
                bool isPcbModel = ModelChoice.ModelKind == "PCBLIB";
                // IsDefaultFootprint is true only for a PCB system model; the pin map comes from
                // the underlying model choice.
                string data = JsonConvert.SerializeObject(new ItemRevisionLinkData
                {
                    Footprint = new FootprintData
                    {
                        FootprintIndex = isPcbModel ? footprintIndex : 0,
                        IsDefaultFootprint = isPcbModel && ModelChoice.IsSystemModel,
                        PinMapAsString = ModelChoice.ModelChoice.GetMapAsString()
                    }
                });

                if (isPcbModel)
                    ++footprintIndex;

                itemRevisionLink.SetData(data);
            }

            return itemRevisionLink;
        }

        protected string MakeModelSnapshot()
        {
            // The main file is snapshotted first and its path is returned; dependent files are
            // snapshotted as a side effect.
            var result = SnapshotManager.MakeSnapshot(ModelChoice.AltPath);
            MakeDependentFilesSnapshot();
            return result;
        }

        private void MakeDependentFilesSnapshot()
        {
            string directoryName = Path.GetDirectoryName(ModelChoice.AltPath);
            // When there is no directory to resolve against, no dependent files are snapshotted.
            if (string.IsNullOrEmpty(directoryName))
                return;

            foreach (var dependentFile in ModelChoice.DependentFiles)
            {
                // Absolute paths are skipped. Relative ones resolve against the model's directory,
                // so sub\pins.txt next to C:\lib\m.PcbLib becomes C:\lib\sub\pins.txt.
                if (dependentFile == null || !FileHelper.IsPathRelative(dependentFile))
                    continue;
                
                var fullPath = Path.Combine(directoryName, dependentFile);
                SnapshotManager.MakeSnapshot(fullPath);
            }
        }
    }
}
