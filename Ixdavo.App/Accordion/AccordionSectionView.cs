/*
 * Builds one collapsible accordion section: a tappable header with an icon, a faint background
 * image and a title, above a content area holding one fixed-height row per item. The bindable
 * properties push their values into the header controls through static change handlers.
 * ItemsSource rebuilds the rows from the row template, which the section takes from its owning
 * AccordionView when it is constructed. Tapping the header or title toggles the section: expanding
 * animates the section's own HeightRequest from its current height to the header height plus the
 * rows, and collapsing snaps it back to the header height.
 */
using System.Collections;
using System.Linq;
using IxriLia.App.Controls;
using Xamarin.Forms;

namespace Accordion
{
    public class AccordionSectionView : StackLayout
    {
        /// <summary>
        /// Changed only by the tap command; it starts false, so the first tap expands.
        /// </summary>
        bool _isExpanded;
        readonly StackLayout _contentSubcategories;
        /// <summary>
        /// Starts at zero height so a new section shows only its header; its height is set again on
        /// each expand.
        /// </summary>
        readonly AbsoluteLayout _content;
        readonly AbsoluteLayout _header;
        readonly Image _headerIcon;
        readonly Image _headerBackground;
        readonly ExtendedLabel _headerTitle;
        readonly ContentView _headerRight;
        /// <summary>
        /// Copied from the parent's SubTemplate in the constructor, so assigning the parent's
        /// SubTemplate later does not reach sections already built.
        /// </summary>
        private readonly DataTemplate _template;

        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create(nameof(ItemsSource), typeof(IList), typeof(AccordionSectionView), null,
                propertyChanged: PopulateList);

