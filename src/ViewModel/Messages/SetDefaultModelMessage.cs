/*
 * Carries the model editor view model given to the constructor, exposed read-only as
 * ModelChoiceViewModel.
 */
using SingleComponentEditor.ViewModel.ModelEditor;

namespace SingleComponentEditor.ViewModel.Messages
{
    class SetDefaultModelMessage
    {
        public ModelEditorViewModel ModelChoiceViewModel { get; }

        public SetDefaultModelMessage(ModelEditorViewModel modelViewModel)
        {
            ModelChoiceViewModel = modelViewModel;
        }
    }
}
