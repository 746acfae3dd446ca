/*
 * Registers the app's services, controllers and view models with a Ninject kernel so they can be
 * resolved by interface or by concrete type. Load runs all the bindings in one pass. Services are
 * mapped from interface to implementation, while the main page and the view models are bound to
 * themselves. Bindings marked InSingletonScope hand out one shared instance per kernel, so their
 * state persists across resolutions; the others yield a fresh instance each time.
 */
using Ninject.Modules;
using IxriLia.App.Controllers;
using IxriLia.App.ViewModels;
using IxriLia.App.ViewModels.Profile;
using IxriLia.App.ViewModels.Main;
using IxriLia.App.Pages;
using IxriLia.App.Model.Helpers;
using IxriLia.App.Model.Repository;
using IxriLia.App.Model.Drivers;
using IxriLia.App.Model.Authentication;
using IxriLia.App.Model.Orders;
using IxriLia.App.Data.Transfer;
using IxriLia.App.Data.Repository;
using Ixdavo.App.Interfaces;
using IxriLia.App;

namespace Ixdavo.App.Modules
{
    public class ProgramModule : NinjectModule
    {
        public override void Load()
        {
            // Shared singletons, so every consumer of settings or navigation gets the same object.
            Bind<IAppSettings>().To<AppSettings>().InSingletonScope();
            Bind<INavigationController>().To<NavigationController>().InSingletonScope();
            // No scope is given here, as for the providers below, so Ninject creates a new
            // instance on each resolution.
            Bind<IAlertController>().To<AlertController>();
            Bind<IDeliveryDetailsRepository>().To<DeliveryDetailsRepository>();

            Bind<ICartRepository>().To<CartRepository>();
            Bind<IAuthenticationProvider>().To<AuthenticationProvider>();
            Bind<IDriverProvider>().To<DriverProvider>();
            Bind<IOrderProvider>().To<OrderProvider>();
            Bind<ITransferProvider>().To<TransferProvider>();
            Bind<IPhoneCall>().To<PhoneCall>();


            Bind<MainMasterDetailPage>().ToSelf();
            Bind<LoginViewModel>().ToSelf().InSingletonScope();
            Bind<DriverMenuViewModel>().ToSelf().InSingletonScope();
            Bind<InvitePageViewModel>().ToSelf().InSingletonScope();
            Bind<DeliveryDetailsViewModel>().ToSelf().InSingletonScope();
            Bind<DeliveryItemsViewModel>().ToSelf().InSingletonScope();
            Bind<EditPriceBoxViewModel>().ToSelf().InSingletonScope();
            Bind<OrderPageViewModel>().ToSelf().InSingletonScope();
            Bind<OrderDetailsViewModel>().ToSelf().InSingletonScope();
            Bind<ShopSearchViewModel>().ToSelf().InSingletonScope();
            Bind<MainSidebarViewModel>().ToSelf().InSingletonScope();
            Bind<WelcomeViewModel>().ToSelf().InSingletonScope();
            Bind<OrderTrackingViewModel>().ToSelf().InSingletonScope();
            Bind<MyMessagesViewModel>().ToSelf().InSingletonScope();

            // These view models are also bound to interfaces, so consumers can depend on the
            // contract rather than the class.
            Bind<IReceiptPhotoViewModel>().To<ReceiptPhotoViewModel>().InSingletonScope();
            Bind<IInvitePageViewModel>().To<InvitePageViewModel>().InSingletonScope();


        }
    }
}
