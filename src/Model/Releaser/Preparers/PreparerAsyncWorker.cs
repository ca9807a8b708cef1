/*
 * Fetches from the vault, on background tasks started in the constructor, the data a component
 * release needs: the datasheet folder, the component's existing links of one fixed type, and the
 * component revision to release. Each Wait method blocks on its task once, clears the task and
 * returns the cached field, so later calls return at once. Preparing the revision first validates
 * the component's lifecycle definition and revision naming scheme. It then either asks the
 * design-data service for the next revision of a component that already has one, or builds a fresh
 * revision for a new component. An exception thrown on a task surfaces from the Wait call as an
 * AggregateException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DXP;
using SingleComponentEditor.Infrastructure.Helpers;
using SingleComponentEditor.Infrastructure.Interfaces;
using ComponentLib;

namespace SingleComponentEditor.Model.Releaser.Preparers
{
    internal class PreparerAsyncWorker
    {
        private ILifeCycleDefinitionManager lifeCycleDefinitionManager;
        private IRevisionNamingSchemeManager revisionNamingSchemeManager;
        private IHridGeneratorService hridGeneratorService;

        // input data
        private string componentGuid;
        private string comment;
        private string description;

        // result
        private IULB_Folder datasheetFolder;
        /// <summary>
        /// The Wait methods set these task handles to null after completion, so a non-null handle
        /// means the result has not been awaited yet.
        /// </summary>
        private Task datasheetFolderTask;
        private List<IULB_ItemLink> datasheetLinks;
        private Task datasheetLinksTask;
        private IULB_ItemRevision revision;
        /// <summary>
        /// Set only by GetRevision on the revision task, and read through
        /// WaitIsUseExistingRevision.
        /// </summary>
        private bool isUseExistingRevision;
        private Task revisionTask;

        public PreparerAsyncWorker(ISingleComponentLibrary component,
            ILifeCycleDefinitionManager lifeCycleDefinitionManager, IRevisionNamingSchemeManager revisionNamingSchemeManager,
            IHridGeneratorService hridGeneratorService, string componentGuid, string comment,
            string description)
        {
            Component = component;
            this.componentGuid = componentGuid;
            this.lifeCycleDefinitionManager = lifeCycleDefinitionManager;
            this.revisionNamingSchemeManager = revisionNamingSchemeManager;
            this.hridGeneratorService = hridGeneratorService;
            this.comment = comment;
            this.description = description;

            // All three tasks start at once and run concurrently, and none of them reads another's
            // result.
            datasheetFolderTask = Task<IULB_Folder>.Factory.StartNew(() =>
                datasheetFolder = VaultHelper.GetDatasheetFolder(component.Vault, component.VaultFolderGuid));
            datasheetLinksTask = Task.Factory.StartNew(GetDatasheetLinks);
            revisionTask = Task.Factory.StartNew(GetRevision);
        }

        public ISingleComponentLibrary Component { get; }
        public IEDMS_Vault Vault => Component.Vault;

        public IULB_Folder WaitDataSheetFolder()
        {
            if (datasheetFolderTask != null)
            {
                // If the task faulted, Wait throws before the handle is cleared, so every later
                // call throws again.
                datasheetFolderTask.Wait();
                datasheetFolderTask = null;
            }

            return datasheetFolder;
        }

        private void GetDatasheetLinks()
        {
            // A component without a revision skips the vault query and gets an empty list.
            datasheetLinks = Component.HasRevision
                ? VaultHelper.GetItemLinksByType(Component.Vault, componentGuid,
                    "3F4AE0F7-CE34-4626-B5AE-C87D2E3AE56D").ToList()
                : new List<IULB_ItemLink>();
        }


        public List<IULB_ItemLink> WaitDatasheetLinks()
        {
            if (datasheetLinksTask != null)
            {
                datasheetLinksTask.Wait();
                datasheetLinksTask = null;
            }

            return datasheetLinks;
        }

        private void CheckNamingSchemeAndLifecycle(out IULB_RevisionNamingScheme revisionNamingScheme,
            out IULB_LifeCycleDefinition lifecycleDefinition)
        {
            //При сохранении мы влючаем проверку LifecycleDefinition только если Компонент Новый.
            if (!lifeCycleDefinitionManager.TryGetDefinitionByGuid(Component.LifecycleDefinitionGuid,
                    out lifecycleDefinition))
            {
                // A missing lifecycle definition always throws. The hint about re-saving the
                // template is added only when the component has a template whose lifecycle
                // definition forbids override.
                string exceptionMessage = "Component's lifecycle definition " +
                                          Component.LifecycleDefinitionGuid + " is not found.";
                var template = ComponentLib.IComponentSetHelper.ComponentTemplate(Component.CmpSet);
                bool allowOverride = (template == null ||
                                      ComponentLib.IComponentTemplateHelper.GetLifecycleDefinition(template)
                                          .GetAllowOverride());
                if (!allowOverride)
                {
                    throw new ValidateDataException(exceptionMessage +
                                                    " Probably the template has incorrect lifecycle. Re-save template.");
                }

                throw new ValidateDataException(exceptionMessage);
            }

            // Only a new component is checked against this content-type restriction: a definition
            // that controls per content type must link the fixed content-type GUID.
            if ((!Component.HasRevision) && lifecycleDefinition.GetControlPerContentType() &&
                DXP.IULB_LifeCycleDefinitionHelper.FindContentTypeLink(lifecycleDefinition,
                    "CB3C11C4-E317-11DF-B822-12313F0024A2") == null)
            {
                throw new ValidateDataException("Lifecycle definition " + "\"" +
                                                lifecycleDefinition.GetHRID() + "\"" +
                                                " does not allow Component type. Please, edit it in the Vault settings.");
            }

            //При сохранении мы влючаем проверку RevisionNamingScheme только если Компонент Новый.
            if (!revisionNamingSchemeManager.TryGetSchemeByGuid(Component.RevisionNamingSchemeGuid,
                    out revisionNamingScheme))
            {
                throw new ValidateDataException("Component's revision naming scheme " +
                                                Component.RevisionNamingSchemeGuid + " is not found.");
            }

            // Applies the same content-type restriction as above to the revision naming scheme.
            if ((!Component.HasRevision) && revisionNamingScheme.GetControlPerContentType() &&
                DXP.IULB_RevisionNamingSchemeHelper.FindContentTypeLink(revisionNamingScheme,
                    "CB3C11C4-E317-11DF-B822-12313F0024A2") ==
                null)
            {
                throw new ValidateDataException("Revision naming scheme " + "\"" +
                                                revisionNamingScheme.GetHRID() + "\"" +
                                                " does not allow Component type. Please, edit it in the Vault settings.");
            }
        }

        /// <summary>
        /// Builds a revision with a fresh GUID, bound to the component item's GUID and HRID; the
        /// caller sets its HRID, name and description.
        /// </summary>
        private IULB_ItemRevision CreateRevisionInternal()
        {
            var newRevision = DXP.IEDMS_VaultHelper.CreateItemRevision(Component.Vault);
            newRevision.SetGUID(Guid.NewGuid().ToString());
            newRevision.SetItemGUID(componentGuid);
            newRevision.SetItemHRID(Component.ComponentHrid);
            return newRevision;
        }

        private void GetRevision()
        {
            // Validation runs first, so an invalid definition or scheme throws before any revision
            // is fetched or created.
            CheckNamingSchemeAndLifecycle(out var revisionNamingScheme, out var lifecycleDefinition);
            isUseExistingRevision = false;
            using (MonitorHelper.TrackPerformance("SCE.Preparer.CreateComponentRevision", null, true))
            {
                if (Component.HasRevision)
                {
                    // For a component that already has a revision, the design-data service returns
                    // the next-level revision for release, or null together with an optional error
                    // message.
                    revision = DXP.IEDesignDataInterfaceHelper.GetRevisionForReleaseSilentExt2(
                        DXP.GlobalVars.EDesignData, Component.Vault.GetVaultGUID(), Component.RevisionGuid, comment,
                        description, DXP.TRevisionLevel.eRevisionLevel_Next, revisionNamingScheme, lifecycleDefinition,
                        out var useExistingRevision, out var errorMessage);
                    if (revision == null)
                    {
                        if (string.IsNullOrEmpty(errorMessage))
                        {
                            errorMessage = "Can not get revision for release.";
                        }

                        throw new Exception(errorMessage);
                    }

                    // A returned revision without a GUID gets a new one, so later script steps can
                    // reference it.
                    if (string.IsNullOrEmpty(revision.GetGUID()))
                    {
                        revision.SetGUID(Guid.NewGuid().ToString());
                    }

                    isUseExistingRevision = !useExistingRevision;
                }
                else
                {
                    revision = CreateRevisionInternal();
                    // The first revision HRID of a new component comes from the naming scheme via
                    // the generator, and comment and description become its name and description.
                    var revisionHrid =
                        hridGeneratorService.GenerateRevisionHridForUnreleasedItem(revision, revisionNamingScheme,
                            Component.ComponentHrid);
                    revision.SetHRID(revisionHrid);
                    revision.SetName(comment);
                    revision.SetDescription(description);
                }
            }
        }

        public IULB_ItemRevision WaitRevision()
        {
            if (revisionTask != null)
            {
                revisionTask.Wait();
                revisionTask = null;
            }

            return revision;
        }

        /// <summary>
        /// Shares the revision task with WaitRevision, so whichever is called first does the
        /// waiting.
        /// </summary>
        public bool WaitIsUseExistingRevision()
        {
            if (revisionTask != null)
            {
                revisionTask.Wait();
                revisionTask = null;
            }

            return isUseExistingRevision;
        }
    }
}
