/*
 * Empty marker class with no data; only its type conveys meaning.
 */
namespace SingleComponentEditor.ViewModel.Messages
{
    class ComponentTypesChangedMessage
    {
    }
}
