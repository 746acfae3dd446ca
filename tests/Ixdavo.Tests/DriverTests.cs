/*
 * Scripted runs of the driver area against the server replacement: each test builds one command
 * list from shared fragments with Script (sign in, accept invite 5001, price the loose items) and
 * checks the printed screen after chosen commands with PhoneProcess.After. Where a command
 * repeats, the occurrence number counts every earlier use in the whole script, fragments included,
 * so changing a fragment shifts the numbers in the tests that use it. Several tests run the phone
 * twice on one data directory, the second time with a null server or again with the server, to
 * show what the app kept: the accepted order, out-of-stock marks and receipts. Receipt makes white
 * PNG files for the photo command.
 */
using System.IO;
using System.Linq;
using Ixdavo.Tests.Support;
using SkiaSharp;
using Xunit;

namespace Ixdavo.Tests
{
    /// <summary>The driver area (J20-J25, J30) on the phone against the server replacement.</summary>
    public class DriverTests
    {
        // Welcome menu -> Driver Sign In -> sign-in page with driver options -> driver menu.
        private static string[] SignIn(string email = "driver@ixdavo.example", string password = "driver123") =>
            new[] { "menu", "tap 7", $"type 2 {email}", $"type 4 {password}", "tap 5" };

        // Invite 5001 (first row) accepted: the menu then lists invite 5002 (row 2) and order 5001 (row 4).
        private static readonly string[] Accept5001 = { "tap 2", "tap 10", "ok" };

        // From the order's details: VIEW ITEMS, then both loose items priced on EnterPricePage (driver flags 1).
        private static readonly string[] EnterPrices =
        {
            "tap 5",
            "tap 3", "tap 5", "tap 6", "tap 8", "type 10 1.50", "tap 11",
            "tap 6", "tap 5", "tap 6", "tap 8", "type 10 1.60", "tap 11",
            "back",
        };

        /// <summary>
        /// Flattens the fragments in order: Script(SignIn(), Accept5001) gives the five sign-in
        /// steps followed by the three accept steps.
        /// </summary>
        private static string[] Script(params string[][] parts) => parts.SelectMany(p => p).ToArray();

        /// <summary>
        /// Writes an all-white PNG of the given size into a new temp directory and returns its path
        /// for the phone's photo command.
        /// </summary>
        private static string Receipt(int width, int height)
        {
            var path = Path.Combine(Build.TempDir(), "receipt.png");
            using var bitmap = new SKBitmap(width, height);
            bitmap.Erase(SKColors.White);
            using var data = bitmap.Encode(SKEncodedImageFormat.Png, 100);
            File.WriteAllBytes(path, data.ToArray());
            return path;
        }

        [Fact]
        public void J20_DriverArea_ListsInvitesAndOrders_KeepsThemForOffline()
        {
            // Both runs share this directory, so the second run, which has no server, sees only
            // what the first one stored.
            var data = Build.TempDir();
            using (var server = new ServerProcess())
            {
                var run = PhoneProcess.Run(server, data, Script(SignIn(), Accept5001, new[] { "tap 5", "tap 6" }));
                Assert.Contains("[Sign In]", PhoneProcess.After(run, "tap 7"));
                var menu = PhoneProcess.After(run, "tap 5");
                Assert.Contains("Invites", menu);
                Assert.Contains("Order 5001: Harlesden Fresh", menu);
                Assert.Contains("Order 5002: Kensal Grocers", menu);
                var accepted = PhoneProcess.After(run, "tap 10");
                Assert.Contains("> Order 5001: Cara Customer", accepted);
                Assert.Contains("You have an active Ixdavo order", accepted); // tracking switched on
                // The first tap 5 is the sign-in, so occurrence 2 is the refresh on the driver
                // menu.
                Assert.Contains("> Order 5001: Cara Customer", PhoneProcess.After(run, "tap 5", 2)); // REFRESH
                Assert.Contains("== Home ==", PhoneProcess.After(run, "tap 6")); // HOME PAGE
            }

            // With no server, the first tap 6 opens the driver area from stored data; the second
            // tap 6 is LOG OUT, after which the menu offers Sign In again.
            var offline = PhoneProcess.Run(null, data, "menu", "tap 6", "wait", "tap 6", "menu");
            Assert.Contains("Offline. Unable to retrieve new invites.", PhoneProcess.After(offline, "tap 6"));
            Assert.Contains("> Order 5001: Cara Customer (offline)", PhoneProcess.After(offline, "tap 6"));
            Assert.Contains("[LOG OUT]", PhoneProcess.After(offline, "tap 6"));
            Assert.Contains("> Sign In", PhoneProcess.After(offline, "menu", 2)); // logged out
        }

