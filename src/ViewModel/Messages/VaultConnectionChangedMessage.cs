namespace SingleComponentEditor.ViewModel.Messages
{
    ///<summary>
    /// Message that is sent when the active document or the active vault changes.
    /// After receiving this message you should update any actions (e.g. CanExecute)
    /// that check if either DXP.GlobalVars.CurrentDocument or (DXP.GlobalVars.EDesignData.GetActiveVault() != null.
    ///</summary>
    class VaultConnectionChangedMessage
    {
    }
}
