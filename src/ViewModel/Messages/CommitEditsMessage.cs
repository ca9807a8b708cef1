/*
 * Empty marker class: the type itself is the only information it carries.
 */
namespace SingleComponentEditor.ViewModel.Messages
{
    class CommitEditsMessage
    {
    }
}
