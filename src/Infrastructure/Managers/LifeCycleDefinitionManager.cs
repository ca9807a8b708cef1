/*
 * Loads a vault's lifecycle definitions on a background task started in the constructor and
 * answers lookups by definition GUID or by content type GUID. Every lookup first blocks in
 * WaitContent until loading has finished, so both fields are read only after the task has written
 * them. The content type map is built once during loading: definitions controlled per content type
 * claim their linked content types, and the first definition that is not claims a fixed set of
 * general content types.
 */
using ComponentLib;
using DXP;
using SingleComponentEditor.Infrastructure.Helpers;
using SingleComponentEditor.Infrastructure.Interfaces;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace SingleComponentEditor.Infrastructure.Managers;

internal class LifeCycleDefinitionManager : ILifeCycleDefinitionManager
{
    /// <summary>
    /// Holds only definitions with a non-empty GUID; null entries from the vault are dropped too.
    /// </summary>
    List<IULB_LifeCycleDefinition> definitions;
    Dictionary<string, IULB_LifeCycleDefinition> contentTypeToDefinition;
    Task getcontentTask;

    public LifeCycleDefinitionManager(IEDMS_Vault vault)
    {
        getcontentTask = Task.Factory.StartNew(() =>
        {
            definitions = VaultHelper.GetLifeCycleDefinitions(vault)
                .Where(definition => !string.IsNullOrEmpty(definition?.GetGUID())).ToList();
            FillPrefferedDefinitionForContentTypes();
        });
    }

    /// <summary>
    /// After the first successful wait the task reference is cleared, so later calls return at
    /// once. Task.Wait rethrows a failed load wrapped in an AggregateException, and since the
    /// reference is then kept, every later lookup throws again.
    /// </summary>
    void WaitContent()
    {
        if (getcontentTask != null)
        {
            getcontentTask.Wait();
            getcontentTask = null;
        }
    }

    public bool TryGetDefinitionByContentType(string contentTypeGuid, out IULB_LifeCycleDefinition lifeCycleDefinition)
    {
        WaitContent();

        // Keys compare with the dictionary's default case-sensitive string comparison; a null
        // contentTypeGuid throws ArgumentNullException.
        return contentTypeToDefinition.TryGetValue(contentTypeGuid, out lifeCycleDefinition);
    }

    public bool TryGetDefinitionByGuid(string definitionGuid, out IULB_LifeCycleDefinition lifeCycleDefinition)
    {
        WaitContent();

        // Returns the first definition whose GUID is exactly equal to the given one.
        lifeCycleDefinition = definitions.FirstOrDefault(definition => definition.GetGUID() == definitionGuid);

        return lifeCycleDefinition != null;
    }

    void FillPrefferedDefinitionForContentTypes()
    {
        contentTypeToDefinition = new Dictionary<string, IULB_LifeCycleDefinition>();

        foreach (var definition in definitions)
        {
            if (definition.GetControlPerContentType())
            {
                // Null links and links without a content type GUID are skipped.
                for (var i = 0; i < definition.GetContentTypeLinkCount(); i++)
                {
                    var contentTypeGuid = definition.GetContentTypeLink(i)?.GetContentTypeGUID();
                    if (!string.IsNullOrEmpty(contentTypeGuid))
                    {
                        contentTypeToDefinition.AddIfNotExists(contentTypeGuid, definition);
                    }
                }
            }
            else //for any other content types
            {
                // for "Items"
                //CB3C11C4-E317-11DF-B822-12313F0024A2
                contentTypeToDefinition.AddIfNotExists("CB3C11C4-E317-11DF-B822-12313F0024A2", definition);

                // for "Documents"
                //E7A7EE4E-DBDC-4997-A540-238752C22516
                contentTypeToDefinition.AddIfNotExists("E7A7EE4E-DBDC-4997-A540-238752C22516", definition);

                // for "Changes"
                //CB09A478-E317-11DF-B822-12313F0024A2
                contentTypeToDefinition.AddIfNotExists("CB09A478-E317-11DF-B822-12313F0024A2", definition);

                // for "Project Groups"
                //CB22DA24-E317-11DF-B822-12313F0024A2
                contentTypeToDefinition.AddIfNotExists("CB22DA24-E317-11DF-B822-12313F0024A2", definition);

                // "Projects" (ULibrary_VaultCustomization.PROJECT_HARNESS)
                //CB8A2ED6-E317-11DF-B822-12313F0024A2
                contentTypeToDefinition.AddIfNotExists("CB8A2ED6-E317-11DF-B822-12313F0024A2", definition);

                // "Software packages" (ULibrary_VaultCustomization.ALTIUM_SOFTWARE_PACKAGE)
                // 152706E5-21EA-42FD-A924-BE2BA9348771
                contentTypeToDefinition.AddIfNotExists("152706E5-21EA-42FD-A924-BE2BA9348771", definition);

                // "Variants"
                // CC812175-A0A1-11ED-9735-02434D045006
                contentTypeToDefinition.AddIfNotExists("CC812175-A0A1-11ED-9735-02434D045006", definition);
                // This ends the whole loop, so definitions listed after the first one without
                // per-content-type control are never examined, including per-content-type ones.
                break;
            }
        }
    }
}
