/*
 * Shows a vault exception to the user as an error dialog, adding a prefix to server-side failures
 * so they read differently from other errors.
 */
using SingleComponentEditor.Infrastructure.Exceptions;

namespace SingleComponentEditor.Infrastructure.Helpers
{
    internal static class VaultErrorMessageBox
    {
        public static void Show(VaultException exception)
        {
            if (exception is ServerException)
            {
               Dialogs.ShowError($"An error occurred on the server side: '{exception.Message}'");
            }
            else
            {
                // Any other vault error is shown with its message unchanged.
                Dialogs.ShowError(exception.Message);
            }
        }
    }
}