        [Fact]
        public void J21_Invite_ShowsDetailsAndPins_RejectAndRejectAllGiveServerMessage()
        {
            using var server = new ServerProcess();
            var run = PhoneProcess.Run(server, Build.TempDir(), Script(SignIn(), new[] { "tap 2", "tap 11", "ok", "tap 2", "tap 11" }));
            var invite = PhoneProcess.After(run, "tap 2");
            Assert.Contains("Order 5001: Harlesden Fresh", invite);
            Assert.Contains("Ring the top bell", invite);
            Assert.Contains("£5.50", invite);
            // The map lists its pins by label and position: the destination and the shop.
            Assert.Contains("(map Destination 51.5361,-0.2481, Shop 51.5352,-0.2468)", invite);
            var rejected = PhoneProcess.After(run, "tap 11");
            Assert.Contains("[Alert] You have turned down order 5001.", rejected);
            // Splitting on the alert keeps only the screen printed before it, so this checks that
            // the list behind the alert no longer shows order 5001.
            Assert.DoesNotContain("Order 5001", rejected.Split("[Alert]")[0]);
            // This is the second tap 11; afterwards no Invites section is left on the screen.
            var rejectedAll = PhoneProcess.After(run, "tap 11", 2);
            Assert.Contains("[Alert] You will get no more invites today.", rejectedAll);
            Assert.DoesNotContain("Invites", rejectedAll);
        }

        [Fact]
        public void J22_CompleteOrder_AsksForPricesReceiptAndPin()
        {
            using var server = new ServerProcess();
            // A small image is enough here; only J25 checks the size of the upload.
            var receipt = Receipt(40, 30);
            var run = PhoneProcess.Run(server, Build.TempDir(), Script(SignIn(), Accept5001,
                new[] { "tap 4", "tap 16", "tap 19", "tap 22", "ok" }, EnterPrices,
                new[] { "tap 22", "ok", $"photo {receipt}", "tap 8", "back", "tap 22", "answer 1111", "ok", "tap 22", "answer 4721", "ok" }));
            Assert.Contains("[device] open geo:51.5361,-0.2481", PhoneProcess.After(run, "tap 16"));
            Assert.Contains("[device] dialled 07700 900001", PhoneProcess.After(run, "tap 19"));
            // The three tap 22 occurrences hit the three checks in order: missing prices, a
            // missing receipt photo, then the pin prompt.
            Assert.Contains("[Alert] You must enter the price of every item", PhoneProcess.After(run, "tap 22"));
            Assert.Contains("[Alert] You must take a photo of all receipts.", PhoneProcess.After(run, "tap 22", 2));
            Assert.Contains("[Prompt] What is the pin?", PhoneProcess.After(run, "tap 22", 3));
            Assert.Contains("[Alert] Incorrect pin", PhoneProcess.After(run, "answer 1111"));
            Assert.Contains("[Alert] Order 5001 is complete.", PhoneProcess.After(run, "answer 4721"));
            // Counting the oks: one in Accept5001, one after each of the first two tap 22 alerts,
            // one after the wrong pin and one after the right pin, so the fifth closes the
            // completion alert.
            Assert.Contains("There are no outstanding orders.", PhoneProcess.After(run, "ok", 5));
        }

