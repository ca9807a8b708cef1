/*
 * Carries the component library document being activated, set once in the constructor and exposed
 * read-only.
 */
using ComponentLib;

namespace SingleComponentEditor.ViewModel.Messages
{
    class DocumentActivatingMessage
    {
        public IComponentLibraryDocument Document { get; }

        public DocumentActivatingMessage(IComponentLibraryDocument document)
        {
            Document = document;
        }
    }
}
