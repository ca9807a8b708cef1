/*
 * Carries an add-part-choices dialog model from the part-search library, set once in the
 * constructor and read-only.
 */
using Altium.Edp.PartSearch.Interfaces.Models;

namespace SingleComponentEditor.ViewModel.Messages
{
    internal class AddPartChoiceDataMessage
    {
        public AddPartChoicesDialogModel Model { get; }

        public AddPartChoiceDataMessage(AddPartChoicesDialogModel model)
        {
            Model = model;
        }
    }
}
