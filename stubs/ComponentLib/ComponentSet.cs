// Stand-in for the host SDK's component set, groups, component definitions and component templates
// (ComponentLib), with the *Helper extension classes that the plug-in calls on them.
using System;
using System.Collections.Generic;
using System.Linq;
using DXP;

namespace ComponentLib
{
    public interface IAbstractItem
    {
        string GetGUID();
        void SetGUID(string value);
    }

    public interface IGroup : IAbstractItem
    {
        string GetPath();
        void SetPAth(string value);
        string GetItemNamingScheme();
    }

    public class GroupObject : IGroup
    {
        public string Guid = string.Empty, Path = string.Empty, ItemNamingScheme = string.Empty;
        public GroupObject Parent;
        public readonly GroupListObject Groups = new GroupListObject();
        public readonly ComponentDefinitionListObject Components = new ComponentDefinitionListObject();

        public string GetGUID() => Guid;
        public void SetGUID(string value) => Guid = value ?? string.Empty;
        public string GetPath() => Path;
        public void SetPAth(string value) => Path = value ?? string.Empty;
        public string GetItemNamingScheme() => ItemNamingScheme;
    }

    public interface IComponentDefinition : IAbstractItem
    {
        string GetItemHRID();
        void SetItemHRID(string value);
        string GetRevisionGUID();
        void SetRevisionGUID(string value);
        string GetSourceVaultGUID();
        void SetSourceVaultGUID(string value);
        void SetSourceItemGUID(string value);
        string GetSourceRevisionGUID();
        void SetSourceRevisionGUID(string value);
        bool GetCanChangePartChoices();
        bool GetOriginalPartChoiceListLoaded();
        void SetPartChoiceListChanged(bool value);
        void SetReservationResult(TReservationStatus value);
        void PartChoiceRankChanged(IPartChoiceData partChoiceData, int oldRank, int newRank);
    }

    public class ComponentDefinitionObject : IComponentDefinition
    {
        public string Guid = string.Empty, ItemHrid = string.Empty, RevisionGuid = string.Empty, SourceVaultGuid = string.Empty,
            SourceItemGuid = string.Empty, SourceRevisionGuid = string.Empty;
        public bool PartChoiceListChanged;
        public TReservationStatus ReservationResult;
        public GroupObject Parent;
        public readonly ParameterListObject Parameters = new ParameterListObject();
        public readonly ModelChoiceListObject ModelChoices = new ModelChoiceListObject();
        public readonly PartChoiceDataListObject PartChoiceDatas = new PartChoiceDataListObject();
        public readonly PartChoiceDataListObject OriginalPartChoiceDatas = new PartChoiceDataListObject();
        public readonly ParameterObject ComponentTypes = new ParameterObject { Name = "ComponentType" };

        public string GetGUID() => Guid;
        public void SetGUID(string value) => Guid = value ?? string.Empty;
        public string GetItemHRID() => ItemHrid;
        public void SetItemHRID(string value) => ItemHrid = value ?? string.Empty;
        public string GetRevisionGUID() => RevisionGuid;
        public void SetRevisionGUID(string value) => RevisionGuid = value ?? string.Empty;
        public string GetSourceVaultGUID() => SourceVaultGuid;
        public void SetSourceVaultGUID(string value) => SourceVaultGuid = value ?? string.Empty;
        public void SetSourceItemGUID(string value) => SourceItemGuid = value ?? string.Empty;
        public string GetSourceRevisionGUID() => SourceRevisionGuid;
        public void SetSourceRevisionGUID(string value) => SourceRevisionGuid = value ?? string.Empty;
        public bool GetCanChangePartChoices() => true;
        public bool GetOriginalPartChoiceListLoaded() => !string.IsNullOrEmpty(RevisionGuid);
        public void SetPartChoiceListChanged(bool value) => PartChoiceListChanged = value;
        public void SetReservationResult(TReservationStatus value) => ReservationResult = value;

        public void PartChoiceRankChanged(IPartChoiceData partChoiceData, int oldRank, int newRank)
        {
            partChoiceData.SetRank(newRank);
            PartChoiceListChanged = true;
        }
    }

    public interface ITemplateSetting
    {
        string GetValue();
        string GetDefaultValue();
        bool GetAllowOverride();
    }

    public class TemplateSettingObject : ITemplateSetting
    {
        public string Value = string.Empty;
        public bool AllowOverride = true;

        public string GetValue() => Value;
        public string GetDefaultValue() => Value;
        public bool GetAllowOverride() => AllowOverride;
    }

