// Stand-in for the host's component library document (.CmpLib): read from and written to a plain XML of
// the stand-in's own (component set, groups, components, parameters, models, part choice data).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using DXP;

namespace ComponentLib
{
    /// <summary>
    /// Load builds the component set from the ComponentSet element under the XML root, and Save
    /// writes the same shape back. If the element is absent, Load leaves ComponentSet null. A
    /// missing attribute reads as an empty string, and a flag is true only for "True" or "true".
    /// Each model choice points by index to a model link held at set level; an index below zero
    /// means its link is stored inline. A relative model path is joined to the document's folder on
    /// load. Each part choice object goes into both PartChoiceDatas and OriginalPartChoiceDatas. A
    /// template is resolved only when a template revision GUID is present.
    /// </summary>
    public interface IComponentLibraryDocument
    {
        string GetFileName();
        void SetFileName(string value);
        void SetModified(bool value);
        bool DoFileSave(string kind);
        void SetModelDisplayName(string path, string name, bool updateAll);
    }

    public class ComponentLibraryDocument : ServerDocument, IComponentLibraryDocument
    {
        public ComponentSetObject ComponentSet;
        public readonly Dictionary<string, string> ModelDisplayNames = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public ComponentLibraryDocument(string fileName) : base(fileName, "CMPLIB")
        {
        }

        public void SetModelDisplayName(string path, string name, bool updateAll) => ModelDisplayNames[path ?? string.Empty] = name;

        public static ComponentLibraryDocument Load(string fileName)
        {
            var document = new ComponentLibraryDocument(fileName);
            var set = XDocument.Load(fileName).Root?.Element("ComponentSet");
            if (set == null)
            {
                return document;
            }

            var cmpSet = document.ComponentSet = new ComponentSetObject
            {
                VaultGuid = A(set, "VaultGUID"), FolderGuid = A(set, "FolderGUID"), LifecycleDefinitionGuid = A(set, "LifecycleDefinitionGUID"),
                RevisionNamingSchemeGuid = A(set, "RevisionNamingSchemeGUID"), TemplateVaultGuid = A(set, "TemplateVaultGUID"),
                TemplateRevisionGuid = A(set, "TemplateRevisionGUID"),
            };
            cmpSet.RequiredComponentTypes.IsReadOnly = A(set, "ComponentTypesReadOnly") == "True";
            foreach (var e in set.Elements("RequiredParameter"))
            {
                cmpSet.RequiredParameters.Add(new RequiredParameterObject
                {
                    Name = A(e, "Name"), Type = A(e, "Type"), DefinitionGuid = A(e, "DefinitionGUID"), DefaultValue = A(e, "DefaultValue"),
                    DefinitionType = A(e, "DefinitionType"), IsRequired = B(e, "IsRequired"),
                    IsReadOnly = B(e, "IsReadOnly"), FromTemplate = B(e, "FromTemplate"), Visible = A(e, "Visible") != "False",
                });
            }

            foreach (var e in set.Elements("RequiredModel"))
            {
                cmpSet.RequiredModels.Add(new RequiredModelObject
                {
                    Id = A(e, "Id"), Kind = A(e, "Kind"), IsReadOnly = B(e, "IsReadOnly"), IsRequired = B(e, "IsRequired"),
                    IsSystemModel = B(e, "IsSystemModel"), FromTemplate = B(e, "FromTemplate"),
                });
            }

            foreach (var e in set.Elements("ModelLink"))
            {
                cmpSet.ModelLinks.Add(ReadLink(e, System.IO.Path.GetDirectoryName(fileName)));
            }

            foreach (var e in set.Elements("RequiredPartChoice"))
            {
                cmpSet.RequiredPartChoices.Add(new RequiredPartChoiceObject { Name = A(e, "Name"), Visible = A(e, "Visible") != "False" });
            }

            cmpSet.TopGroup = ReadGroup(set.Element("Group"), null, cmpSet, System.IO.Path.GetDirectoryName(fileName));
            cmpSet.Template = string.IsNullOrEmpty(cmpSet.TemplateRevisionGuid) ? null : ComponentTemplateObject.Resolver(cmpSet.TemplateVaultGuid, cmpSet.TemplateRevisionGuid);
            return document;
        }

