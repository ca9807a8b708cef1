/*
 * Outcomes of the edit-model dialog: cancel, clone or modify.
 */
namespace SingleComponentEditor.ViewModel.ModelEditor;

internal enum EditModelModeDialogResult
{
    Cancel,
    Clone,
    Modify
}
