// Stand-in for the host SDK's model choice list helper (ComponentLib): indexed access to a component's model choices.
namespace ComponentLib
{
    public static class IModelChoiceListHelper
    {
        public static IModelChoice Get(IModelChoiceList list, int index) => ((ModelChoiceListObject)list).Get(index);
    }
}
