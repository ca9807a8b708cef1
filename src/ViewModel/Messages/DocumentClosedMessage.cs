/*
 * Document message variant for a closed document that adds nothing to the base class.
 */
using DXP;

namespace SingleComponentEditor.ViewModel.Messages
{
    public class DocumentClosedMessage : DocumentMessage
    {
        public DocumentClosedMessage(IServerDocument document) : base(document)
        {}
    }
}
