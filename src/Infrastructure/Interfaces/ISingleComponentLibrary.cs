/*
 * One component library file bound to a vault location. It exposes the component set with its
 * component, the vault, folder, item, revision, lifecycle, naming and template identities, and the
 * calls that save it, mark it modified or move it to another vault folder.
 */
using System.Collections.Generic;
using ComponentLib;
using DXP;

namespace SingleComponentEditor.Infrastructure.Interfaces;

public interface ISingleComponentLibrary
{
    IEDMS_Vault Vault { get; }
    string VaultGuid { get; }
    string VaultFolderGuid { get; }
    string VaultFolderPath { get; }
    IComponentDefinition Component { get; }
    IComponentSet CmpSet { get; }
    string ComponentDir { get; }
    string ComponentHrid { get; }
    IReadOnlyList<string> ComponentTypeGuids { get; }
    string FilePath { get; }
    bool HasRevision { get; }
    bool IsAssigned { get; }
    string ItemGuid { get; }
    string RevisionGuid { get; }
    string LifecycleDefinitionGuid { get; }
    string RevisionNamingSchemeGuid { get; }
    string TemplateVaultGuid { get; }
    string TemplateRevisionGuid { get; }
    void Save();
    /// <summary>
    /// isModified defaults to true, so SetModified() with no argument marks the library changed.
    /// </summary>
    void SetModified(bool isModified = true);
    void SetVaultFolder(IULB_Folder ulbFolder, string path);
}
