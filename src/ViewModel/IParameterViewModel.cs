/*
 * A parameter row with an editable name and value, plus read-only flags.
 */
namespace SingleComponentEditor.ViewModel
{
    interface IParameterViewModel
    {
        string Name { get; set; }
        string Value { get; set; }
        bool IsReadOnly { get; }
        bool IsPredefined { get; }
    }
}
