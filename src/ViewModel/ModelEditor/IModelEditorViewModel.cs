/*
 * A model editor exposes only its name and whether it is the default.
 */
namespace SingleComponentEditor.ViewModel.ModelEditor;

internal interface IModelEditorViewModel
{
    string Name { get; }
    bool IsDefault { get; }
}
