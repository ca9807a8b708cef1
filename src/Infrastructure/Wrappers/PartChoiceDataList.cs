/*
 * Adapts an IPartChoiceDataList to IList<IPartChoiceData>, reading items by index through
 * IPartChoiceDataListHelper. Add, RemoveAt and Clear forward deletions and additions to the
 * underlying list, while the indexer setter and Insert throw InvalidOperationException. Contains,
 * IndexOf and Remove compare by reference. ContainsKey and ContainsManagedPartGuid add value-based
 * lookups that enumerate this wrapper through PartChoiceDataListEnumerator.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ComponentLib;
using SingleComponentEditor.Infrastructure.Helpers;

namespace SingleComponentEditor.Infrastructure.Wrappers
{
    public class PartChoiceDataList : IList<IPartChoiceData>
    {
        private readonly IPartChoiceDataList list;

        public PartChoiceDataList(IPartChoiceDataList list)
        {
            this.list = list;
        }

        public IEnumerator<IPartChoiceData> GetEnumerator()
        {
            return new PartChoiceDataListEnumerator(this.list);
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        public IPartChoiceData this[int index]
        {
            get => IPartChoiceDataListHelper.Get(this.list, index);
            set => throw new InvalidOperationException();
        }

        public int Count => list.Count();

        public bool IsReadOnly => false;

        public void Add(IPartChoiceData item)
        {
            this.list.Add(item);
        }

        public void Clear()
        {
            // Deletes from the last index down, so the indices still to be deleted are not shifted
            // by earlier deletions.
            for (var i = this.list.Count() - 1; i >= 0; i--)
            {
                this.list.Delete(i);
            }
        }

        /// <summary>
        /// Reference identity only, so a different object with the same part data is not found.
        /// </summary>
        public bool Contains(IPartChoiceData item)
        {
            var isContains = false;
            for (var i = 0; i < Count; i++)
            {
                if (ReferenceEquals(IPartChoiceDataListHelper.Get(list, i), item))
                {
                    isContains = true;
                    break;
                }
            }

            return isContains;
        }

        /// <summary>
        /// Compares, with ordinal case-sensitive equality, against the key PartCatalogHelper
        /// computes for each item.
        /// </summary>
        public bool ContainsKey(string partKey)
        {
            return this.Any(item => PartCatalogHelper.CalculatePartUniqueKey(item) == partKey);
        }

        /// <summary>
        /// Items with a null or empty managed part GUID never match. Other items compare ignoring
        /// case, so "abc" matches "ABC".
        /// </summary>
        public bool ContainsManagedPartGuid(string guid)
        {
            return this.Any(item => !string.IsNullOrEmpty(item.GetManagedPartGUID()) &&
                                    item.GetManagedPartGUID().Equals(guid, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// No length check: the array needs Count free slots from arrayIndex onward, or an
        /// IndexOutOfRangeException is thrown.
        /// </summary>
        public void CopyTo(IPartChoiceData[] array, int arrayIndex)
        {
            for (var i = 0; i < Count; i++)
            {
                array[arrayIndex + i] = IPartChoiceDataListHelper.Get(this.list, i);
            }
        }

        public int IndexOf(IPartChoiceData item)
        {
            var index = -1;
            for (var i = 0; i < Count; i++)
            {
                if (ReferenceEquals(IPartChoiceDataListHelper.Get(list, i), item))
                {
                    index = i;
                    break;
                }
            }

            return index;
        }

        public void Insert(int index, IPartChoiceData item)
        {
            throw new InvalidOperationException();
        }

        public bool Remove(IPartChoiceData item)
        {
            // Only the first reference-equal occurrence is removed.
            var index = this.IndexOf(item);
            if (index != -1)
            {
                this.RemoveAt(index);
                return true;
            }

            return false;
        }

        public void RemoveAt(int index)
        {
            this.list.Delete(index);
        }
    }

    /// <summary>
    /// Position starts before the first item. MoveNext advances and then checks against the live
    /// count, so items added during enumeration are reached.
    /// </summary>
    public sealed class PartChoiceDataListEnumerator : IEnumerator<IPartChoiceData>
    {
        private IPartChoiceDataList list;
        private int position = -1;

        public PartChoiceDataListEnumerator(IPartChoiceDataList list)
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

        public IPartChoiceData Current => IPartChoiceDataListHelper.Get(this.list, this.position);

        object IEnumerator.Current => this.Current;

        public void Dispose()
        {
            this.list = null;
        }
    }
}
