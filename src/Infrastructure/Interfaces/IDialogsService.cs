/*
 * Keeps the editor's dialogs behind one interface: errors, a progress dialog with separate start
 * and stop calls, and vault folder picking.
 */
using DXP;

namespace SingleComponentEditor.Infrastructure.Interfaces;

public interface IDialogsService
{
    void ShowError(string message);
    void StartLoadingProgressDialog(string title, string text);
    void StopLoadingProgressDialog();
    VaultFolderPickerResult PickVaultFolder(IEDMS_Vault vault);
}
