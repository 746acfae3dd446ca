/*
 * Shows the order menu as an accordion: each entry in the view model's Categories becomes a
 * section, which takes its title, colour, image and sub-buttons from that category item.
 */
using Accordion;
using IxriLia.App.Library;
using IxriLia.App.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace IxriLia.App.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OrderMenuPage : ContentPage
    {
        public OrderMenuPage(OrderPageViewModel orderPageViewModel)
        {
            BindingContext = orderPageViewModel;

            InitializeComponent();

            CategoryAccordion.SetBinding(AccordionView.ItemsSourceProperty, "Categories");

            // These template paths resolve against each category item, not against the page's view
            // model.
            CategoryAccordion.Template.SetBinding(AccordionSectionView.TitleProperty, "Text");
            // The converter turns the item's BackgroundColor string into a colour, and TwoWay lets
            // section changes flow back.
            CategoryAccordion.Template.SetBinding(AccordionSectionView.CategoryColourProperty, new Binding("BackgroundColor", BindingMode.TwoWay, new StringToColorConverter()));
            CategoryAccordion.Template.SetBinding(AccordionSectionView.ItemsSourceProperty, "SubNavButtons");
            CategoryAccordion.Template.SetBinding(AccordionSectionView.CategoryImageProperty, "CategoryImage");
              CategoryAccordion.BindingContext = orderPageViewModel;
        }
 
       
 
    }
}
