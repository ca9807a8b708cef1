/*
 * Carries a component definition and a list of parameter changes, where each entry holds a name, a
 * value and whether it was added, removed or changed. The constructor keeps the caller's list
 * reference as given, so later edits to that list show through Parameters.
 */
using ComponentLib;

using System.Collections.Generic;

namespace SingleComponentEditor.ViewModel.Messages
{
    class ComponentParameterListChangedMessage
    {
        internal enum ChangeType
        {
            Added,
            Removed,
            Changed
        }

        internal class Parameter
        {
            public string Name { get; set; }

            public string Value { get; set; }

            public ChangeType ChangeType { get; set; }
        }

        public IComponentDefinition ComponentDefinition { get; }

        public List<Parameter> Parameters { get; }

        public ComponentParameterListChangedMessage(IComponentDefinition componentDefinition, List<Parameter> parameters)
        {
            ComponentDefinition = componentDefinition;
            Parameters = parameters;
        }
    }
}