        protected override bool Save(string kind)
        {
            var set = ComponentSet;
            var links = set.ModelLinks.Items;
            var root = new XElement("ComponentSet",
                new XAttribute("VaultGUID", set.VaultGuid), new XAttribute("FolderGUID", set.FolderGuid),
                new XAttribute("LifecycleDefinitionGUID", set.LifecycleDefinitionGuid), new XAttribute("RevisionNamingSchemeGUID", set.RevisionNamingSchemeGuid),
                new XAttribute("TemplateVaultGUID", set.TemplateVaultGuid), new XAttribute("TemplateRevisionGUID", set.TemplateRevisionGuid),
                new XAttribute("ComponentTypesReadOnly", set.RequiredComponentTypes.IsReadOnly),
                set.RequiredParameters.Items.Cast<RequiredParameterObject>().Select(p => new XElement("RequiredParameter",
                    new XAttribute("Name", p.Name), new XAttribute("Type", p.Type), new XAttribute("DefinitionGUID", p.DefinitionGuid),
                    new XAttribute("DefinitionType", p.DefinitionType), new XAttribute("DefaultValue", p.DefaultValue),
                    new XAttribute("IsRequired", p.IsRequired), new XAttribute("IsReadOnly", p.IsReadOnly),
                    new XAttribute("FromTemplate", p.FromTemplate), new XAttribute("Visible", p.Visible))),
                set.RequiredModels.Items.Cast<RequiredModelObject>().Select(m => new XElement("RequiredModel",
                    new XAttribute("Id", m.Id), new XAttribute("Kind", m.Kind), new XAttribute("IsReadOnly", m.IsReadOnly),
                    new XAttribute("IsRequired", m.IsRequired), new XAttribute("IsSystemModel", m.IsSystemModel), new XAttribute("FromTemplate", m.FromTemplate))),
                links.Select(l => WriteLink("ModelLink", l)),
                set.RequiredPartChoices.Items.Cast<RequiredPartChoiceObject>().Select(c => new XElement("RequiredPartChoice",
                    new XAttribute("Name", c.Name), new XAttribute("Visible", c.Visible))),
                WriteGroup(set.TopGroup, set));
            new XDocument(new XElement("CmpLib", root)).Save(GetFileName());
            return true;
        }

        // A model file path relative to the document is read as the full path the host gives its models.
        private static ModelLinkObject ReadLink(XElement e, string folder)
        {
            var link = new ModelLinkObject { Modified = B(e, "Modified") };
            foreach (var attribute in e.Attributes().Where(a => a.Name != "Modified" && a.Name != "Index"))
            {
                link.Values[attribute.Name.LocalName] = attribute.Value;
            }

            if (!string.IsNullOrEmpty(link.GetAltPath()))
            {
                link.SetAltPath(System.IO.Path.Combine(folder, link.GetAltPath()));
            }

            return link;
        }

        private static XElement WriteLink(string name, IModelLink link) =>
            new XElement(name, ((ModelLinkObject)link).Values.Select(v => new XAttribute(v.Key, v.Value)), new XAttribute("Modified", link.GetModelModified()));

        private static GroupObject ReadGroup(XElement e, GroupObject parent, ComponentSetObject set, string folder)
        {
            var group = new GroupObject { Parent = parent };
            if (e == null)
            {
                return group;
            }

            group.Guid = A(e, "GUID");
            group.Path = A(e, "Path");
            group.ItemNamingScheme = A(e, "ItemNamingScheme");
            foreach (var child in e.Elements("Group"))
            {
                group.Groups.Add(ReadGroup(child, group, set, folder));
            }

            foreach (var c in e.Elements("Component"))
            {
                var component = new ComponentDefinitionObject
                {
                    Parent = group, Guid = A(c, "GUID"), ItemHrid = A(c, "ItemHRID"), RevisionGuid = A(c, "RevisionGUID"),
                    SourceVaultGuid = A(c, "SourceVaultGUID"), SourceItemGuid = A(c, "SourceItemGUID"), SourceRevisionGuid = A(c, "SourceRevisionGUID"),
                };
                component.ComponentTypes.Value = A(c, "ComponentTypes");
                foreach (var p in c.Elements("Parameter"))
                {
                    component.Parameters.Add(new ParameterObject
                    {
                        Name = A(p, "Name"), Value = A(p, "Value"), RealValue = double.TryParse(A(p, "RealValue"), NumberStyles.Float, CultureInfo.InvariantCulture, out var real) ? real : double.NaN,
                        Required = IRequiredParameterListHelper.Find(set.RequiredParameters, A(p, "Name")),
                    });
                }

                foreach (var m in c.Elements("ModelChoice"))
                {
                    var index = int.TryParse(A(m, "LinkIndex"), out var i) ? i : -1;
                    component.ModelChoices.Add(new ModelChoiceObject
                    {
                        Required = IRequiredModelListHelper.Find(set.RequiredModels, A(m, "RequiredModel")),
                        Link = index >= 0 ? set.ModelLinks.Get(index) : ReadLink(m.Element("ModelLink"), folder),
                        Map = A(m, "Map"),
                    });
                }

                foreach (var p in c.Elements("PartChoice"))
                {
                    var data = ReadPartChoice(p, set);
                    data.SubPartChoices.Items.AddRange(p.Elements("SubPartChoice").Select(s => ReadPartChoice(s, set)));
                    component.PartChoiceDatas.Add(data);
                    component.OriginalPartChoiceDatas.Add(data);
                }

                group.Components.Add(component);
            }

            return group;
        }

