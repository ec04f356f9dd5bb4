// Small replacement for Wintellect's PowerCollections Set<T>, which no package registry serves
// here: only the members that barracudalib calls, handing on to HashSet<T>.
using System.Collections;
using System.Collections.Generic;

namespace Wintellect.PowerCollections
{
    public class Set<T> : IEnumerable<T>
    {
        private readonly HashSet<T> items = new HashSet<T>();

        public bool Add(T item)
        {
            return items.Add(item);
        }

        public bool Remove(T item)
        {
            return items.Remove(item);
        }

        public IEnumerator<T> GetEnumerator()
        {
            return items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
