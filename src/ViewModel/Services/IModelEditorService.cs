using SingleComponentEditor.ViewModel.ModelEditor;

namespace SingleComponentEditor.ViewModel.Services
{
    internal interface IModelEditorService
    {
        /// <summary>
        /// Returns null when no model editor lies under the mouse pointer.
        /// </summary>
        IModelEditorViewModel GetEditorUnderCursor();
    }
}
