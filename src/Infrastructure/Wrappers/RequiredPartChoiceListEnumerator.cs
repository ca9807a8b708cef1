/*
 * Adapts IRequiredPartChoiceList, which is read through Count() and an indexed helper, to
 * IEnumerator<IRequiredPartChoice> so that foreach and LINQ can walk it.
 */
using System.Collections;
using System.Collections.Generic;
using ComponentLib;

namespace SingleComponentEditor.Infrastructure.Wrappers
{
    public sealed class RequiredPartChoiceListEnumerator : IEnumerator<IRequiredPartChoice>
    {
        private IRequiredPartChoiceList list;
        private int position = -1;

        public RequiredPartChoiceListEnumerator(IRequiredPartChoiceList list)
        {
            this.list = list;
        }

        public bool MoveNext()
        {
            position++;
            // Count() is asked again on every step. For a three-item list this returns true at
            // positions 0, 1 and 2 and false at 3.
            return position < list.Count();
        }

        public void Reset()
        {
            position = -1;
        }

        /// <summary>
        /// Read at the current position; before the first MoveNext the position is -1.
        /// </summary>
        public IRequiredPartChoice Current => IRequiredPartChoiceListHelper.Get(this.list, this.position);

        object IEnumerator.Current => this.Current;

        public void Dispose()
        {
            // The list is dropped here, so MoveNext after Dispose throws NullReferenceException.
            this.list = null;
        }
    }
}
