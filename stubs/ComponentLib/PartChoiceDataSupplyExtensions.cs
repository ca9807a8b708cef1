// Stand-in for the host's part choice data accessors (ComponentLib) that the supply code reads: the part source
// name is the name of the catalog provider that the part choice's part source GUID names.
using Altium.Edp.SupplyChain.Contracts;

namespace ComponentLib
{
    public static class PartChoiceDataSupplyExtensions
    {
        public static string GetPartSourceName(this IPartChoiceData data) => PartsCatalog.Provider(data.GetPartSourceGUID())?.Name ?? string.Empty;
    }
}
