using System.Collections;
using System.Collections.Generic;

internal static class IteratorHolders
{
    /// <summary>
    /// Enumerates currentB. The state given to the constructor is kept as it is handed in.
    /// </summary>
    internal sealed class IntIteratorOne : IEnumerable<int>
    {
        public readonly int state;
        public int currentB;

        public IntIteratorOne(int state)
        {
            this.state = state;
        }

        IEnumerator<int> IEnumerable<int>.GetEnumerator()
        {
            yield return currentB;
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return ((IEnumerable<int>)this).GetEnumerator();
        }
    }
}