        [Fact]
        public void J22_ServerAway_PinCheckedOfflineAndSaved_CancelAfterConfirm()
        {
            var data = Build.TempDir();
            var receipt = Receipt(40, 30);
            using (var server = new ServerProcess())
                PhoneProcess.Run(server, data, Script(SignIn(), Accept5001, new[] { "tap 4" }, EnterPrices,
                    new[] { $"photo {receipt}", "tap 8", "back" }));

            // Away: order 5001 comes from SQLite; COMPLETE ORDER is row 21 once a receipt is kept.
            var run = PhoneProcess.Run(null, data, "menu", "tap 6", "tap 3", "tap 21", "answer 1234", "ok",
                "tap 21", "answer 4001", "ok", "tap 3", "tap 21", "ok", "tap 3", "tap 22", "cancel", "tap 22", "ok");
            Assert.Contains("[Alert] Incorrect pin.", PhoneProcess.After(run, "answer 1234"));
            // 4001 passes the offline check because its first and last digits, 4 and 1, are those
            // of 4721, the pin the server accepts in J22.
            Assert.Contains("[Alert] Pin is valid but you are offline.", PhoneProcess.After(run, "answer 4001")); // matches 4__1
            // The first two tap 21 occurrences are the pin attempts, so occurrence 3 is the order
            // reopened with the pin already saved.
            var again = PhoneProcess.After(run, "tap 21", 3); // the saved pin is used: no prompt
            Assert.DoesNotContain("[Prompt]", again);
            Assert.Contains("[Alert] Pin is valid but you are offline.", again);
            Assert.Contains("[Confirm] Cancel order?", PhoneProcess.After(run, "tap 22"));
            Assert.Contains("== Order Details ==", PhoneProcess.After(run, "cancel"));
            // The oks follow 1234, 4001 and the saved-pin alert, so the fourth confirms the
            // cancel, which fails with no server.
            Assert.Contains("[Alert] Something went wrong.", PhoneProcess.After(run, "ok", 4));
        }

        [Fact]
        public void J23_DeliveryItems_ZoomOutOfStockOnEditPriceBox_KeptAfterLeaving()
        {
            using var server = new ServerProcess();
            var data = Build.TempDir();
            var run = PhoneProcess.Run(server, data, Script(SignIn("driver2@ixdavo.example", "driver234"), Accept5001,
                new[] { "tap 4", "tap 5", "tap 2", "tap 2", "tap 9", "tap 19", "back" }));
            // The first tap 5 is the sign-in, so occurrence 2 is the item list.
            var items = PhoneProcess.After(run, "tap 5", 2);
            Assert.Contains("Ginger", items);
            Assert.Contains("[ENTER PRICE OR OUT OF STOCK]", items);
            Assert.Contains("(image https://www.ixdavo.example/images/product-109.png) | 0.2 kg x | Ginger", items);
            // The first tap 2 is in Accept5001, so occurrence 2 zooms the product image and
            // occurrence 3 zooms it back out.
            Assert.Contains("19. (image https://www.ixdavo.example/images/product-109.png)", PhoneProcess.After(run, "tap 2", 2)); // zoomed
            Assert.DoesNotContain("19. (image", PhoneProcess.After(run, "tap 2", 3));
            var box = PhoneProcess.After(run, "tap 9");
            Assert.Contains("Enter the total price paid for 1 bag of Potatoes", box); // EditPriceBox (flags 0)
            Assert.Contains("Potatoes | Not in stock", PhoneProcess.After(run, "tap 19"));

            // The same data directory is used with the server still running, so the out-of-stock
            // mark must survive leaving and reopening the order.
            var again = PhoneProcess.Run(server, data, "menu", "tap 6", "wait", "tap 4", "tap 5");
            Assert.Contains("Potatoes | Not in stock", PhoneProcess.After(again, "tap 5"));
        }

