/*
 * Base carrier for a server document. FileName calls GetFileName on first read and caches the
 * result, and it calls again on each read while that result is null.
 */
using DXP;

namespace SingleComponentEditor.ViewModel.Messages
{
    public class DocumentMessage
    {
        public DocumentMessage(IServerDocument document)
        {
            Document = document;
        }

        public IServerDocument Document { get; }

        private string filename;
        public string FileName
        {
            get => filename ?? (filename = Document.GetFileName());
        }
    }
}
