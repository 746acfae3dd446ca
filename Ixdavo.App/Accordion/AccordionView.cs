/*
 * Hosts a vertical, scrollable stack of accordion sections, one for each item in ItemsSource, and
 * gives each section its item as BindingContext. Sections come from Template, which builds an
 * AccordionSectionView around this view. Each section copies SubTemplate when it is created and
 * uses it to build its rows, so SubTemplate must be set before ItemsSource is assigned.
 */
using System.Collections;
using Xamarin.Forms;

namespace Accordion
{
    public class AccordionView : ScrollView
    {
        /// <summary>
        /// A spacing of 1 leaves a thin gap between sections.
        /// </summary>
        readonly StackLayout _layout = new StackLayout { Spacing = 1};
        private DataTemplate _template;

        public DataTemplate Template
        {
            get { return _template; }
            set
            {
                _template = value;
            }
        } 
        public DataTemplate SubTemplate { get; set; }
        private DataTemplate _subTemplate;
        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create(nameof(ItemsSource), typeof(IList), typeof(AccordionSectionView), null,
                propertyChanged: PopulateList);

        public IList ItemsSource
        {
            get { return (IList)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public AccordionView()
        {
            // Without a supplied template, the rows of every section use DefaultTemplate.
            SubTemplate = new DataTemplate(typeof(DefaultTemplate));
            Template = new DataTemplate(() => new AccordionSectionView(this));

            Content = _layout;
        }

        /// <summary>
        /// The supplied template becomes the row template for every section; the sections
        /// themselves are still AccordionSectionView.
        /// </summary>
        public AccordionView(DataTemplate itemTemplate)
        {
            SubTemplate = itemTemplate;
            Template = new DataTemplate(() => new AccordionSectionView(this));
            Content = _layout;
        }


        /// <summary>
        /// Rebuilds every section from scratch and gives each its item as BindingContext.
        /// A null ItemsSource leaves no sections.
        /// </summary>
        void PopulateList()
        {
            _layout.Children.Clear();
            if (ItemsSource == null) return;

            foreach (var item in ItemsSource)
            {
                // Template's content is cast to View, so a replacement Template must produce a
                // View.
                var c = (View)Template.CreateContent();
                c.BindingContext = item;
                _layout.Children.Add(c);
            }
        }

        static void PopulateList(BindableObject bindable, object oldValue, object newValue)
        {
            if (oldValue == newValue)
            {
                return;
            }

            ((AccordionView)bindable).PopulateList();
        }
    }
}