        [Fact]
        public void J24_EnterPricePage_QuestionFlow_PriceChecks()
        {
            using var server = new ServerProcess();
            var run = PhoneProcess.Run(server, Build.TempDir(), Script(SignIn(), Accept5001,
                new[] { "tap 4", "tap 5", "tap 3", "tap 5", "tap 6", "tap 8", "tap 11", "type 11 9.99", "tap 12", "type 11 1.50", "tap 11",
                    // Opened again: 0.1 kg of 0.2 kg found, price per item; then none found, and opened once more.
                    "tap 3", "tap 5", "tap 7", "type 7 0.1", "tap 8", "tap 8", "tap 6", "type 7 0", "tap 8", "tap 8", "tap 12", "tap 3" }));
            Assert.Contains("Have you found this product?", PhoneProcess.After(run, "tap 3"));
            // The tap 5 occurrences are the sign-in, the item list, and then the answer to the
            // found question, which asks next about the full 0.2 kg.
            Assert.Contains("Have you found all 0.2 kg?", PhoneProcess.After(run, "tap 5", 3));
            Assert.Contains("[Total price of all 0.2kg]", PhoneProcess.After(run, "tap 6"));
            Assert.Contains("ENTER TOTAL PRICE FOR ALL 0.2 kg.", PhoneProcess.After(run, "tap 8"));
            Assert.Contains("Please enter a price", PhoneProcess.After(run, "tap 11"));
            // 9.99 is above the £1.80 limit and is refused; 1.50 is accepted on the next done.
            Assert.Contains("Maximum cost is £1.80", PhoneProcess.After(run, "tap 12"));
            Assert.Contains("Ginger | Total: £1.50", PhoneProcess.After(run, "tap 11", 2)); // the entry's done key
            // The first tap 8 chooses the total price; the next two come in the second pass, and
            // 15.00 is 1.50 ÷ 0.1.
            Assert.Contains("<entry: 15.00>", PhoneProcess.After(run, "tap 8", 3)); // £1.50 for the 0.1 kg found
            // The third tap 3 reopens the item after none was found, and the flow starts again
            // from its first question.
            Assert.Contains("Have you found this product?", PhoneProcess.After(run, "tap 3", 3));
        }

        [Fact]
        public void J24_EditPriceBox_KeyboardDoneSubmitsThePrice()
        {
            using var server = new ServerProcess();
            var run = PhoneProcess.Run(server, Build.TempDir(), Script(SignIn("driver2@ixdavo.example", "driver234"), Accept5001,
                new[] { "tap 4", "tap 5", "tap 9", "type 6 9.99", "tap 6" }));
            // The field's done key submits the price, and 9.99 is above the second driver's £3.30
            // limit.
            Assert.Contains("Maximum cost is £3.30", PhoneProcess.After(run, "tap 6"));
        }

        [Fact]
        public void J25_ReceiptPhoto_KeptShownAndUploadedAt1024()
        {
            using var server = new ServerProcess();
            var receipt = Receipt(2000, 1500);
            var data = Build.TempDir();
            var run = PhoneProcess.Run(server, data, Script(SignIn(), Accept5001, new[] { "tap 4" }, EnterPrices,
                new[] { $"photo {receipt}", "tap 8", "back", "tap 8", "back", "tap 22", "answer 4721", "ok", "wait" }));
            // The two tap 8 occurrences in EnterPrices come first, so occurrence 3 follows the
            // photo.
            var photo = PhoneProcess.After(run, "tap 8", 3); // after the two in EnterPrices
            Assert.Contains("[device] photo " + data, photo);
            Assert.Contains("(image " + data, PhoneProcess.After(run, "tap 8", 4)); // the kept file is shown again

            // The server's data directory must hold exactly one file whose name starts with 5001-.
            var uploaded = Directory.GetFiles(server.DataDir).Single(f => Path.GetFileName(f).StartsWith("5001-"));
            using var image = SKBitmap.Decode(uploaded);
            // The 2000 × 1500 receipt is scaled by 0.512 to 1024 × 768, which keeps its 4:3 shape.
            Assert.Equal((1024, 768), (image.Width, image.Height));
        }

        [Fact]
        public void J30_Calls_NoNumberGivesMessage_CallUsDials_NoPinConfirm()
        {
            using var server = new ServerProcess();
            var run = PhoneProcess.Run(server, Build.TempDir(), Script(SignIn(), new[] { "tap 3", "tap 9", "ok",
                "tap 4", "tap 17", "ok", "tap 4", "tap 3", "tap 9", "back", "back", "tap 20", "ok" }));
            Assert.Contains("[Alert] Sorry, unable to dial. Please enter the number manually.", PhoneProcess.After(run, "tap 17"));
            // The second tap 9 is the one reached through tap 4 and tap 3, which dials the number.
            Assert.Contains("[device] dialled 020 7946 0000", PhoneProcess.After(run, "tap 9", 2));
            Assert.Contains("[Confirm] Confirm order?: Have you entered all prices", PhoneProcess.After(run, "tap 20"));
            // The oks follow the first tap 9, then tap 17, then the confirm after tap 20, so the
            // third completes order 5002 without asking for a pin.
            Assert.Contains("[Alert] Order 5002 is complete.", PhoneProcess.After(run, "ok", 3));
        }
    }
}