        public IList ItemsSource
        {
            get { return (IList)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }


        public static readonly BindableProperty TitleProperty =
            BindableProperty.Create(nameof(Title), typeof(string), typeof(AccordionSectionView), null,
                propertyChanged: ChangeTitle);

        public static readonly BindableProperty CategoryColourProperty =
            BindableProperty.Create(nameof(CategoryColour), typeof(Color), typeof(AccordionSectionView),
                default(Color), propertyChanged: ChangeCategoryColour);

        public static readonly BindableProperty CategoryImageProperty =
            BindableProperty.Create(nameof(CategoryImage), typeof(string), typeof(AccordionSectionView), null,
                propertyChanged: ChangeCategoryImage);

        /// <summary>
        /// Given to every row in PopulateList and also used to size the expanded content, so the
        /// two stay in step; with 4 rows the content is 4 * 40 = 160 high.
        /// </summary>
        private int _subcategoryHeight = 40;

        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        public Color CategoryColour
        {
            get
            {
               return (Color)GetValue(CategoryColourProperty);
            }

            set
            {
                SetValue(CategoryColourProperty, value);
            }
        }

        public string CategoryImage
        {
            get
            {
                return (string)GetValue(CategoryImageProperty);
            }
            set
            {
                SetValue(CategoryImageProperty, value);
            }
        }

        public AccordionSectionView(AccordionView parent)
        {
            _contentSubcategories = new StackLayout
            {
                Padding = 0,
                Spacing = 0,
                Margin = 0,
                HorizontalOptions = LayoutOptions.FillAndExpand
               
            };

            _content = new AbsoluteLayout
            {
                HeightRequest = 0,
                Padding = 0,
                Margin = 0,
                BackgroundColor = Color.White,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            _header = new AbsoluteLayout
            {
                BackgroundColor = Color.White,
                HeightRequest = 50
            };


            _headerIcon = new Image
            {
                WidthRequest = 50,
                HeightRequest = 50,
                VerticalOptions = LayoutOptions.Center,
            };


            _headerBackground = new Image
            {
                Opacity = 0.17,
                Aspect = Aspect.AspectFill,
                VerticalOptions = LayoutOptions.FillAndExpand,
            };


            _headerTitle = new ExtendedLabel
            {
                FontName = "OpenSans-Light.ttf",
                FontSize = 16,
                TextColor = Color.Black,
                VerticalTextAlignment = TextAlignment.Center,
                
                HeightRequest = 50,
            };




            _headerRight = new ContentView
            {
                Padding = new Thickness(15, 0, 0, 0),
                HeightRequest = 50
            };



            _template = parent.SubTemplate;


            _content.Children.Add(_contentSubcategories);


            // The background image fills the whole header, behind the icon and the title.
            _header.Children.Add(_headerBackground, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);

            // The icon sits at proportional position (0, 1) with an absolute width of 50 and a
            // proportional height of 1, so it is pinned to the left edge and spans the full header
            // height.
            _header.Children.Add(_headerIcon,
                new Rectangle(0, 1, 50, 1), AbsoluteLayoutFlags.PositionProportional | AbsoluteLayoutFlags.HeightProportional);




            _headerRight.Content = _headerTitle;

            // The title holder starts 51 units from the left, just past the 50-wide icon, with
            // proportional width and an absolute height of 50; its 15-unit left padding adds more
            // space before the text.
            _header.Children.Add(_headerRight, new Rectangle(51, 1, 1, 50),
            AbsoluteLayoutFlags.YProportional | AbsoluteLayoutFlags.WidthProportional);

            Spacing = 0;
            Children.Add(_header);
            Children.Add(_content);

            var tapRecognizer = new TapGestureRecognizer
            {
                Command = new Command(() =>
                {
                    if (_isExpanded)
                    {
                        // minimize
                        HeightRequest = _header.Height;
                        // Collapsing jumps straight to the header height without animation; the
                        // rows stay built and are only hidden.
                        _content.IsVisible = false;
                        _isExpanded = false;
                    }
                    else
                    {
                        _content.IsVisible = true;
                        
                        // Content height is recomputed from the current row count on every expand,
                        // so rows rebuilt since the last tap are measured correctly.
                        _content.HeightRequest = _contentSubcategories.Children.Count * _subcategoryHeight;
                        // Widths are copied from the header's measured width, which holds a real
                        // value only after the header has been laid out.
                        _content.WidthRequest = _header.Width;

                        _contentSubcategories.WidthRequest = _header.Width;
                        void DropSize(double d) => HeightRequest = d;
                        // Animates from the section's current Height to the header height plus the
                        // rows; with a 50-high header and 3 rows the target is 50 + 3 * 40 = 170.
                        var dropSize = new Animation(DropSize, Height,
                            _header.Height + _contentSubcategories.Children.Count * _subcategoryHeight, Easing.Linear);

                        // The animation is committed only when rows exist, which also keeps the
                        // rate's division by the row count away from zero; with no rows the
                        // section height is left as it was. The rate is 20 divided by the row
                        // count in integer arithmetic, for example 4 rows give 5 ms per frame, and
                        // the animation runs for 350 ms with a bouncing ease.
                        if (_contentSubcategories.Children.Any())
                            dropSize.Commit(_content, "DropSize", (uint)(20 / _contentSubcategories.Children.Count), 350,
                                Easing.BounceOut);

                        _isExpanded = true;
                    }
                })
            };

            // The same recognizer is attached to both the header and the title holder, so a tap
            // anywhere on the header toggles the section.
            _header.GestureRecognizers.Add(tapRecognizer);
            _headerRight.GestureRecognizers.Add(tapRecognizer);

          
        }

        void ChangeTitle()
        {
            _headerTitle.Text = Title;
        }

        void ChangeCategoryImage()
        {
            // File names are built from CategoryImage; for "food" the icon is food_icon_white.png
            // and the background is bkg_food.jpg.
            _headerIcon.Source = CategoryImage + "_icon_white.png";
            _headerBackground.Source = "bkg_" + CategoryImage + ".jpg";
        }

        void ChangeCategoryColour()
        {
            // The colour fills the area behind the icon image, not the whole header.
            _headerIcon.BackgroundColor = CategoryColour;
        }

        /// <summary>
        /// Rows are rebuilt from the sub template on every change. A null ItemsSource leaves no
        /// rows.
        /// </summary>
        void PopulateList()
        {
            _contentSubcategories.Children.Clear();
            if (ItemsSource == null) return;

            foreach (var item in ItemsSource)
            {
                // The template's content is cast to View, so the row template must produce a View
                // or this cast throws.
                var c = (View)_template.CreateContent();
                c.BindingContext = item;
                // Each row is forced to the shared row height, which the expand animation relies
                // on when it multiplies the row count by that height.
                c.HeightRequest = _subcategoryHeight;
                _contentSubcategories.Children.Add(c);
            }
        }


        /// <summary>
        /// Static callbacks registered with the bindable properties: each casts the owner back to a
        /// section and calls the instance method of the same name, returning early when the old and
        /// new values are the same object.
        /// </summary>
        static void ChangeTitle(BindableObject bindable, object oldValue, object newValue)
        {
            if (oldValue == newValue)
            {
                return;
            }

            ((AccordionSectionView)bindable).ChangeTitle();
        }

        static void ChangeCategoryColour(BindableObject bindable, object oldValue, object newValue)
        {
            if (oldValue == newValue)
            {
                return;
            }

            ((AccordionSectionView)bindable).ChangeCategoryColour();
        }

        static void ChangeCategoryImage(BindableObject bindable, object oldValue, object newValue)
        {
            if (oldValue == newValue)
            {
                return;
            }

            ((AccordionSectionView)bindable).ChangeCategoryImage();
        }

        /// <summary>
        /// Runs when ItemsSource is assigned a different list; adding or removing items inside the
        /// same list does not call it, so the rows are not rebuilt.
        /// </summary>
        static void PopulateList(BindableObject bindable, object oldValue, object newValue)
        {
            if (oldValue == newValue)
            {
                return;
            }

            ((AccordionSectionView)bindable).PopulateList();
        }

    }
}
