/*
 * Carries a part search dialog model from the part-search library, set once in the constructor and
 * read-only.
 */
using Altium.Edp.PartSearch.Interfaces.Models;

namespace SingleComponentEditor.ViewModel.Messages
{
    internal class PartSearchDataMessage
    {
        public PartSearchDialogModel Model { get; }

        public PartSearchDataMessage(PartSearchDialogModel model)
        {
            Model = model;
        }
    }
}
