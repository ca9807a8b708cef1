/*
 * Declares empty classes so that these namespaces exist in the assembly.
 */
namespace SingleComponentEditor.Infrastructure.Properties
{
    internal static class NamespaceMarker
    {
    }
}

namespace SingleComponentEditor.Infrastructure.Helpers.MultipleSiteAcquisition
{
    internal static class NamespaceMarker
    {
    }
}
