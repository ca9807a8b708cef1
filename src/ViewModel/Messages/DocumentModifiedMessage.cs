/*
 * Document message variant for a modified document that adds nothing to the base class.
 */
using DXP;

namespace SingleComponentEditor.ViewModel.Messages
{
    public class DocumentModifiedMessage : DocumentMessage
    {
        public DocumentModifiedMessage(IServerDocument document) : base(document)
        {}
    }
}
