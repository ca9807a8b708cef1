// Stand-in for the host's component templates (ComponentLib): a template revision's file in the vault stand-in
// (DXP.VaultServer) is read in the CmpLib stand-in's XML: the ComponentSet's lifecycle, revision naming scheme,
// folder, ItemNamingTemplate and ComponentType (ComponentTypeAllowOverride) attributes, its RequiredParameter
// (Name, Description, DefaultValue, IsReadOnly) and RequiredModel (Kind) elements.
using System.IO;
using System.Linq;
using System.Xml.Linq;
using DXP;

namespace ComponentLib
{
    public static class ComponentTemplateFile
    {
        public static ComponentTemplateObject FromVault(string vaultGuid, string revisionGuid)
        {
            var vault = VaultServer.Instance;
            var revision = string.IsNullOrEmpty(vaultGuid) || VaultServer.Same(vault.GUID, vaultGuid) ? vault.Revision(revisionGuid) : null;
            var file = revision?.Files.FirstOrDefault();
            var path = file == null ? null : Path.Combine(vault.RevisionFolder(revision.GUID), file);
            return path != null && File.Exists(path) ? Load(path) : null;
        }

        public static ComponentTemplateObject Load(string path)
        {
            var set = XDocument.Load(path).Root?.Element("ComponentSet");
            var template = new ComponentTemplateObject();
            if (set == null)
            {
                return template;
            }

            template.LifecycleDefinition.Value = A(set, "LifecycleDefinitionGUID");
            template.RevisionNamingScheme.Value = A(set, "RevisionNamingSchemeGUID");
            template.DefaultFolder.Value = A(set, "FolderGUID");
            template.ItemNamingTemplate.Value = A(set, "ItemNamingTemplate");
            template.ComponentType.Value = A(set, "ComponentType");
            template.ComponentType.AllowOverride = A(set, "ComponentTypeAllowOverride") != "False";
            foreach (var e in set.Elements("RequiredParameter"))
            {
                template.Parameters.Add(new ComponentTemplateParameterObject
                {
                    Name = A(e, "Name"), Description = A(e, "Description"), DefaultValue = A(e, "DefaultValue"), IsReadOnly = A(e, "IsReadOnly") == "True",
                });
            }

            foreach (var e in set.Elements("RequiredModel"))
            {
                template.ModelLinks.Add(new ComponentTemplateModelLinkObject { ModelKind = A(e, "Kind") });
            }

            return template;
        }

        private static string A(XElement e, string name) => e.Attribute(name)?.Value ?? string.Empty;
    }
}
