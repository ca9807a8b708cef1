/*
 * Where a model choice stands relative to the vault.
 */
namespace SingleComponentEditor.Model.ModelChoices
{
    public enum ModelState
    {
        InVault,
        DownloadedFromVault,
        NeverReleased
    }
}
