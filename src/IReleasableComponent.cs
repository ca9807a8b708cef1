/*
 * Declares the read-only view of a component that release code works with: its identity, model
 * choices and datasheets as collections, and its parameters, with the comment and description
 * parameters exposed directly.
 */
using System.Collections.Generic;
using SingleComponentEditor.Model.ModelChoices;
using SingleComponentEditor.Model.Parameters;

namespace SingleComponentEditor
{
    internal interface IReleasableComponent
    {
        string Id { get; }
        ICollection<ModelChoiceModel> ModelChoices { get; }
        ICollection<DatasheetModel> Datasheets { get; }
        ParameterCollection Parameters { get; }
        ParameterModel CommentParameter { get; }
        ParameterModel DescriptionParameter { get; }
    }
}
