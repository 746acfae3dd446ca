using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace IxriLia.App.Library
{
    /// <summary>
    /// An observable collection that can be filled from any sequence of items.
    /// </summary>
    public class ItemsObservableCollection<T> : ObservableCollection<T>
    {
        public ItemsObservableCollection()
        {
        }

        public ItemsObservableCollection(IEnumerable<T> items) : base(items)
        {
        }
    }
}
