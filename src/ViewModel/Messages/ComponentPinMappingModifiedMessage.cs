using ComponentLib;

namespace SingleComponentEditor.ViewModel.Messages
{
    /// <summary>
    /// Message sent when a user has edited something that would require re-analyzing the component's views.
    /// </summary>
    public class ComponentPinMappingModifiedMessage
    {
        /// <summary>
        /// Holds the definition whose views need re-analysis, set once at construction.
        /// </summary>
        public IComponentDefinition ComponentDefinition { get; }

        public ComponentPinMappingModifiedMessage(IComponentDefinition componentDefinition)
        {
            ComponentDefinition = componentDefinition;
        }
    }
}