    public interface IComponentTemplateParameter
    {
        string GetName();
        string GetDescription();
        string GetDefaultValue();
    }

    public class ComponentTemplateParameterObject : IComponentTemplateParameter
    {
        public string Name = string.Empty, Description = string.Empty, DefaultValue = string.Empty;
        public bool IsReadOnly;

        public string GetName() => Name;
        public string GetDescription() => Description;
        public string GetDefaultValue() => DefaultValue;
    }

    public interface IComponentTemplateModelLink : ITemplateSetting
    {
        string GetModelKind();
    }

    public class ComponentTemplateModelLinkObject : TemplateSettingObject, IComponentTemplateModelLink
    {
        public string ModelKind = string.Empty;

        public string GetModelKind() => ModelKind;
    }

    public interface IComponentTemplate
    {
        ITemplateSetting GetItemNamingTemplate();
        ITemplateSetting GetDefaultFolder();
    }

    public class ComponentTemplateObject : IComponentTemplate
    {
        public readonly ComponentTemplateParameterListObject Parameters = new ComponentTemplateParameterListObject();
        public readonly ComponentTemplateModelLinkListObject ModelLinks = new ComponentTemplateModelLinkListObject();
        public TemplateSettingObject LifecycleDefinition = new TemplateSettingObject(), ItemNamingTemplate = new TemplateSettingObject(),
            DefaultFolder = new TemplateSettingObject(), RevisionNamingScheme = new TemplateSettingObject(), ComponentType = new TemplateSettingObject();

        // The host finds a template by its vault and revision GUIDs: here in the vault stand-in.
        public static Func<string, string, ComponentTemplateObject> Resolver = ComponentTemplateFile.FromVault;

        public ITemplateSetting GetItemNamingTemplate() => ItemNamingTemplate;
        public ITemplateSetting GetDefaultFolder() => DefaultFolder;
    }

    public static class IComponentTemplateHelper
    {
        public static IComponentTemplateParameterList GetParameters(this IComponentTemplate template) => ((ComponentTemplateObject)template).Parameters;
        public static IComponentTemplateModelLinkList GetModelLinks(this IComponentTemplate template) => ((ComponentTemplateObject)template).ModelLinks;
        public static ITemplateSetting GetLifecycleDefinition(this IComponentTemplate template) => ((ComponentTemplateObject)template).LifecycleDefinition;
    }

    public interface IComponentSet
    {
        string GetVaultGUID();
        void SetVaultGUID(string value);
        void SetFolderGUID(string value);
        string GetLifecycleDefinitionGUID();
        string GetRevisionNamingSchemeGUID();
        string GetTemplateVaultGUID();
        void SetTemplateVaultGUID(string value);
        string GetTemplateRevisionGUID();
        void SetTemplateRevisionGUID(string value);
        void LoadComponentTemplate(bool applyToComponents);
    }

    public class ComponentSetObject : IComponentSet
    {
        public string VaultGuid = string.Empty, FolderGuid = string.Empty, LifecycleDefinitionGuid = string.Empty,
            RevisionNamingSchemeGuid = string.Empty, TemplateVaultGuid = string.Empty, TemplateRevisionGuid = string.Empty;
        public readonly RequiredParameterListObject RequiredParameters = new RequiredParameterListObject();
        public readonly RequiredModelListObject RequiredModels = new RequiredModelListObject();
        public readonly ModelLinkListObject ModelLinks = new ModelLinkListObject();
        public readonly RequiredPartChoiceListObject RequiredPartChoices = new RequiredPartChoiceListObject();
        public readonly RequiredParameterObject RequiredComponentTypes = new RequiredParameterObject { Name = "ComponentType" };
        public GroupObject TopGroup = new GroupObject();
        public ComponentTemplateObject Template;

        public string GetVaultGUID() => VaultGuid;
        public void SetVaultGUID(string value) => VaultGuid = value ?? string.Empty;
        public void SetFolderGUID(string value) => FolderGuid = value ?? string.Empty;
        public string GetLifecycleDefinitionGUID() => LifecycleDefinitionGuid;
        public string GetRevisionNamingSchemeGUID() => RevisionNamingSchemeGuid;
        public string GetTemplateVaultGUID() => TemplateVaultGuid;
        public void SetTemplateVaultGUID(string value) => TemplateVaultGuid = value ?? string.Empty;
        public string GetTemplateRevisionGUID() => TemplateRevisionGuid;
        public void SetTemplateRevisionGUID(string value) => TemplateRevisionGuid = value ?? string.Empty;

