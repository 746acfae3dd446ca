/*
 * Shows one view per item of ItemsSource, built from ItemTemplate, in a stack. A new source, any
 * collection event on it, or a new template rebuilds every child from scratch. Tapping a child
 * writes its item to SelectedItem, which binds two-way by default.
 */
using System.Collections;
using System.Collections.Specialized;
using Xamarin.Forms;

namespace IxriLia.App.Library
{
    /// <summary>
    /// A stack that builds one child from ItemTemplate for each item of ItemsSource; tapping a child
    /// makes its item the SelectedItem.
    /// </summary>
    public class ItemsStack : StackLayout
    {
        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(ItemsStack), null,
                propertyChanged: (b, o, n) => ((ItemsStack)b).OnItemsSourceChanged((IEnumerable)o, (IEnumerable)n));

        public static readonly BindableProperty ItemTemplateProperty =
            BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate), typeof(ItemsStack), null,
                propertyChanged: (b, o, n) => ((ItemsStack)b).Build());

        public static readonly BindableProperty SelectedItemProperty =
            BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(ItemsStack), null, BindingMode.TwoWay);

        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public DataTemplate ItemTemplate
        {
            get { return (DataTemplate)GetValue(ItemTemplateProperty); }
            set { SetValue(ItemTemplateProperty, value); }
        }

        public object SelectedItem
        {
            get { return GetValue(SelectedItemProperty); }
            set { SetValue(SelectedItemProperty, value); }
        }

        private void OnItemsSourceChanged(IEnumerable oldItems, IEnumerable newItems)
        {
            // Moving the handler from the old collection to the new one stops a replaced source
            // from still triggering rebuilds.
            if (oldItems is INotifyCollectionChanged oldObservable)
                oldObservable.CollectionChanged -= OnCollectionChanged;
            if (newItems is INotifyCollectionChanged newObservable)
                newObservable.CollectionChanged += OnCollectionChanged;
            Build();
        }

        /// <summary>
        /// Every add, remove or reset rebuilds all children, so the cost of a change grows with the
        /// length of the list.
        /// </summary>
        private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e) => Build();

        private void Build()
        {
            // Children are cleared first, so a null source or a null template leaves the stack
            // empty rather than showing stale views.
            Children.Clear();
            if (ItemsSource == null || ItemTemplate == null)
                return;

            foreach (var item in ItemsSource)
            {
                var content = ItemTemplate.CreateContent();
                // A template may yield a ViewCell, as list templates do, and then its inner View
                // is used; otherwise the content must itself be a View.
                var view = content is ViewCell cell ? cell.View : (View)content;
                view.BindingContext = item;
                var tap = new TapGestureRecognizer();
                // The lambda captures this loop's item, so each child selects its own item.
                tap.Tapped += (s, e) => SelectedItem = item;
                view.GestureRecognizers.Add(tap);
                Children.Add(view);
            }
        }
    }
}
