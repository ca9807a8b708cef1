/*
 * Document message variant for a saved document that adds nothing to the base class.
 */
using DXP;

namespace SingleComponentEditor.ViewModel.Messages
{
    class DocumentSavedMessage : DocumentMessage
    {
        public DocumentSavedMessage(IServerDocument document) : base(document)
        {}
    }
}