        private static PartChoiceDataObject ReadPartChoice(XElement p, ComponentSetObject set) => new PartChoiceDataObject
        {
            Guid = A(p, "GUID"), Manufacturer = A(p, "Manufacturer"), Mpn = A(p, "MPN"), Description = A(p, "Description"),
            PartId = A(p, "PartID"), PartSourceGuid = A(p, "PartSourceGUID"), ManagedPartGuid = A(p, "ManagedPartGUID"),
            PartChoiceType = int.TryParse(A(p, "Type"), out var type) ? type : 0, Rank = int.TryParse(A(p, "Rank"), out var rank) ? rank : 0,
            Required = set.RequiredPartChoices.Items.FirstOrDefault(r => r.GetName() == A(p, "RequiredPartChoice")),
        };

        private static XElement WritePartChoice(string name, PartChoiceDataObject p) => new XElement(name,
            new XAttribute("GUID", p.Guid), new XAttribute("Manufacturer", p.Manufacturer), new XAttribute("MPN", p.Mpn),
            new XAttribute("Description", p.Description), new XAttribute("PartID", p.PartId), new XAttribute("PartSourceGUID", p.PartSourceGuid),
            new XAttribute("ManagedPartGUID", p.ManagedPartGuid), new XAttribute("Type", p.PartChoiceType), new XAttribute("Rank", p.Rank),
            new XAttribute("RequiredPartChoice", p.Required?.GetName() ?? string.Empty));

        private static XElement WriteGroup(GroupObject group, ComponentSetObject set) => new XElement("Group",
            new XAttribute("GUID", group.Guid), new XAttribute("Path", group.Path), new XAttribute("ItemNamingScheme", group.ItemNamingScheme),
            group.Groups.Items.Cast<GroupObject>().Select(g => WriteGroup(g, set)),
            group.Components.Items.Cast<ComponentDefinitionObject>().Select(c => new XElement("Component",
                new XAttribute("GUID", c.Guid), new XAttribute("ItemHRID", c.ItemHrid), new XAttribute("RevisionGUID", c.RevisionGuid),
                new XAttribute("SourceVaultGUID", c.SourceVaultGuid), new XAttribute("SourceItemGUID", c.SourceItemGuid),
                new XAttribute("SourceRevisionGUID", c.SourceRevisionGuid), new XAttribute("ComponentTypes", c.ComponentTypes.Value),
                c.Parameters.Items.Select(p => new XElement("Parameter",
                    new XAttribute("Name", p.GetName()), new XAttribute("Value", p.GetValue()), new XAttribute("RealValue", double.IsNaN(p.GetRealValue()) ? string.Empty : p.GetRealValue().ToString("R", CultureInfo.InvariantCulture)))),
                c.ModelChoices.Items.Select(m =>
                {
                    var index = set.ModelLinks.Items.IndexOf(m.GetModelLink());
                    return new XElement("ModelChoice", new XAttribute("RequiredModel", m.GetRequiredModel()?.GetID() ?? string.Empty),
                        new XAttribute("Map", m.GetMapAsString()), new XAttribute("LinkIndex", index),
                        index < 0 && m.GetModelLink() != null ? WriteLink("ModelLink", m.GetModelLink()) : null);
                }),
                c.PartChoiceDatas.Items.Cast<PartChoiceDataObject>().Select(p =>
                {
                    var element = WritePartChoice("PartChoice", p);
                    element.Add(p.SubPartChoices.Items.Cast<PartChoiceDataObject>().Select(s => WritePartChoice("SubPartChoice", s)));
                    return element;
                }))));

        private static string A(XElement e, string name) => e?.Attribute(name)?.Value ?? string.Empty;

        private static bool B(XElement e, string name) => A(e, name) == "True" || A(e, name) == "true";
    }

    public static class IComponentLibraryDocumentHelper
    {
        public static IComponentSet GetComponentSet(this IComponentLibraryDocument document) => ((ComponentLibraryDocument)document).ComponentSet;
        public static IRequiredModel CreateRequiredModel(this IComponentLibraryDocument document) => new RequiredModelObject();
        public static IModelLink CreateModelLink(this IComponentLibraryDocument document) => new ModelLinkObject();
        public static IModelChoice CreateModelChoice(this IComponentLibraryDocument document) => new ModelChoiceObject();
        public static IRequiredParameter CreateRequiredParameter(this IComponentLibraryDocument document) => new RequiredParameterObject();
        public static IParameter CreateParameter(this IComponentLibraryDocument document) => new ParameterObject();
        public static IRequiredPartChoice CreateRequiredPartChoice(this IComponentLibraryDocument document) => new RequiredPartChoiceObject();
        public static IPartChoiceData CreatePartChoiceData(this IComponentLibraryDocument document) => new PartChoiceDataObject();
    }
}
