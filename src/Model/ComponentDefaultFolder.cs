using DXP;

using SingleComponentEditor.Infrastructure.Helpers;
using SingleComponentEditor.Infrastructure.Interfaces;

using System;
using System.Collections.Generic;
using System.Linq;

namespace SingleComponentEditor.Model
{
    /// <summary>
    /// Provides methods for determining the default folder for a given component definition.
    /// </summary>
    static class ComponentDefaultFolder
    {
        private enum SearchResult
        {
            NotFound,
            Success,
            Error
        }

        private const string ComponentsFolderName = "Components";

        /// <summary>
        /// Tries to find an existing folder in the vault that the component is a template for.
        /// If no such folder is found, it tries to determine the folder based on the component type hierarchy.
        /// </summary>
        /// <param name="component">Component definition.</param>
        /// <param name="folderModel">Folder path and folder id (if exists).</param>
        /// <returns><c>true</c> If default folder was successfully determined; otherwise, <c>false</c>.</returns>
        internal static bool TryFindOrCreate(ComponentModel component, out VaultFolder folderModel)
        {
            folderModel = null;
            // If the component's vault is not connected, folderModel stays null and no folder is
            // determined.
            if (!VaultManager.IsConnected(component.VaultGuid))
            {
                return false;
            }

            string folderPath;
            // The template search runs only when a template revision is set. NotFound falls
            // through to the type hierarchy, while Error aborts with false.
            if (!string.IsNullOrEmpty(component.TemplateRevisionGuid))
            {
                // try to find an existing folder the component is a template for
                SearchResult result = TryFindFolderWithTemplate(component.Vault, component.TemplateRevisionGuid, out IULB_Folder folder);
                if (result == SearchResult.Error)
                {
                    return false;
                }
                if (result == SearchResult.Success)
                {
                    folderModel = new VaultFolder()
                    {
                        UlbFolder = folder,
                        Path = VaultHelper.GetFullPath(component.Vault, folder)
                    };
                    return true;
                }
            }

            // get the folder path by the component type hierarchy
            folderPath = GetComponentTypeFolderPath(component.Vault, component.ComponentTypeGuid, component.GetComponentTypes().ToList());
            // UlbFolder stays null here because only the path is known, not an existing folder.
            folderModel = new VaultFolder()
            {
                UlbFolder = null,
                Path = folderPath
            };

            return true;
        }

        private static SearchResult TryFindFolderWithTemplate(IEDMS_Vault vault, string templateRevisionGuid, out IULB_Folder foundFolder)
        {
            string vaultGuid = vault.GetVaultGUID();

            foundFolder = null;
            // An unknown revision yields no item GUID, which is reported as Error rather than
            // NotFound.
            string templateItemGuid = vault.ItemRevisionByGUID(templateRevisionGuid)?.GetItemGUID();
            if (string.IsNullOrWhiteSpace(templateItemGuid))
            {
                return SearchResult.Error;
            }

            // get all folders in the vault (flattened)
            IULB_FoldersResult foldersResult = vault.GetFolders(string.Empty, string.Empty, true, new TEDMS_VaultFlagSet()
            {
                TEDMS_VaultFlag.TEDMS_VaultFlag_Plain
            }, null, null);
            if (!foldersResult.GetResult().GetSuccess())
            {
                return SearchResult.Error;
            }

            // find folder where the template revision belongs
            IEnumerable<IULB_Folder> vaultFolders = VaultHelper.Flatten(foldersResult.GetFolders().AsEnumerable());
            // The first folder in flattened order whose own template matches both vault and item
            // wins, with parents not consulted. Later matches are ignored.
            foreach (IULB_Folder folder in vaultFolders)
            {
                // get the template used in this folder
                bool success = VaultHelper.TryGetTemplateForFolderNoParents(vault, folder, out string folderTemplateVaultGuid, out string folderTemplateItemGuid);
                if (!success)
                {
                    continue;
                }
                // GUIDs are compared ignoring case.
                if (!string.Equals(folderTemplateVaultGuid, vaultGuid, StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }
                if (!string.Equals(folderTemplateItemGuid, templateItemGuid, StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }
                foundFolder = folder;    // use the default folder found
                break;
            }

            if (foundFolder == null)
            {
                return SearchResult.NotFound;
            }

            return SearchResult.Success;
        }

        private static string GetComponentTypeFolderPath(IEDMS_Vault vault, string componentTypeGuid, IList<IULB_Tag> componentTypes)
        {
            List<string> folderPath = new List<string>();

            string hierarchyItemGuid = componentTypeGuid;
            // Walks from the component type up through parent tags, collecting HRIDs child-first.
            // It stops at an empty parent GUID or one missing from componentTypes.
            while (!string.IsNullOrEmpty(hierarchyItemGuid))
            {
                // This GUID comparison is ordinal and case-sensitive.
                IULB_Tag hierarchyItem = componentTypes.FirstOrDefault(type => type.GetGUID() == hierarchyItemGuid);
                if (hierarchyItem == null)
                    break;
                folderPath.Add(hierarchyItem.GetHRID());
                hierarchyItemGuid = hierarchyItem.GetParentTagGUID();
            }

            // Components is appended last, then reversed to the front. For example, Resistor with
            // parent Passive gives Components, Passive, Resistor for JoinPath.
            folderPath.Add(ComponentsFolderName);
            folderPath.Reverse();

            return VaultHelper.JoinPath(folderPath);
        }
    }
}
