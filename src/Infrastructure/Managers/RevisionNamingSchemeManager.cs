/*
 * Loads a vault's revision naming schemes in the background as soon as an instance is created,
 * then answers lookups by scheme GUID or by content type GUID. Each lookup waits for that load
 * first, which guarantees the list and the map are populated before they are read. While loading,
 * schemes controlled per content type are mapped to each content type they link, and the first
 * scheme without that control is mapped to a fixed group of general content types.
 */
using System.Collections.Generic;
using System.Linq;
using DXP;
using SingleComponentEditor.Infrastructure.Helpers;
using SingleComponentEditor.Infrastructure.Interfaces;
using System.Threading.Tasks;
using ComponentLib;

namespace SingleComponentEditor.Infrastructure.Managers;

internal class RevisionNamingSchemeManager : IRevisionNamingSchemeManager
{
    /// <summary>
    /// Only schemes with a non-empty GUID are kept, and null entries are dropped as well.
    /// </summary>
    private List<IULB_RevisionNamingScheme> schemes;
    private Dictionary<string, IULB_RevisionNamingScheme> contentTypeToScheme;
    private Task getcontentTask;

    public RevisionNamingSchemeManager(IEDMS_Vault vault)
    {
        getcontentTask = Task.Factory.StartNew(() =>
        {
            schemes = VaultHelper.GetRevisionNamingSchemes(vault)
                .Where(scheme => !string.IsNullOrEmpty(scheme?.GetGUID())).ToList();
            FillPreferredSchemeForContentTypes();
        });
    }

    /// <summary>
    /// The first caller blocks until loading completes; clearing the task afterwards lets later
    /// calls skip the wait. If loading failed, Task.Wait throws an AggregateException and the task
    /// stays set, so each later lookup throws the same way.
    /// </summary>
    void WaitContent()
    {
        if (getcontentTask != null)
        {
            getcontentTask.Wait();
            getcontentTask = null;
        }
    }

    public bool TryGetSchemeByContentType(string contentTypeGuid, out IULB_RevisionNamingScheme revisionNamingScheme)
    {
        WaitContent();

        // The map uses default case-sensitive key comparison, and passing null as the key throws
        // ArgumentNullException.
        return contentTypeToScheme.TryGetValue(contentTypeGuid, out revisionNamingScheme);
    }

    public bool TryGetSchemeByGuid(string schemeGuid, out IULB_RevisionNamingScheme revisionNamingScheme)
    {
        WaitContent();

        // Matches by exact string equality and takes the first hit.
        revisionNamingScheme = schemes.FirstOrDefault(scheme => scheme.GetGUID() == schemeGuid);
        return revisionNamingScheme != null;
    }

    void FillPreferredSchemeForContentTypes()
    {
        contentTypeToScheme = new Dictionary<string, IULB_RevisionNamingScheme>();

        foreach (var revisionNamingScheme in schemes)
        {
            if (revisionNamingScheme.GetControlPerContentType())
            {
                // Links that are null or carry an empty content type GUID are ignored.
                for (var i = 0; i < revisionNamingScheme.GetContentTypeLinkCount(); i++)
                {
                    var contentTypeGuid = revisionNamingScheme.GetContentTypeLink(i)?.GetContentTypeGUID();
                    if (!string.IsNullOrEmpty(contentTypeGuid))
                    {
                        contentTypeToScheme.AddIfNotExists(contentTypeGuid, revisionNamingScheme);
                    }
                }
            }
            else //for any other content types
            {
                // for "Items"
                //CB3C11C4-E317-11DF-B822-12313F0024A2
                contentTypeToScheme.AddIfNotExists("CB3C11C4-E317-11DF-B822-12313F0024A2", revisionNamingScheme);

                // for "Documents"
                //E7A7EE4E-DBDC-4997-A540-238752C22516
                contentTypeToScheme.AddIfNotExists("E7A7EE4E-DBDC-4997-A540-238752C22516", revisionNamingScheme);

                // for "Changes"
                //CB09A478-E317-11DF-B822-12313F0024A2
                contentTypeToScheme.AddIfNotExists("CB09A478-E317-11DF-B822-12313F0024A2", revisionNamingScheme);

                // for "Project Groups"
                //CB22DA24-E317-11DF-B822-12313F0024A2
                contentTypeToScheme.AddIfNotExists("CB22DA24-E317-11DF-B822-12313F0024A2", revisionNamingScheme);

                // "Projects" (ULibrary_VaultCustomization.PROJECT_HARNESS)
                //CB8A2ED6-E317-11DF-B822-12313F0024A2
                contentTypeToScheme.AddIfNotExists("CB8A2ED6-E317-11DF-B822-12313F0024A2", revisionNamingScheme);

                // "Software packages" (ULibrary_VaultCustomization.ALTIUM_SOFTWARE_PACKAGE)
                // 152706E5-21EA-42FD-A924-BE2BA9348771
                contentTypeToScheme.AddIfNotExists("152706E5-21EA-42FD-A924-BE2BA9348771", revisionNamingScheme);

                // "Variants"
                // CC812175-A0A1-11ED-9735-02434D045006
                contentTypeToScheme.AddIfNotExists("CC812175-A0A1-11ED-9735-02434D045006", revisionNamingScheme);
                // Stops the outer loop, so any scheme after the first non-per-content-type one is
                // never looked at, whatever its control setting.
                break;
            }
        }
    }
}
