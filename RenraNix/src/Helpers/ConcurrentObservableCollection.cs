using System.Collections.ObjectModel;
using System.Windows;
using RenraNix.DispatcherWrapper;

namespace RenraNix.Helpers
{
    /// <summary>
    /// An observable collection that threads other than the interface thread can add to.
    /// </summary>
    public class ConcurrentObservableCollection<T> : ObservableCollection<T>
    {
        public ConcurrentObservableCollection(IEnumerable<T> collection) : base(collection)
        {
        }

        /// <summary>
        /// Adds the item on the interface thread, since views bound to the collection only take
        /// changes from there.
        /// </summary>
        public void AddSafe(T item, IDispatcherWrapper dispatcherWrapper)
        {
            dispatcherWrapper.Invoke(Application.Current, () => Add(item));
        }
    }
}
