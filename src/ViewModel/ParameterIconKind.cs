/*
 * The icon categories a parameter can be shown with, one value per kind.
 */
namespace SingleComponentEditor.ViewModel
{
    public enum ParameterIconKind
    {
        Required,
        Readonly,
        Dictionary,
        Template,
        Regular,
        ComponentLink,
        Datasheet,
        Dynamic
    }
}
