using System.Collections;

namespace RenraNix.AutoTracker
{
    /// <summary>
    /// Enumerates the items of several collections one after the other, without copying them.
    /// </summary>
    public class JoinedCollection<T> : IEnumerable<T>
    {
        private readonly IEnumerable<T>[] _collections;

        public JoinedCollection(params IEnumerable<T>[] collections)
        {
            _collections = collections;
        }

        public IEnumerator<T> GetEnumerator()
        {
            return _collections.SelectMany(x => x).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