        // Loads the template named by the set and, when asked, applies it: its parameters become required
        // parameters from the template, its lifecycle and revision naming scheme become the set's.
        public void LoadComponentTemplate(bool applyToComponents)
        {
            foreach (var old in RequiredParameters.Items.Where(p => p.GetFromTemplate()).ToList())
            {
                old.SetFromTemplate(false);
                old.SetIsReadOnly(false);
            }

            Template = string.IsNullOrEmpty(TemplateRevisionGuid) ? null : ComponentTemplateObject.Resolver(TemplateVaultGuid, TemplateRevisionGuid);
            RequiredComponentTypes.IsReadOnly = Template != null && !Template.ComponentType.AllowOverride;
            if (Template == null || !applyToComponents)
            {
                return;
            }

            LifecycleDefinitionGuid = Template.LifecycleDefinition.Value;
            RevisionNamingSchemeGuid = Template.RevisionNamingScheme.Value;
            foreach (var templateParameter in Template.Parameters.Items.Cast<ComponentTemplateParameterObject>())
            {
                var required = IRequiredParameterListHelper.Find(RequiredParameters, templateParameter.Name);
                if (required == null)
                {
                    RequiredParameters.Add(required = new RequiredParameterObject { Name = templateParameter.Name, DefaultValue = templateParameter.DefaultValue });
                }

                required.SetFromTemplate(true);
                required.SetIsReadOnly(templateParameter.IsReadOnly);
            }

            if (!string.IsNullOrEmpty(Template.ComponentType.Value))
            {
                foreach (var component in this.AllComponents())
                {
                    component.ComponentTypes.SetValue(Template.ComponentType.Value);
                }
            }
        }

        internal IEnumerable<ComponentDefinitionObject> AllComponents()
        {
            var groups = new Stack<GroupObject>(new[] { TopGroup });
            while (groups.Count > 0)
            {
                var group = groups.Pop();
                foreach (var component in group.Components.Items.Cast<ComponentDefinitionObject>())
                {
                    yield return component;
                }

                foreach (var child in group.Groups.Items.Cast<GroupObject>())
                {
                    groups.Push(child);
                }
            }
        }
    }

    public static class IComponentSetHelper
    {
        public static IGroup TopGroup(this IComponentSet set) => ((ComponentSetObject)set).TopGroup;
        public static IRequiredParameterList RequiredParameters(this IComponentSet set) => ((ComponentSetObject)set).RequiredParameters;
        public static IRequiredModelList RequiredModels(this IComponentSet set) => ((ComponentSetObject)set).RequiredModels;
        public static IModelLinkList ModelLinks(this IComponentSet set) => ((ComponentSetObject)set).ModelLinks;
        public static IRequiredPartChoiceList RequiredPartChoices(this IComponentSet set) => ((ComponentSetObject)set).RequiredPartChoices;
        public static IRequiredParameter RequiredComponentTypes(this IComponentSet set) => ((ComponentSetObject)set).RequiredComponentTypes;
        public static IComponentTemplate ComponentTemplate(this IComponentSet set) => ((ComponentSetObject)set).Template;
    }

    public static class IAbstractItemHelper
    {
        public static IGroup GetParentGroup(this IAbstractItem item) => item is ComponentDefinitionObject component ? component.Parent : ((GroupObject)item).Parent;
        public static IParameterList Parameters(this IComponentDefinition component) => ((ComponentDefinitionObject)component).Parameters;
        public static IParameter ComponentTypes(this IComponentDefinition component) => ((ComponentDefinitionObject)component).ComponentTypes;
        public static IModelChoiceList ModelChoices(this IComponentDefinition component) => ((ComponentDefinitionObject)component).ModelChoices;
    }

    public static class IAbstractGroupHelper
    {
        public static IComponentDefinitionList ComponentDefinitions(this IGroup group) => ((GroupObject)group).Components;
        public static IGroupList Groups(this IGroup group) => ((GroupObject)group).Groups;
    }

    public static class IComponentDefinitionHelper
    {
        public static IPartChoiceDataList GetPartChoiceDatas(this IComponentDefinition component) => ((ComponentDefinitionObject)component).PartChoiceDatas;
        public static IPartChoiceDataList GetOriginalPartChoiceDatas(this IComponentDefinition component) => ((ComponentDefinitionObject)component).OriginalPartChoiceDatas;
    }
}
