/*
 * Carries a model editor selection manager from the SCH library, set once in the constructor and
 * exposed read-only.
 */
using SCH;

namespace SingleComponentEditor.ViewModel.Messages
{
    public class EditPinMappingMessage
    {
        public IModelEditorSelectionManager SelectionManager { get; }

        public EditPinMappingMessage(IModelEditorSelectionManager selectionManager)
        {
            SelectionManager = selectionManager;
        }
    }
}
