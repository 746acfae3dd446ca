/*
 * Indexed read-only collection that raises change notifications; T is covariant because it only
 * appears as output.
 */
using System.Collections.Generic;
using System.Collections.Specialized;

namespace IxriLia.App.Library
{
    public interface IObservableReadOnlyCollection<out T> : IEnumerable<T>, INotifyCollectionChanged
    {
        T this[int i] { get; }
        int Count { get; }
    }
}
