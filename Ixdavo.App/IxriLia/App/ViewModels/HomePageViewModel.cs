using System;
using System.Windows.Input;
using IxriLia.App.Base;
using Acr.UserDialogs;
using Xamarin.Forms;

namespace IxriLia.App.ViewModels
{
    internal class HomePageViewModel : BaseViewModel
    {
        private int _count;
        private string _test;


        public HomePageViewModel()
        {
            ShowAlertCommand = new Command(async () => {
                await UserDialogs.Instance.AlertAsync("Test alert", "Alert Title", "CHANGE ME!");
                Test = "Returned from alert!";
            });

            Test = "Test";
            Count = 0;
        }

        public ICommand ShowAlertCommand { get; set; }

        public string Test
        {
            get => _test;
            set => SetProperty(ref _test, value);
        }

        public int Count
        {
            get => _count;
            set => SetProperty(ref _count, value);
        }
    }
}
