/*
 * Try-style lookups of a revision naming scheme, keyed either by content type GUID or by the
 * scheme's own GUID.
 */
using DXP;

namespace SingleComponentEditor.Infrastructure.Interfaces;

public interface IRevisionNamingSchemeManager
{
    bool TryGetSchemeByContentType(string contentTypeGuid, out IULB_RevisionNamingScheme revisionNamingScheme);
    bool TryGetSchemeByGuid(string schemeGuid, out IULB_RevisionNamingScheme revisionNamingScheme);
}
