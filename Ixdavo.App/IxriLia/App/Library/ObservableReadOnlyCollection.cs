/*
 * Gives a read-only view over an ObservableCollection. Enumeration, indexing and Count read
 * directly from the wrapped collection. Change subscriptions are forwarded to it, so edits made
 * through the inner collection still notify listeners of this wrapper.
 */
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace IxriLia.App.Library
{
    public class ObservableReadOnlyCollection<T> : IObservableReadOnlyCollection<T>
    {
        public ObservableCollection<T> _inner;

        public ObservableReadOnlyCollection(ObservableCollection<T> inner)
        {
            _inner = inner;
        }

        public IEnumerator<T> GetEnumerator() => _inner.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => _inner.GetEnumerator();

        public T this[int i] => _inner[i];

        public int Count => _inner.Count;

        /// <summary>
        /// Handlers attach to the inner collection itself, so raised events carry the inner
        /// collection as sender, not this wrapper.
        /// </summary>
        public event NotifyCollectionChangedEventHandler CollectionChanged
        {
            add => _inner.CollectionChanged += value;
            remove => _inner.CollectionChanged -= value;
        }
    }
}
