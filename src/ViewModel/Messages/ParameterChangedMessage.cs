/*
 * Carries one parameter name, stored at construction and exposed read-only.
 */
namespace SingleComponentEditor.ViewModel.Messages
{
    class ParameterChangedMessage
    {
        public string ParameterName { get; }

        public ParameterChangedMessage(string parameterName)
        {
            ParameterName = parameterName;
        }
    }
}
