// Customer jobs J9 to J13: a shop's order page, cart, checkout, order details, payment page.
using System;
using System.Collections.Generic;
using System.Linq;
using Ixdavo.Phone;
using Ixdavo.Tests.Support;
using IxriLia.App.Data.Repository;
using Xamarin.Forms;
using XLabs.Forms.Controls;
using Xunit;

namespace Ixdavo.Tests
{
    /// <summary>
    /// Jobs J9 to J12 each start their own server and a separate phone process with a fresh data
    /// folder, so their carts do not mix; J13 drives the one in-process phone instead.
    /// </summary>
    public class OrderTests
    {
        // Welcome page: NW10 shops, then the milk search on Harlesden Fresh's order page (a short page).
        private static readonly string[] ToShop = { "type 8 NW10 4AB", "tap 9", "tap 6" };
        /// <summary>
        /// Scripts are built by appending to earlier ones, so ToMilk and ToDetails repeat every
        /// step of the scripts before them, and a change to an early step moves where every later
        /// script ends up.
        /// </summary>
        private static readonly string[] ToMilk = ToShop.Concat(new[] { "tap 3", "type 2 milk", "tap 2" }).ToArray();

        // Milk search, 8 x semi-skimmed (£10.00, the minimum), the cart, Checkout, sign in: order details.
        private static readonly string[] ToDetails = ToMilk.Concat(Enumerable.Repeat("tap 15", 7).Prepend("tap 14"))
            .Concat(new[] { "tap 21", "tap 14", "type 2 customer@ixdavo.example", "type 4 customer123", "tap 5", "wait" }).ToArray();

        /// <summary>
        /// Returns a new array and leaves the shared static scripts unchanged, so each test can
        /// extend the same start in its own way.
        /// </summary>
        private static string[] With(string[] start, params string[] more) => start.Concat(more).ToArray();

        [Fact]
        public void J9_OrderNowListsCategoriesProductsMorePagesAndSearch()
        {
            using var server = new ServerProcess();
            // One phone process runs the whole script and then quits; the assertions after it only
            // slice its transcript with After, which takes the text between a command's echo and
            // the next echo.
            var run = PhoneProcess.Run(server, Build.TempDir(), With(ToShop, "tap 5", "menu", "tap 17", "tap 3", "type 2 milk", "tap 2", "type 2 milk & eggs", "tap 2"));

            // ToShop ends with tap 6, so its first occurrence is the order page as it stands
            // before any of the extra commands.
            var order = PhoneProcess.After(run, "tap 6");
            Assert.DoesNotContain("error", order);
            Assert.Contains("== Order ==", order);
            Assert.Contains("4. Vegetables", order);
            Assert.Contains("Potatoes", order);
            Assert.Contains("Still Water", order); // the last page: loaded when the list's end was reached
            var fruit = PhoneProcess.After(run, "tap 5");
            Assert.Contains("Fruit - Citrus", fruit);
            Assert.DoesNotContain("Potatoes", fruit);
            Assert.Contains("Cakes and Pastries", PhoneProcess.After(run, "menu")); // accordion
            var bread = PhoneProcess.After(run, "tap 17");
            Assert.Contains("Bakery - Bread", bread);
            Assert.DoesNotContain("Croissants", bread);
            var milk = PhoneProcess.After(run, "tap 2");
            Assert.Contains("Whole Milk", milk);
            Assert.DoesNotContain("Bread", milk);
            // The search text arrives form-encoded, with the space as + and & as %26, so the
            // ampersand reaches the server as part of the text and does not split the query.
            Assert.True(server.Received("&search=milk+%26+eggs&page=1")); // the whole text, and the page after it
        }

        [Fact]
        public void J10_CartChangesAreKeptAcrossRestartsWithTheServersTotals()
        {
            using var server = new ServerProcess();
            var data = Build.TempDir();
            // The data folder is kept so that the second run below starts from what this run
            // stored.
            var first = PhoneProcess.Run(server, data, With(ToMilk, "tap 14", "tap 15", "tap 15", "tap 14", "tap 21"));
            Assert.Contains("2 x £1.25", PhoneProcess.After(first, "tap 14", 2));
            Assert.Contains("22. 2\n", PhoneProcess.After(first, "tap 14", 2));
            var cart = PhoneProcess.After(first, "tap 21");
            // The £10.00 minimum less £7.50 leaves a £2.50 sub total, which is two items at £1.25;
            // the figures below fit 2.50 + 2.99 = 5.49.
            Assert.Contains("Add £7.50 more to reach the minimum order of £10.00.", cart);
            Assert.Contains("£2.50", cart);
            Assert.Contains("£2.99", cart);
            Assert.Contains("£5.49", cart);

            // After the restart: semi-skimmed removed, 2 x whole milk (£1.30), the cart.
            var second = PhoneProcess.Run(server, data, With(ToMilk, "tap 14", "tap 14", "tap 19", "tap 20", "tap 21"));
            // This run's only tap 2 is the milk search, before any change, so the line still at 2
            // x £1.25 shows that the quantity came back from the stored cart.
            var again = PhoneProcess.After(second, "tap 2");
            Assert.Contains("2 x £1.25", again);
            Assert.Contains("22. 2\n", again);
            // 2 × £1.30 = £2.60, and the text only matches when both decimal places are printed.
            Assert.Contains("£2.60", PhoneProcess.After(second, "tap 21")); // the Sub Total keeps its pence
        }

