/*
 * Wraps a downloaded model as a checkable import row. Its display name is the revision comment,
 * and ContentTypeGuid, read live from the revision, lets the dialog split rows into symbols,
 * footprints and simulations.
 */
using DXP;
using SingleComponentEditor.Properties;
using System;

namespace SingleComponentEditor.ViewModel.PartSearch.ImportFromPartDialog
{
    public class ModelItemViewModel : AspectItemBase
    {
        public ModelItemViewModel(ModelInfo model, bool exists)
        {
            Model = model;
            Exists = exists;
            Name = model.Revision.GetComment();
        }

        public string Name { get; }

        public ModelInfo Model { get; }

        public string ContentTypeGuid => Model.Revision.GetContentTypeGUID();

        /// <summary>
        /// Checked and already present gives Reuse, checked and new gives Add, and unchecked gives
        /// null.
        /// </summary>
        public override ImportAspectItemAction? Action => IsChecked ? Exists ? ImportAspectItemAction.Reuse : ImportAspectItemAction.Add : (ImportAspectItemAction?)null;

        public bool Exists { get; }
    }
}
