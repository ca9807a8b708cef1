/*
 * Adapts an IModelLinkList to IList<IModelLink> so it can be used with LINQ and foreach. Reads go
 * by index through IModelLinkListHelper. Add and RemoveAt forward to the underlying list, while
 * the indexer setter, Clear and Insert throw InvalidOperationException. Membership and index
 * lookups compare by reference. The enumerator reads the live count on each step, so it reflects
 * the underlying list as it changes.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using ComponentLib;

namespace SingleComponentEditor.Infrastructure.Wrappers
{
    public class ModelLinkList : IList<IModelLink>
    {
        private readonly IModelLinkList list;

        public ModelLinkList(IModelLinkList list)
        {
            this.list = list;
        }

        public IEnumerator<IModelLink> GetEnumerator()
        {
            return new ModelLinkListEnumerator(this.list);
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        public IModelLink this[int index]
        {
            get => IModelLinkListHelper.Get(this.list, index);
            set => throw new InvalidOperationException();
        }

        /// <summary>
        /// Queried from the underlying list on each access, and the loops below re-read it on every
        /// iteration.
        /// </summary>
        public int Count => list.Count();

        public bool IsReadOnly => false;

        public void Add(IModelLink item)
        {
            this.list.Add(item);
        }

        public void Clear()
        {
            throw new InvalidOperationException();
        }

        /// <summary>
        /// Uses reference identity, not Equals, so an equal but distinct link object is not found.
        /// </summary>
        public bool Contains(IModelLink item)
        {
            var isContains = false;
            for (var i = 0; i < Count; i++)
            {
                if (ReferenceEquals(IModelLinkListHelper.Get(this.list, i), item))
                {

                    isContains = true;
                    break;
                }
            }

            return isContains;
        }

        /// <summary>
        /// Writes Count items starting at arrayIndex without checking the array's length first. An
        /// array that is too short throws IndexOutOfRangeException partway through.
        /// </summary>
        public void CopyTo(IModelLink[] array, int arrayIndex)
        {
            for (var i = 0; i < Count; i++)
            {
                array[arrayIndex + i] = IModelLinkListHelper.Get(this.list, i);
            }
        }

        public int IndexOf(IModelLink item)
        {
            var index = -1;
            for (var i = 0; i < Count; i++)
            {
                if (ReferenceEquals(IModelLinkListHelper.Get(list, i), item))
                {
                    index = i;
                    break;
                }
            }

            return index;
        }

        public void Insert(int index, IModelLink item)
        {
            throw new InvalidOperationException();
        }

        public bool Remove(IModelLink item)
        {
            // Removes only the first reference-equal match and reports false when the link is
            // absent.
            int index = IndexOf(item);
            if (index == -1)
            {
                return false;
            }

            RemoveAt(index);
            return true;
        }

        public void RemoveAt(int index)
        {
            this.list.Delete(index);
        }

        public IModelLink Find(string vaultGuid, string revisionGuid)
        {
            return IModelLinkListHelper.Find(this.list, vaultGuid, revisionGuid);
        }

        /// <summary>
        /// Delegates to IModelLinkListHelper.FindOrCreate with the same vault and revision key used
        /// by Find.
        /// </summary>
        public IModelLink FindOrCreate(string vaultGuid, string revisionGuid)
        {
            return IModelLinkListHelper.FindOrCreate(this.list, vaultGuid, revisionGuid);
        }
    }

    /// <summary>
    /// Walks the list by index: position starts at -1 and MoveNext increments it before comparing
    /// with the list's current count. Reset returns to the start, and Dispose drops the list
    /// reference.
    /// </summary>
    public class ModelLinkListEnumerator : IEnumerator<IModelLink>
    {
        private IModelLinkList list;
        private int position = -1;

        public ModelLinkListEnumerator(IModelLinkList list)
        {
            this.list = list;
        }

        public bool MoveNext()
        {
            position++;
            return position < list.Count();
        }

        public void Reset()
        {
            position = -1;
        }

        public IModelLink Current => IModelLinkListHelper.Get(this.list, this.position);

        object IEnumerator.Current => this.Current;

        public void Dispose()
        {
            this.list = null;
        }
    }
}
