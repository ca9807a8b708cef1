/*
 * Adapts an IRequiredParameterList to IList<IRequiredParameter>, reading by index through
 * IRequiredParameterListHelper and matching items by reference. Add and RemoveAt forward to the
 * underlying list, while the indexer setter and Insert throw InvalidOperationException. Clear
 * removes only parameters that are neither system parameters nor from the template, so those
 * remain after it. GetUniqueName and Find support naming new parameters so that no two share a
 * name.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using ComponentLib;

namespace SingleComponentEditor.Infrastructure.Wrappers
{
    public class RequiredParameterList : IList<IRequiredParameter>
    {
        private readonly IRequiredParameterList list;

        public RequiredParameterList(IRequiredParameterList list)
        {
            this.list = list;
        }

        public IEnumerator<IRequiredParameter> GetEnumerator()
        {
            return new RequiredParameterListEnumerator(this.list);
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public IRequiredParameter this[int index]
        {
            get => IRequiredParameterListHelper.Get(this.list, index);
            set => throw new InvalidOperationException();
        }

        /// <summary>
        /// Fetched from the underlying list on every access, so loops re-read it per iteration.
        /// </summary>
        public int Count => list.Count();

        public bool IsReadOnly => false;

        public void Add(IRequiredParameter item)
        {
            this.list.Add(item);
        }

        public void Clear()
        {
            //The Clear is not supported directly by the list, so we should remove each
            for (var i = this.list.Count() - 1; i >= 0; i--)
            {
                // Walking backwards keeps the remaining indices valid after each Delete, including
                // when a protected parameter is skipped.
                var item = IRequiredParameterListHelper.Get(this.list, i);
                if (item.IsSystemParameter() || item.GetFromTemplate())
                {
                    continue;
                }

                this.list.Delete(i);
            }
        }

        /// <summary>
        /// Reference identity only, so a separate parameter with the same name does not count as
        /// contained.
        /// </summary>
        public bool Contains(IRequiredParameter item)
        {
            var isContains = false;
            for (int i = 0; i < Count; i++)
            {
                if (ReferenceEquals(IRequiredParameterListHelper.Get(this.list, i), item))
                {
                    isContains = true;
                    break;
                }
            }

            return isContains;
        }

        /// <summary>
        /// The array is not checked in advance and must have Count slots from arrayIndex onward.
        /// </summary>
        public void CopyTo(IRequiredParameter[] array, int arrayIndex)
        {
            for (var i = 0; i < Count; i++)
            {
                array[arrayIndex + i] = IRequiredParameterListHelper.Get(this.list, i);
            }
        }

        public int IndexOf(IRequiredParameter item)
        {
            var index = -1;
            for (var i = 0; i < Count; i++)
            {
                if (ReferenceEquals(IRequiredParameterListHelper.Get(list, i), item))
                {

                    index = i;
                    break;
                }
            }

            return index;
        }

        public void Insert(int index, IRequiredParameter item)
        {
            throw new InvalidOperationException();
        }

        /// <summary>
        /// Reports true whenever the item was found, because RemoveAt here deletes without the
        /// protection Clear applies.
        /// </summary>
        public bool Remove(IRequiredParameter item)
        {
            int index = IndexOf(item);
            if (index == -1)
            {
                return false;
            }

            RemoveAt(index);
            return true;
        }

        /// <summary>
        /// Unlike Clear, this deletes system and template parameters too.
        /// </summary>
        public void RemoveAt(int index)
        {
            this.list.Delete(index);
        }

        public IRequiredParameter Find(string hrid)
        {
            return IRequiredParameterListHelper.Find(list, hrid);
        }

        /// <summary>
        /// The do-while means the name always carries a number: an empty list gives "Parameter 1",
        /// and with that taken it gives "Parameter 2". Matching follows whatever comparison
        /// IRequiredParameterListHelper.Find uses.
        /// </summary>
        public string GetUniqueName()
        {
            var index = 1;
            string name;
            do
            {
                name = $"Parameter {index++}";
            } while (Find(name) != null);

            return name;
        }
    }

    /// <summary>
    /// Position starts at -1, and MoveNext increments it before checking the current count of the
    /// underlying list. Reset rewinds it, and Dispose clears the list reference.
    /// </summary>
    public class RequiredParameterListEnumerator : IEnumerator<IRequiredParameter>
    {
        private IRequiredParameterList list;
        private int position = -1;

        public RequiredParameterListEnumerator(IRequiredParameterList list)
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

        public IRequiredParameter Current => IRequiredParameterListHelper.Get(this.list, this.position);

        object IEnumerator.Current => this.Current;

        public void Dispose()
        {
            this.list = null;
        }
    }
}
