/*
 * Holds one factory per page type. Each factory has a static CreationClosure that must be assigned
 * before GetDefault is called, and GetDefault just invokes that closure, passing on any arguments.
 * Because the closure is static, all instances of a given factory share it, and the most recent
 * assignment replaces any earlier one. If the closure was never assigned, GetDefault throws
 * NullReferenceException. Most pages are created without arguments; the delivery pages receive an
 * order id and, for items, a shop id.
 */
using System;

namespace IxriLia.App.Pages
{
    public class OrderDetailsPageFactory
    {
        public static Func<OrderDetailsPage> CreationClosure;

        public OrderDetailsPage GetDefault()
        {
            return CreationClosure();
        }
    }

    public class DriverPageFactory
    {
        public static Func<DriversMasterDetailPage> CreationClosure;

        public DriversMasterDetailPage GetDefault()
        {
            return CreationClosure();
        }
    }

    public class DriverMenuPageFactory
    {
        public static Func<DriverMenuPage> CreationClosure;

        public DriverMenuPage GetDefault()
        {
            return CreationClosure();
        }
    }

    public class InvitePageFactory
    {
        /// <summary>
        /// The Drivers and Profile namespaces are not imported in this file, so page types from
        /// them are written fully qualified.
        /// </summary>
        public static Func<IxriLia.App.Pages.Drivers.InvitePage> CreationClosure;

        public IxriLia.App.Pages.Drivers.InvitePage GetDefault()
        {
            return CreationClosure();
        }
    }

    public class DeliveryDetailsPageFactory
    {
        /// <summary>
        /// The order id goes to the closure unchanged, so the creator decides how the page uses it;
        /// for example, GetDefault(42) calls CreationClosure(42).
        /// </summary>
        public static Func<long, IxriLia.App.Pages.Drivers.DeliveryDetailsPage> CreationClosure;

        public IxriLia.App.Pages.Drivers.DeliveryDetailsPage GetDefault(long orderId)
        {
            return CreationClosure(orderId);
        }
    }

    public class DeliveryItemsPageFactory
    {
        /// <summary>
        /// The arguments keep their order. GetDefault(7, 3) calls CreationClosure(7, 3), with 7 as
        /// the order id and 3 as the shop id.
        /// </summary>
        public static Func<long, int, DeliveryItemsPage> CreationClosure;

        /// <summary>
        /// Whether each call yields a new page or a reused one depends on the assigned closure, not
        /// on this method.
        /// </summary>
        public DeliveryItemsPage GetDefault(long orderId, int shopId)
        {
            return CreationClosure(orderId, shopId);
        }
    }

    public class OrderPageFactory
    {
        public static Func<OrderPage> CreationClosure;

        public OrderPage GetDefault()
        {
            return CreationClosure();
        }
    }

    public class OrderMasterDetailsPageFactory
    {
        public static Func<OrderMasterDetailPage> CreationClosure;

        public OrderMasterDetailPage GetDefault()
        {
            return CreationClosure();
        }
    }

    public class OrderTrackingPageFactory
    {
        public static Func<IxriLia.App.Pages.Profile.OrderTrackingPage> CreationClosure;

        public IxriLia.App.Pages.Profile.OrderTrackingPage GetDefault()
        {
            return CreationClosure();
        }
    }

    public class OrderHistoryPageFactory
    {
        public static Func<IxriLia.App.Pages.Profile.OrderHistoryPage> CreationClosure;

        public IxriLia.App.Pages.Profile.OrderHistoryPage GetDefault()
        {
            return CreationClosure();
        }
    }

    public class MyMessagesPageFactory
    {
        public static Func<IxriLia.App.Pages.Main.MyMessagesPage> CreationClosure;

        public  IxriLia.App.Pages.Main.MyMessagesPage GetDefault()
        {
            return CreationClosure();
        }
    }

    public class ProfilePageFactory
    {
        public static Func<IxriLia.App.Pages.Profile.ProfilePage> CreationClosure;

        public IxriLia.App.Pages.Profile.ProfilePage GetDefault()
        {
            return CreationClosure();
        }
    }

    public class ShopSearchPageFactory
    {
        public static Func<ShopSearchPage> CreationClosure;

        public ShopSearchPage GetDefault()
        {
            return CreationClosure();
        }
    }

    public class EnterPricePageFactory
    {
        public static Func<IxriLia.App.Pages.Drivers.EnterPricePage> CreationClosure;

        public IxriLia.App.Pages.Drivers.EnterPricePage GetDefault()
        {
            return CreationClosure();
        }
    }

    public class EditPriceBoxFactory
    {
        public static Func<IxriLia.App.Pages.Drivers.EditPriceBox> CreationClosure;

        public IxriLia.App.Pages.Drivers.EditPriceBox GetDefault()
        {
            return CreationClosure();
        }
    }

    public class ReceiptPhotoPageFactory
    {
        public static Func<IxriLia.App.Pages.Drivers.ReceiptPhotoPage> CreationClosure;

        public IxriLia.App.Pages.Drivers.ReceiptPhotoPage GetDefault()
        {
            return CreationClosure();
        }
    }

    /// <summary>
    /// Page1's constructor requires a Page1ViewModel, so whatever closure is assigned here must
    /// supply that view model.
    /// </summary>
    public class Page1Factory
    {
        public static Func<Page1> CreationClosure;

        public Page1 GetDefault()
        {
            return CreationClosure();
        }
    }
}
