// Stand-in for the host's component type preferences (ComponentLib): the component template that each component
// type uses, read through GlobalVars.CmplibManager (the "UnifiedComponent" server module).
using DXP;

namespace ComponentLib
{
    public interface IComponentTypeComponentTemplatePair
    {
        string GetComponentTypeGUID();
        string GetComponentTemplateRevisionGUID();
    }

    public class ComponentTypeComponentTemplatePair : IComponentTypeComponentTemplatePair
    {
        public string ComponentTypeGUID;
        public string ComponentTemplateRevisionGUID;

        public string GetComponentTypeGUID() => ComponentTypeGUID;
        public string GetComponentTemplateRevisionGUID() => ComponentTemplateRevisionGUID;
    }

    public static class ComponentTypeTemplates
    {
        public static readonly InterfaceList<IComponentTypeComponentTemplatePair> Pairs = new InterfaceList<IComponentTypeComponentTemplatePair>();

        public static IInterfaceList GetComponentTypeComponentTemplatePairList(this IComponentLibraryManager manager) => Pairs;
    }
}

namespace DXP
{
    public static partial class GlobalVars
    {
        public static ComponentLib.IComponentLibraryManager CmplibManager => (ComponentLib.IComponentLibraryManager)Client.GetServerModuleByName("UnifiedComponent");
    }
}
