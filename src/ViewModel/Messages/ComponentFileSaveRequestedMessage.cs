/*
 * Carries the component definition whose file is to be saved, fixed at construction and exposed
 * read-only.
 */
using ComponentLib;

namespace SingleComponentEditor.ViewModel.Messages
{
    public class ComponentFileSaveRequestedMessage
    {
        public IComponentDefinition ComponentDefinition { get; }

        public ComponentFileSaveRequestedMessage(IComponentDefinition componentDefinition)
        {
            ComponentDefinition = componentDefinition;
        }
    }
}
