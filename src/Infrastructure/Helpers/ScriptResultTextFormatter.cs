/*
 * Returns a script result's message, or its first error message when the message is null or empty.
 */
using DXP;

namespace SingleComponentEditor.Infrastructure.Helpers
{
    public static class ScriptResultTextFormatter
    {
        public static string ErrorsToString(IEDM_ScriptResult scriptResult)
        {
            var message = scriptResult.GetMessage();
            return string.IsNullOrEmpty(message) ? scriptResult.GetFirstErrorMessage() : message;
        }
    }
}
