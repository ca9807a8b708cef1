/*
 * Adapts an IRequiredPartChoiceList to IList<IRequiredPartChoice>, reading by index through
 * IRequiredPartChoiceListHelper and matching by reference. Add, RemoveAt and Clear forward to the
 * underlying list, while the indexer setter and Insert throw InvalidOperationException.
 * GetUniqueName builds the next free "Part Choice N" name by enumerating the current choices,
 * ignoring case.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ComponentLib;

namespace SingleComponentEditor.Infrastructure.Wrappers
{
    public class RequiredPartChoiceList : IList<IRequiredPartChoice>
    {
        /// <summary>
        /// The trailing space separates the prefix from the number appended by GetUniqueName.
        /// </summary>
        private const string NewNamePrefix = "Part Choice ";
        private readonly IRequiredPartChoiceList list;

        public RequiredPartChoiceList(IRequiredPartChoiceList list)
        {
            this.list = list;
        }

        public IEnumerator<IRequiredPartChoice> GetEnumerator()
        {
            return new RequiredPartChoiceListEnumerator(this.list);
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        public IRequiredPartChoice this[int index]
        {
            get => IRequiredPartChoiceListHelper.Get(this.list, index);
            set => throw new InvalidOperationException();
        }

        public int Count => list.Count();

        public bool IsReadOnly => false;

        public void Add(IRequiredPartChoice item)
        {
            this.list.Add(item);
        }

        public void Clear()
        {
            // Deletes every choice from the end backwards, so no index shifts before it is
            // deleted.
            for (var i = this.list.Count() - 1; i >= 0; i--)
            {
                this.list.Delete(i);
            }
        }

        /// <summary>
        /// Compares references, not names.
        /// </summary>
        public bool Contains(IRequiredPartChoice item)
        {
            var isContains = false;
            for (var i = 0; i < Count; i++)
            {
                if (ReferenceEquals(IRequiredPartChoiceListHelper.Get(list, i), item))
                {
                    isContains = true;
                    break;
                }
            }

            return isContains;
        }

        /// <summary>
        /// Writes Count items from arrayIndex without checking the array's length first.
        /// </summary>
        public void CopyTo(IRequiredPartChoice[] array, int arrayIndex)
        {
            for (var i = 0; i < Count; i++)
            {
                array[arrayIndex + i] = IRequiredPartChoiceListHelper.Get(this.list, i);
            }
        }

        public int IndexOf(IRequiredPartChoice item)
        {
            int index = -1;
            for (var i = 0; i < Count; i++)
            {
                if (ReferenceEquals(IRequiredPartChoiceListHelper.Get(this.list, i), item))
                {
                    index = i;
                    break;
                }
            }

            return index;
        }

        public void Insert(int index, IRequiredPartChoice item)
        {
            throw new InvalidOperationException();
        }

        public bool Remove(IRequiredPartChoice item)
        {
            // Only the first reference-equal match is removed, and the method returns false when
            // there is none.
            var index = this.IndexOf(item);
            if (index == -1)
            {
                return false;
            }

            this.RemoveAt(index);
            return true;
        }

        public void RemoveAt(int index)
        {
            this.list.Delete(index);
        }

        public string GetUniqueName()
        {
            string uniqueName;
            // Existing names are compared ignoring case, so "part choice 1" blocks "Part Choice
            // 1".
            var currentNames = new HashSet<string>(this.Select(item => item.GetName()),
                StringComparer.OrdinalIgnoreCase);
            var index = 0;
            do
            {
                // The index is pre-incremented, so numbering starts at 1: with "Part Choice 1" and
                // "Part Choice 2" present, the result is "Part Choice 3".
                uniqueName = NewNamePrefix + ++index;
            } while (currentNames.Contains(uniqueName));

            return uniqueName;
        }
    }
}
