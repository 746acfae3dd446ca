/*
 * Shows an invite's destination, and its shop when one is set, as pins on a map, then centres the
 * map on the destination. The constructor binds the page to the view model and subscribes to the
 * refresh-map message, which runs RefreshInviteMap with the view model's current coordinates. The
 * subscription is removed when the page disappears.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using FormsControls.Base;
using IxriLia.App.Helpers;
using IxriLia.App.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Xamarin.Forms.Xaml;
using Math = System.Math;

namespace IxriLia.App.Pages.Drivers
{
    public partial class InvitePage : ContentPage
    {
        private readonly IInvitePageViewModel _inviteViewModel;

        public InvitePage(IInvitePageViewModel inviteViewModel) {
            _inviteViewModel = inviteViewModel;
            BindingContext = inviteViewModel;
            InitializeComponent();
            // Subscribing after InitializeComponent ensures InviteMap exists when a refresh
            // message arrives.
            MessagingHelper.Subscribe<object>(this, MessagingHelper.Message.RefreshInviteMap, RefreshInviteMap);
        }

        private async void RefreshInviteMap(object sender, string s) {
            try {
                var position = new Position(_inviteViewModel.Latitude, _inviteViewModel.Longitude);
                InviteMap.Pins.Add(new Pin { Type = PinType.Place, Position = position, Label = "Destination" });

                // A ShopLatitude of exactly zero is read as no shop location, so only the
                // destination pin is added.
                if (Math.Abs(_inviteViewModel.ShopLatitude) > double.Epsilon) {
                    var pinPosition = new Position(_inviteViewModel.ShopLatitude, _inviteViewModel.ShopLongitude);
                    InviteMap.Pins.Add(new Pin { Type = PinType.Generic, Position = pinPosition, Label = "Shop" });
                }

                await Task.Delay(200);
                // The region is a six-mile radius around the destination, not the shop.
                InviteMap.MoveToRegion(MapSpan.FromCenterAndRadius(position, Xamarin.Forms.Maps.Distance.FromMiles(6)));
            }
            catch {
                // ignored
            }
        }

        protected override void OnDisappearing() {
            MessagingHelper.Unsubscribe<object>(this, MessagingHelper.Message.RefreshInviteMap);
            base.OnDisappearing();
        }

        public void OnAnimationStarted(bool isPopAnimation) { }

        public void OnAnimationFinished(bool isPopAnimation) { }

        public IPageAnimation PageAnimation { get; } = new SlidePageAnimation {
            Duration = AnimationDuration.Medium,
            Subtype = AnimationSubtype.FromBottom
        };
    }
}
