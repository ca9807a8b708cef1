/*
 * Outcomes of the overwrite-mode dialog: cancel, all, or parameters and part choices.
 */
namespace SingleComponentEditor.ViewModel.Common
{
    public enum PartProviderOverwriteModeDialogResult
    {
        Cancel,
        All,
        ParametersAndPartChoices
    }
}
