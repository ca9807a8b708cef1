namespace SingleComponentEditor.ViewModel.Services
{
    /// <summary>
    /// Has no members; ModalDialogService below implements it.
    /// </summary>
    internal interface IModalDialogService
    {
    }

    internal class ModalDialogService : IModalDialogService
    {
    }
}