        [Fact]
        public void J11_CheckoutGivesTheServersMessageThenSignsInAndOpensOrderDetails()
        {
            using var server = new ServerProcess();
            // Semi-skimmed and whole milk; in the cart whole milk is removed, semi-skimmed raised to 8.
            var run = PhoneProcess.Run(server, Build.TempDir(), With(ToMilk, "tap 14", "tap 20", "tap 22", "tap 6", "tap 14", "ok",
                "tap 4", "tap 4", "tap 4", "tap 4", "tap 4", "tap 4", "tap 4", "tap 14",
                "type 2 customer@ixdavo.example", "type 4 customer123", "tap 5"));

            Assert.Contains("Whole Milk", PhoneProcess.After(run, "tap 22"));
            Assert.DoesNotContain("Whole Milk", PhoneProcess.After(run, "tap 6", 2));
            // The £10.00 minimum less £8.75 leaves £1.25, which is the one semi-skimmed left once
            // whole milk is removed.
            Assert.Contains("[Alert] The minimum order is £10.00. Please add £8.75 more.", PhoneProcess.After(run, "tap 14", 2));
            // The seventh tap 4 is the last raise: one plus seven makes 8, and 8 × £1.25 = £10.00
            // meets the minimum.
            Assert.Contains("8 x £1.25", PhoneProcess.After(run, "tap 4", 7));
            // The third tap 14 is Checkout after the raises; with the minimum met, it leads to
            // sign-in instead of an alert.
            Assert.Contains("== Sign In ==", PhoneProcess.After(run, "tap 14", 3));
            var details = PhoneProcess.After(run, "tap 5");
            Assert.Contains("== Delivery Details ==", details);
            // "1 items" counts cart lines, not units: here that is eight of a single product.
            Assert.Contains("from Harlesden Fresh: 1 items, £10.00", details);
        }

        [Fact]
        public void J12_OrderDetailsLookupChecksVoucherAndPayPalConfirmation()
        {
            using var server = new ServerProcess();
            // Each "ok" dismisses the alert raised by the command before it, so the commands that
            // follow act on the page again.
            var run = PhoneProcess.Run(server, Build.TempDir(), With(ToDetails, "tap 28", "ok",
                "type 9 ZZ9 9ZZ", "tap 10", "ok", "type 9 NW10 5QD", "tap 10", "type 9 NW10 4AB", "tap 10", "pick 11 0",
                "tap 33", "ok", "type 19 07700 900001", "pick 29 1", "tap 31", "type 32 NOPE", "tap 34", "ok", "type 32 save5", "tap 34"));

            Assert.Contains("[Alert] Please select your address.", PhoneProcess.After(run, "tap 28"));
            // The first tap 10 looks up an unknown postcode; the second and third, with the next
            // two postcodes, first fill a single address and then offer a list to pick from.
            Assert.Contains("[Alert] Unable to find this postcode.", PhoneProcess.After(run, "tap 10"));
            Assert.Contains("<Address:: 22 Willow Gardens>", PhoneProcess.After(run, "tap 10", 2));
            Assert.Contains("{Select address: } 0=1 Acacia Road, Harlesden, London", PhoneProcess.After(run, "tap 10", 3));
            Assert.Contains("<Address:: 1 Acacia Road>", PhoneProcess.After(run, "pick 11 0"));
            Assert.Contains("[Alert] Please enter your contact phone number.", PhoneProcess.After(run, "tap 33"));
            Assert.Contains("[Alert] Sorry, the voucher code NOPE is not valid.", PhoneProcess.After(run, "tap 34"));
            // The second tap 34, with a valid voucher, moves on to the payment page, whose address
            // carries the order id and the payment choice picked earlier.
            var payment = PhoneProcess.After(run, "tap 34", 2);
            Assert.Contains("== Payment ==", payment);
            Assert.Contains("OrderDetails.aspx?orderid=", payment);
            Assert.Contains("payment=paypal", payment);
        }

        /// <summary>In process (InProcessPhone): only test code may call the payment page's orderCompleteCallback.</summary>
        [Fact]
        public void J13_PaymentPageStaysUnpaidAndItsCallbacksWork()
        {
            // The in-process session is started once and then shared, so this script runs on top
            // of whatever state the session already holds.
            var phone = InProcessPhone.Phone;
            // Commands run one at a time inside this process, so the test can reach the app's
            // views directly between them.
            foreach (var command in With(ToDetails, "tap 10", "pick 11 0", "type 19 07700 900001", "tap 32", "wait"))
                phone.Run(command);

            var payment = phone.Show();
            Assert.Contains("== Payment ==", payment);
            Assert.True(payment.Contains("Payment/Realex.aspx?orderid="), payment);
            // The back callback returns to delivery details; tap 32 and wait then reopen payment
            // for the completion check.
            Assert.True(Callback(phone, "appBackCallback"));
            Assert.Contains("== Delivery Details ==", phone.Settle());

            phone.Run("tap 32");
            phone.Run("wait");
            Assert.Contains("== Payment ==", phone.Show());
            // The cart is checked both before and after orderCompleteCallback, which shows that
            // the emptying comes from that callback.
            Assert.NotEmpty(new CartRepository().GetAllProducts());
            Assert.True(Callback(phone, "orderCompleteCallback"));
            var tracking = phone.Settle();
            Assert.Empty(new CartRepository().GetAllProducts());
            Assert.True(tracking.Contains("Tracking"), tracking);
        }

        /// <summary>
        /// Finds the single HybridWebView on the visible page: Single throws if there is none or
        /// more than one, and the cast throws if the visible page is not a ContentPage.
        /// </summary>
        private static bool Callback(PhoneSession phone, string name) =>
            Views(((ContentPage)phone.VisiblePage).Content).OfType<HybridWebView>().Single().CallCallback(name, "");

        /// <summary>
        /// Walks the tree in pre-order, each element before its logical descendants and depth
        /// first, so everything under the page's content is searched.
        /// </summary>
        private static IEnumerable<Element> Views(Element element) =>
            element.LogicalChildren.SelectMany(Views).Prepend(element);
    }
}
