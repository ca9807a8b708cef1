// Stand-in for the host's DXP.Utils access to the components panel's model search (the same one EDP.Utils gives).
namespace DXP
{
    public static partial class Utils
    {
        public static EDP.IComponentSearch GetComponentSearch() => EDP.Utils.GetComponentSearch();
    }
}
