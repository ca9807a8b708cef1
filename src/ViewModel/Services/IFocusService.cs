namespace SingleComponentEditor.ViewModel.Services
{
    /// <summary>
    /// Lets view models request keyboard focus without referencing view types.
    /// </summary>
    internal interface IFocusService
    {
        void SetFocus();
    }
}
