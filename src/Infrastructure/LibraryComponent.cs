/*
 * Wraps one component library document and exposes the first component definition in its component
 * set, along with that component's vault, folder, type and template settings. Construction needs a
 * non-null document whose component set also resolves, and then fills TemplatedParametersByName
 * from the template. Component and ComponentTypeGuids are cached on first read. SetTemplate clears
 * the type cache and rebuilds the parameter map. The New* methods create model, parameter and
 * part-choice objects through the document and configure them, and only GetOrCreateModelLink adds
 * its result to a list here.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ComponentLib;
using DXP;
using SCH;
using SingleComponentEditor.Infrastructure.Helpers;
using SingleComponentEditor.Infrastructure.Interfaces;

namespace SingleComponentEditor.Infrastructure
{
    public class LibraryComponent : ISingleComponentLibrary
    {
        /// <summary>
        /// Passed to DoFileSave when saving.
        /// </summary>
        public const string DocumentKind = "CmpLib";
        public const string FileExtension = ".CmpLib";

        /// <summary>
        /// Cache for Component, filled by the depth-first search on first read. If no definition is
        /// found it stays null, so the search runs again on every access.
        /// </summary>
        private IComponentDefinition component;
        /// <summary>
        /// Cached result of splitting the stored component types value. Null means the next read
        /// re-parses it, which SetTemplate relies on.
        /// </summary>
        private IReadOnlyList<string> componentTypeGuids;

        /// <summary>
        /// Keyed by template parameter name. Dictionary.Add throws if a template has two parameters
        /// with the same name.
        /// </summary>
        public IDictionary<string, IComponentTemplateParameter> TemplatedParametersByName { get; } =
            new Dictionary<string, IComponentTemplateParameter>();

        /// <summary>
        /// CmpLibDoc and CmpSet must be assigned before FillTemplateParameters, because Template
        /// reads CmpSet.
        /// </summary>
        public LibraryComponent(IComponentLibraryDocument cmpLibDoc)
        {
            CmpLibDoc = cmpLibDoc ?? throw new ArgumentNullException("Component library document cannot be null");
            CmpSet = IComponentLibraryDocumentHelper.GetComponentSet(cmpLibDoc) ??
                     throw new Exception("Component set cannot be null");
            FillTemplateParameters();
        }

        public IComponentLibraryDocument CmpLibDoc { get; }

        /// <summary>
        /// Null when the document does not implement IServerDocument2, because the cast uses `as`.
        /// </summary>
        public IServerDocument2 ServerDoc => CmpLibDoc as IServerDocument2;

        public IComponentSet CmpSet { get; }

        public IComponentDefinition Component => component ?? (component = GetFirstComponent());

        /// <summary>
        /// This and the other properties that call a method on Component throw when no definition
        /// exists, so check IsAssigned first.
        /// </summary>
        public string ComponentHrid => Component.GetItemHRID();

        public string FilePath => CmpLibDoc.GetFileName();

        public string ComponentDir => Path.GetDirectoryName(FilePath);

        /// <summary>
        /// The setter keeps the current directory and replaces only the name: directory "Lib" with
        /// value "B.CmpLib" becomes "Lib/B.CmpLib" joined with the platform separator.
        /// </summary>
        public string FileName
        {
            get => Path.GetFileName(FilePath);
            set => CmpLibDoc.SetFileName(Path.Combine(ComponentDir, value));
        }

        public bool IsAssigned => Component != null;

        public string ItemGuid => Component.GetGUID();

        public string RevisionGuid => Component.GetRevisionGUID();

        public bool HasRevision => !string.IsNullOrEmpty(RevisionGuid);

        public string VaultGuid => CmpSet.GetVaultGUID();

        public IEDMS_Vault Vault => VaultManager.GetVault(VaultGuid);

        public bool IsVaultExist => Vault != null;

        public string VaultFolderGuid => IAbstractItemHelper.GetParentGroup(Component).GetGUID();

        /// <summary>
        /// Each read looks the folder up by the component's parent group GUID and calls
        /// CreateFolder when that lookup returns null. It then writes the inherited item naming
        /// scheme onto the folder, so reading this property has side effects.
        /// </summary>
        public IULB_Folder VaultFolder
        {
            get
            {
                var folder = IEDMS_VaultHelper.FolderByGUID(Vault, VaultFolderGuid) ??
                             IEDMS_VaultHelper.CreateFolder(Vault);
                folder.SetNamingScheme(GetItemNamingScheme());
                return folder;
            }
        }

        public string VaultFolderPath => IAbstractItemHelper.GetParentGroup(Component).GetPath();

        /// <summary>
        /// A null folder falls back to a fixed GUID constant. The same GUID goes to both the
        /// component set and the component's parent group, so the two stay consistent, and the path
        /// goes only to the group.
        /// </summary>
        public void SetVaultFolder(IULB_Folder ulbFolder, string path)
        {
            var folderGuid = ulbFolder?.GetGUID() ?? "{692D27C4-47E9-4558-8F83-AA573822D446}";
            CmpSet.SetFolderGUID(folderGuid);

            var group = IAbstractItemHelper.GetParentGroup(Component);
            group.SetGUID(folderGuid);
            group.SetPAth(path);
        }

        public IReadOnlyList<string> ComponentTypeGuids
        {
            // The stored value is '|'-separated with empty entries dropped, so "A||B" yields
            // ["A","B"]. A null value yields an empty list.
            get => componentTypeGuids ??
                   (componentTypeGuids = (IAbstractItemHelper.ComponentTypes(Component).GetValue() ?? string.Empty)
                       .Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries));
            set
            {
                // The given list becomes the cache before it is joined with '|' and written back,
                // so later reads return this same instance.
                componentTypeGuids = value;
                IAbstractItemHelper.ComponentTypes(Component).SetValue(string.Join("|", componentTypeGuids));
            }
        }

        public string ComponentTypeGuid
        {
            // Null when no type is set. The setter replaces every existing type with the single
            // value, so "A|B" set to "C" stores "C".
            get => ComponentTypeGuids.FirstOrDefault();
            set => ComponentTypeGuids = new[] { value };
        }

        public bool IsComponentTypeReadOnly => IComponentSetHelper.RequiredComponentTypes(CmpSet).GetIsReadOnly();

        public string LifecycleDefinitionGuid => CmpSet.GetLifecycleDefinitionGUID();

        public string RevisionNamingSchemeGuid => CmpSet.GetRevisionNamingSchemeGUID();

        public string TemplateVaultGuid => CmpSet.GetTemplateVaultGUID();

        public string TemplateRevisionGuid => CmpSet.GetTemplateRevisionGUID();

        public IComponentTemplate Template => IComponentSetHelper.ComponentTemplate(CmpSet);

        public void SetTemplate(string templateRevisionGuid)
        {
            // A null or empty revision clears both template GUIDs. Otherwise the template is
            // assumed to live in this component set's vault.
            var templateVaultGuid = string.IsNullOrEmpty(templateRevisionGuid) ? string.Empty : VaultGuid;
            var revGuid = templateRevisionGuid ?? string.Empty;
            CmpSet.SetTemplateVaultGUID(templateVaultGuid);
            CmpSet.SetTemplateRevisionGUID(revGuid);
            CmpSet.LoadComponentTemplate(true);
            // The cache is cleared after the template reload, so the next ComponentTypeGuids read
            // re-parses the value the document now holds.
            componentTypeGuids = null;
            FillTemplateParameters();
        }

        private void FillTemplateParameters()
        {
            // Cleared first so entries from a previous template do not survive. With no template
            // the map stays empty.
            TemplatedParametersByName.Clear();
            if (Template == null)
            {
                return;
            }

            var parameters = IComponentTemplateHelper.GetParameters(Template);
            for (var i = 0; i < parameters.GetCount(); i++)
            {
                var parameter = IComponentTemplateParameterListHelper.Get(parameters, i);
                TemplatedParametersByName.Add(parameter.GetName(), parameter);
            }
        }

        public void SetModified(bool isModified = true)
        {
            CmpLibDoc.SetModified(isModified);
        }

        public void Save()
        {
            // The modified flag is cleared only when DoFileSave reports success, so a failed save
            // leaves the document marked modified.
            if (CmpLibDoc.DoFileSave(DocumentKind))
            {
                SetModified(false);
            }
        }

        private IComponentDefinition GetFirstComponent()
        {
            var topGroup = IComponentSetHelper.TopGroup(CmpSet);
            return GetFirstComponentFromGroup(topGroup);
        }

        /// <summary>
        /// Pre-order depth-first search: a group's own definitions win over its subgroups, and
        /// subgroups are tried in index order. Example: a top group with no definitions whose child
        /// 0 is empty and child 1 holds D1 and D2 returns D1.
        /// </summary>
        private IComponentDefinition GetFirstComponentFromGroup(IGroup group)
        {
            if (group == null)
            {
                return null;
            }

            if (IAbstractGroupHelper.ComponentDefinitions(group).Count() > 0)
            {
                return IComponentDefinitionListHelper.Get(IAbstractGroupHelper.ComponentDefinitions(group), 0);
            }

            for (var i = 0; i < IAbstractGroupHelper.Groups(group).Count(); i++)
            {
                var component = GetFirstComponentFromGroup(IGroupListHelper.Get(IAbstractGroupHelper.Groups(group), i));
                if (component != null)
                {
                    return component;
                }
            }

            return null;
        }

        /// <summary>
        /// Walks up from the component's parent group until a group has a non-empty naming scheme.
        /// It returns an empty string when no ancestor has one.
        /// </summary>
        private string GetItemNamingScheme()
        {
            var parentGroup = IAbstractItemHelper.GetParentGroup(Component);
            var namingScheme = string.Empty;
            while (string.IsNullOrEmpty(namingScheme) && parentGroup != null)
            {
                namingScheme = parentGroup.GetItemNamingScheme();
                parentGroup = IAbstractItemHelper.GetParentGroup(parentGroup);
            }

            return namingScheme;
        }

        public IRequiredModel NewRequiredModel(string kind, string hrid)
        {
            var requiredModel = IComponentLibraryDocumentHelper.CreateRequiredModel(CmpLibDoc);
            requiredModel.SetModelKind(kind);
            requiredModel.SetId(hrid);
            return requiredModel;
        }

        /// <summary>
        /// The link is stamped with this library's vault GUID, not a caller-supplied one.
        /// </summary>
        public IModelLink NewModelLink(string kind)
        {
            var modelLink = IComponentLibraryDocumentHelper.CreateModelLink(CmpLibDoc);
            modelLink.SetModelKind(kind);
            modelLink.SetVaultGUID(VaultGuid);
            return modelLink;
        }

        public IModelChoice NewModelChoice(IRequiredModel requiredModel, IModelLink modelLink)
        {
            var modelChoice = IComponentLibraryDocumentHelper.CreateModelChoice(CmpLibDoc);
            modelChoice.SetRequiredModel(requiredModel);
            modelChoice.SetModelLink(modelLink);
            return modelChoice;
        }

        public IRequiredParameter NewRequiredParameter(string name)
        {
            var requiredParameter = IComponentLibraryDocumentHelper.CreateRequiredParameter(CmpLibDoc);
            requiredParameter.SetParameterName(name);
            return requiredParameter;
        }

        public IParameter NewParameter(IRequiredParameter requiredParameter)
        {
            var parameter = IComponentLibraryDocumentHelper.CreateParameter(CmpLibDoc);
            parameter.SetRequiredParameter(requiredParameter);
            return parameter;
        }

        /// <summary>
        /// The search matches on vaultGuid and revisionGuid, but a link created on a miss gets only
        /// modelKind and this library's vault GUID from NewModelLink. The new link is appended to
        /// the component set's model links.
        /// </summary>
        public IModelLink GetOrCreateModelLink(string modelKind, string vaultGuid, string revisionGuid)
        {
            var modelLinks = IComponentSetHelper.ModelLinks(CmpSet);
            var modelLink = IModelLinkListHelper.Find(modelLinks, vaultGuid, revisionGuid);
            if (modelLink == null)
            {
                modelLink = NewModelLink(modelKind);
                modelLinks.Add(modelLink);
            }

            return modelLink;
        }

        public IRequiredPartChoice NewRequiredPartChoice(string name)
        {
            var choice = IComponentLibraryDocumentHelper.CreateRequiredPartChoice(CmpLibDoc);
            // New part choices start visible.
            choice.SetVisible(true);
            choice.SetName(name);

            return choice;
        }

        public IPartChoiceData NewPartChoiceData(IRequiredPartChoice requiredPartChoice, IPartChoice2 partChoice)
        {
            var choiceData = IComponentLibraryDocumentHelper.CreatePartChoiceData(CmpLibDoc);
            choiceData.SetRequiredPartChoice(requiredPartChoice);
            choiceData.SetManufacturerName(partChoice.GetManufacturerName());
            choiceData.SetMPN(partChoice.GetMPN());
            choiceData.SetPartChoiceType(partChoice.GetPartChoiceType());
            choiceData.SetPartID(partChoice.GetPartID());
            choiceData.SetPartSourceGUID(partChoice.GetPartSourceGUID());
            choiceData.SetDescription(partChoice.GetDescription());

            // The managed part GUID is copied only when the source also implements IPartChoice6.
            // Otherwise that field is left as CreatePartChoiceData set it.
            if (partChoice is IPartChoice6 choice6)
            {
                choiceData.SetManagedPartGUID(choice6.GetManagedPartGUID());
            }

            return choiceData;
        }

        /// <summary>
        /// Builds a parameter string naming this document's file with Silent set to True, then
        /// sends the cancel-file-less-editing command to the workspace manager module through the
        /// message router.
        /// </summary>
        internal void CancelFilelessEditing()
        {
            var commandParameter = string.Empty;
            Utils.SetParamterValue(ref commandParameter, "Filename", this.FilePath);
            Utils.SetParamterValue(ref commandParameter, "Silent", "True");
            Utils.MessageRouterSendCommandToModule("WorkspaceManager:CancelFileLessEditing", ref commandParameter, null);
        }
    }
}
