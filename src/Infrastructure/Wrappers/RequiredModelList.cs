/*
 * Adapts an IRequiredModelList to IList<IRequiredModel>, with indexed reads through
 * IRequiredModelListHelper and reference-equality membership. Add forwards to the underlying list,
 * while the indexer setter, Clear and Insert throw InvalidOperationException. RemoveAt silently
 * keeps system models and models that came from the template, and Remove detects that by comparing
 * counts. Find and GetUniqueHrid look models up by HRID so new models can get names not already in
 * use.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using ComponentLib;

namespace SingleComponentEditor.Infrastructure.Wrappers
{
    public class RequiredModelList : IList<IRequiredModel>
    {
        private readonly IRequiredModelList list;

        public RequiredModelList(IRequiredModelList list)
        {
            this.list = list;
        }

        public IEnumerator<IRequiredModel> GetEnumerator()
        {
            return new RequiredModelListEnumerator(list);
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public IRequiredModel this[int index]
        {
            get => IRequiredModelListHelper.Get(this.list, index);
            set => throw new InvalidOperationException();
        }

        /// <summary>
        /// Read from the underlying list each time, including once per loop iteration below.
        /// </summary>
        public int Count => list.Count();

        public bool IsReadOnly => false;

        public void Add(IRequiredModel item)
        {
            this.list.Add(item);
        }

        public void Clear()
        {
            throw new InvalidOperationException();
        }

        /// <summary>
        /// Matches by reference identity, not by HRID.
        /// </summary>
        public bool Contains(IRequiredModel item)
        {
            var isContains = false;
            for (var i = 0; i < Count; i++)
            {
                if (ReferenceEquals(IRequiredModelListHelper.Get(list, i), item))
                {
                    isContains = true;
                    break;
                }
            }

            return isContains;
        }

        /// <summary>
        /// Needs Count free slots from arrayIndex onward, since the array length is not checked
        /// first.
        /// </summary>
        public void CopyTo(IRequiredModel[] array, int arrayIndex)
        {
            for (var i = 0; i < Count; i++)
            {
                array[arrayIndex + i] = IRequiredModelListHelper.Get(this.list, i);
            }
        }

        public int IndexOf(IRequiredModel item)
        {
            var index = -1;
            for (var i = 0; i < Count; i++)
            {
                if (ReferenceEquals(IRequiredModelListHelper.Get(list, i), item))
                {
                    index = i;
                    break;
                }
            }

            return index;
        }

        public void Insert(int index, IRequiredModel item)
        {
            throw new InvalidOperationException();
        }

        public bool Remove(IRequiredModel item)
        {
            var index = IndexOf(item);
            if (index == -1)
            {
                return false;
            }

            // RemoveAt may refuse to delete a protected model, so success is judged by whether the
            // count actually dropped rather than assumed.
            var count = Count;
            RemoveAt(index);
            return Count < count;
        }

        /// <summary>
        /// System models and template models are skipped without an error. Callers learn of a skip
        /// only through Remove's result or by checking Count.
        /// </summary>
        public void RemoveAt(int index)
        {
            var item = IRequiredModelListHelper.Get(this.list, index);
            if (item.GetIsSystemModel() || item.GetFromTemplate())
            {
                return;
            }

            this.list.Delete(index);
        }

        public IRequiredModel Find(string hrid)
        {
            return IRequiredModelListHelper.Find(this.list, hrid);
        }

        /// <summary>
        /// Tries the bare kind first, then appends a counter from 1: with "PCB" and "PCB 1" taken,
        /// it returns "PCB 2".
        /// </summary>
        public string GetUniqueHrid(string modelKind)
        {
            var hrid = modelKind;
            var count = 1;
            while (Find(hrid) != null)
            {
                hrid = $"{modelKind} {count++}";
            }

            return hrid;
        }
    }

    /// <summary>
    /// Index-based enumerator: position starts at -1, and MoveNext advances it and then compares
    /// with the live count. Reset rewinds, and Dispose drops the list reference.
    /// </summary>
    public class RequiredModelListEnumerator : IEnumerator<IRequiredModel>
    {
        private IRequiredModelList list;
        private int position = -1;

        public RequiredModelListEnumerator(IRequiredModelList list)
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

        public IRequiredModel Current => IRequiredModelListHelper.Get(this.list, this.position);

        object IEnumerator.Current => this.Current;

        public void Dispose()
        {
            this.list = null;
        }
    }
}
