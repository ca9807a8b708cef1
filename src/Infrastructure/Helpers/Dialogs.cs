/*
 * Shows host dialogs under the editor's fixed caption, passing each call to the host's UI dialog
 * manager.
 */
using System.Collections.Generic;
using DXP;

namespace SingleComponentEditor.Infrastructure.Helpers
{
    public static class Dialogs
    {
        private const string Caption = "Single Component Editor";

        /// <summary>
        /// Fetched from the global client again on every call rather than cached.
        /// </summary>
        private static IUIDialogManager DialogManager => GlobalVars.Client.GetClientAPI().GetUIDialogManager();

        public static void ShowError(string message)
        {
            DialogManager.ShowError(message, Caption);
        }

        public static void ShowWarning(string message)
        {
            DialogManager.ShowWarning(message, Caption);
        }

        public static void ShowInfo(string message)
        {
            DialogManager.ShowInfo(message, Caption);
        }

        /// <summary>
        /// Unlike the other methods, this one uses the caller's title instead of the fixed caption.
        /// </summary>
        public static TaskDialogResult RunTaskDialog(string title, string text, List<string> buttons, TaskDialogIcon icon)
        {
            return DialogManager.RunTaskDialog(title, text, buttons, icon);
        }
    }
}
