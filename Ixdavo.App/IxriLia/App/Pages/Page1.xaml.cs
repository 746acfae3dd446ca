/*
 * Sets the given view model as the binding context before building the XAML, then forces a full
 * garbage collection at the end of construction.
 */
namespace IxriLia.App.Pages
{
    using System;
    using Controllers;
    using ViewModels;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Page1 : ContentPage
    {
        public Page1(Page1ViewModel page1ViewModel)
        {
            BindingContext = page1ViewModel;
            InitializeComponent();
            GC.Collect();
        }

        ~Page1()
        {
        }
    }
}
