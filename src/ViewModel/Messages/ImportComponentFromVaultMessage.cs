namespace SingleComponentEditor.ViewModel.Messages
{
    /// <summary>
    /// Message sent when a part choice is imported from vault.
    /// After receiving this message you should try to import all non-part-mapped parameters from the item revision referenced with the part choice.
    /// </summary>
    public class ImportComponentFromVaultMessage
    {
        /// <summary>
        /// Identifies the vault, item and revision behind the imported part choice. All three are
        /// stored unchanged.
        /// </summary>
        public ImportComponentFromVaultMessage(string vaultGUID, string itemGUID, string revisionGUID)
        {
            VaultGUID = vaultGUID;
            ItemGUID = itemGUID;
            RevisionGUID = revisionGUID;
        }

        public string VaultGUID { get; }
        public string ItemGUID { get; }
        public string RevisionGUID { get; }
    }
}
