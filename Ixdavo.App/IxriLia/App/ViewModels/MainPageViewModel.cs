using System;
using System.Windows.Input;
using IxriLia.App.Base;
using Acr.UserDialogs;
using Xamarin.Forms;

namespace IxriLia.App.ViewModels
{
    internal class MainPageViewModel : BaseViewModel
    {
        private int _count;
        private string _test;


        public MainPageViewModel()
        {
            Button1Command = new Command(async () => {
                await UserDialogs.Instance.AlertAsync("Test alert", "Alert Title", "CHANGE ME!");
                Test = "Returned from alert!";
            });

            Test = "Test";
            Count = 0;
        }

        public ICommand Button1Command { get; set; }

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
