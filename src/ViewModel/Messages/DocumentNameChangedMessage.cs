/*
 * Carries a single file name string, fixed at construction and exposed read-only.
 */
namespace SingleComponentEditor.ViewModel.Messages
{
    class DocumentNameChangedMessage
    {
        public string FileName { get; }

        public DocumentNameChangedMessage(string fileName)
        {
            FileName = fileName;
        }
    }
}
