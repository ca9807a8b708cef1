/*
 * Provides the dialog service: errors go to the host dialogs, loading progress is kept as state
 * only, and folder picking runs the host's vault folder browser.
 */
using DXP;
using SingleComponentEditor.Infrastructure.Helpers;
using SingleComponentEditor.Infrastructure.Interfaces;

namespace SingleComponentEditor.Infrastructure.Services
{
    internal class DialogsService : IDialogsService
    {
        public bool IsLoadingProgressDialogShown { get; private set; }

        public string LoadingProgressText { get; private set; }

        public void ShowError(string message)
        {
            Dialogs.ShowError(message);
        }

        /// <summary>
        /// Records only the text and a shown flag; no window is opened here and the title is not
        /// kept.
        /// </summary>
        public void StartLoadingProgressDialog(string title, string text)
        {
            LoadingProgressText = text;
            IsLoadingProgressDialogShown = true;
        }

        public void StopLoadingProgressDialog()
        {
            IsLoadingProgressDialogShown = false;
        }

        public VaultFolderPickerResult PickVaultFolder(IEDMS_Vault vault)
        {
            IULB_Folder selectedFolder = null;
            string projectFolderGuid = string.Empty;
            // A cancelled browser or an empty selection returns a new result with IsPicked left
            // unset.
            if (!GlobalVars.EDesignData.GetGUIActions().BrowseFolders(vault, string.Empty, string.Empty, null, ref selectedFolder, ref projectFolderGuid, string.Empty)
                || selectedFolder is null)
            {
                return new VaultFolderPickerResult();
            }

            // The folder's full path is resolved through VaultHelper from the vault and the
            // selected folder.
            return new VaultFolderPickerResult
            {
                IsPicked = true,
                Folder = new VaultFolder { UlbFolder = selectedFolder, Path = VaultHelper.GetFullPath(vault, selectedFolder) }
            };
        }
    }
}
