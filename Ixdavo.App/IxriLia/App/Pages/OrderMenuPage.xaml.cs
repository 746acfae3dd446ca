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

            AccordionView1.SetBinding(AccordionView.ItemsSourceProperty, "Categories");

            AccordionView1.Template.SetBinding(AccordionSectionView.TitleProperty, "Text");
            AccordionView1.Template.SetBinding(AccordionSectionView.CategoryColourProperty, new Binding("BackgroundColor", BindingMode.TwoWay, new StringToColorConverter()));
            AccordionView1.Template.SetBinding(AccordionSectionView.ItemsSourceProperty, "SubNavButtons");
            AccordionView1.Template.SetBinding(AccordionSectionView.CategoryImageProperty, "CategoryImage");
              AccordionView1.BindingContext = orderPageViewModel;
        }
 
       
 
    }
}
