/*
 * Holds a Loading flag, set through SetProperty, and a BackCommand whose action is empty.
 */
using System.Windows.Input;
using IxriLia.App.Base;
using Xamarin.Forms;
using IxriLia.App.Controllers;
using IxriLia.App.Model.Orders;
using IxriLia.App.Helpers;
using Acr.UserDialogs;
using Plugin.DeviceInfo;
using Ixdavo.App.Data;
using TK.CustomMap;
using Ixdavo.App.Data.Services.GeoLocation;
using Xamarin.Forms.Maps;
using IxriLia.App.Model.Helpers;
using Position = TK.CustomMap.Position;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;

namespace IxriLia.App.ViewModels
{
    public class MainSidebarViewModel : BaseViewModel
    {
        private bool _loading;

        public MainSidebarViewModel()
        {
        }

        public bool Loading
        {
            get => _loading;
            set => SetProperty(ref _loading, value);
        }

        /// <summary>
        /// Each read builds a new Command with an empty body, so executing it has no effect.
        /// </summary>
        public ICommand BackCommand => new Command(() =>
        {
        });
    }
}
