/*
 * Presents the non-Datasheet entries of a library component's model choice list as
 * ModelChoiceModel wrappers, each built by the helper registered for its model kind. The wrapper
 * list is snapshotted at construction, and Add and Remove keep it in step with the underlying
 * IModelChoiceList; Clear is refused. Remove closes the item's document and raises
 * BeforeModelChoiceDeleteEvent before it decides whether to delete anything, so listeners run even
 * when no deletion follows.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ComponentLib;
using SingleComponentEditor.Infrastructure;
using SingleComponentEditor.Infrastructure.Helpers;

namespace SingleComponentEditor.Model.ModelChoices.Collections
{
    internal delegate void ModelChoiceCollectionEventHandler(object sender, ModelChoiceModel modelChoice);

    internal class ModelChoiceCollection(LibraryComponent libraryComponent)
        : ICollection<ModelChoiceModel>
    {
        /// <summary>
        /// ModelChoices() is called here and again in the initializer below; this reference is the
        /// one that Add and Remove change, while the second call is only read to build the
        /// wrappers.
        /// </summary>
        private readonly IModelChoiceList interfacedList =
            libraryComponent.Component.ModelChoices();

        private readonly IList<ModelChoiceModel> list =
            libraryComponent.Component.ModelChoices().AsEnumerable()
                .Where(modelChoice => modelChoice.GetRequiredModel().GetModelKind() != "Datasheet")
                .Select(modelChoice => ModelHelper.GetModelHelper(modelChoice.GetRequiredModel().GetModelKind())
                    .Create(modelChoice, libraryComponent))
                .ToList();

        public event ModelChoiceCollectionEventHandler BeforeModelChoiceDeleteEvent;

        public IEnumerator<ModelChoiceModel> GetEnumerator()
        {
            return list.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public int Count => list.Count();

        public bool IsReadOnly => false;

        public void Add(ModelChoiceModel item)
        {
            list.Add(item);
            interfacedList.Add(item.ModelChoice);
        }

        public void Clear()
        {
            throw new InvalidOperationException();
        }

        public bool Contains(ModelChoiceModel item)
        {
            return list.Contains(item);
        }

        public void CopyTo(ModelChoiceModel[] array, int arrayIndex)
        {
            // Writes each wrapper at arrayIndex plus its position; with arrayIndex 3 and two
            // items, slots 3 and 4 are filled.
            for (var i = 0; i < Count; i++)
            {
                array.SetValue(list[i], i + arrayIndex);
            }
        }

        public bool Remove(ModelChoiceModel item)
        {
            item.CloseDocument();

            BeforeModelChoiceDeleteEvent?.Invoke(this, item);

            // Template-derived choices are not deleted: only the model link is reset and false is
            // returned, although the document has already been closed and the event raised.
            if (item.RequiredModel.GetFromTemplate())
            {
                // On doit re-initialisé le lien du modèle dans ce cas.
                item.ModelLink = null;
                return false;
            }

            {
                // The wrapper is matched by its ModelChoice rather than by itself, so a different
                // wrapper around the same choice is the one taken out of the local list.
                var existingItem = list.FirstOrDefault(x => x.ModelChoice == item.ModelChoice);
                list.Remove(existingItem);
                var index = IndexOf(item);
                if (index != -1)
                {
                    interfacedList.Delete(index);
                }
            }
            return true;
        }

        private int IndexOf(ModelChoiceModel item)
        {
            var index = -1;
            for (var i = 0; i < interfacedList.Count(); i++)
            {
                if (ReferenceEquals(interfacedList.Get(i), item.ModelChoice))
                {
                    index = i;
                    break;
                }
            }

            return index;
        }
    }
}
