/*
 * Runs the app's price entry view model and its delivery details repository inside the test
 * process, on a real SQLite file. The fixture points HOME at a fresh folder, registers the Android
 * head's dependency assembly and initialises Forms, and only then builds a Ninject kernel from
 * ProgramModule. xUnit shares one fixture across this class's tests, so both tests resolve their
 * objects from the same kernel in the same data folder. The fixture's Dispose puts HOME back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixdavo.App.Modules;
using Ixdavo.Stubs;
using Ixdavo.Tests.Support;
using IxriLia.App.Data.Models;
using IxriLia.App.Model.Repository;
using IxriLia.App.ViewModels;
using Ninject;
using Xunit;

namespace Ixdavo.Tests
{
    /// <summary>Forms initialised as the Android head does, in a fresh data folder (settings and SQLite file).</summary>
    public sealed class RulesFixture : IDisposable
    {
        /// <summary>
        /// Saved before the constructor changes it, so that Dispose can restore the process-wide
        /// HOME.
        /// </summary>
        private readonly string _home = Environment.GetEnvironmentVariable("HOME");
        public readonly StandardKernel Kernel;

        public RulesFixture()
        {
            var data = Build.TempDir();
            PhoneDevice.DataDir = data;
            Environment.SetEnvironmentVariable("HOME", data); // as AndroidHost.Launch: Personal, where SQLite_Android keeps Ixdavo.db3
            System.IO.Directory.CreateDirectory(System.IO.Path.Combine(data, "Documents"));
            // Forms.Init registers the Droid assembly's [assembly: Dependency] (SQLite_Android) as on the phone.
            Xamarin.Forms.Internals.Registrar.ExtraAssemblies = new[] { typeof(IxriLia.App.Droid.SQLite_Android).Assembly };
            Xamarin.Forms.Platform.Android.Forms.Init(new Android.Content.Context(), null);
            // With LoadExtensions off, the kernel holds only what ProgramModule binds.
            Kernel = new StandardKernel(new NinjectSettings { LoadExtensions = false }, new ProgramModule());
        }

        /// <summary>
        /// Only HOME is restored; the data folder and PhoneDevice.DataDir stay as they were set.
        /// </summary>
        public void Dispose() => Environment.SetEnvironmentVariable("HOME", _home);
    }

    /// <summary>Price entry and the delivery details repository on a real SQLite file.</summary>
    public class RulesTests : IClassFixture<RulesFixture>
    {
        private readonly RulesFixture _fixture;

        public RulesTests(RulesFixture fixture) => _fixture = fixture;

        /// <summary>
        /// Builds an item whose substitution cap is one pound above its total cap, so a max of 3.00
        /// gives 4.00; passing requirePrice as false clears RequireNewPrice, as item 21 below does.
        /// </summary>
        private static DeliveryItemAndName Item(long itemId, decimal quantity, decimal max, bool requirePrice = true) =>
            new DeliveryItemAndName { ItemID = itemId, ItemName = "Item " + itemId, Quantity = quantity, MaxNewTotalPrice = max, MaxSubstitutionPrice = max + 1, RequireNewPrice = requirePrice };

        [Fact]
        public void PriceEntryParsesAndChecksTheMaximum()
        {
            var box = _fixture.Kernel.Get<EditPriceBoxViewModel>();
            var item = Item(1, 2, 3.00M);
            box.EditDeliveryItem = item;

            // Text that is not a number gives the entry error.
            box.NewPrice = "abc";
            box.SetPriceCommand.Execute(null);
            Assert.Equal("Please enter a price", box.NewPriceError);

            box.NewPrice = "2,00"; // per item, 2 wanted: £4.00 over £3.00
            box.SetPriceCommand.Execute(null);
            // The cap is per item: a £3.00 total over quantity 2 gives £1.50, and the refused
            // price leaves NewTotalAmount null.
            Assert.Equal("Maximum cost is £1.50", box.NewPriceError);
            Assert.Null(item.NewTotalAmount);

            box.NewPrice = "1 50"; // no decimal point typed: read as pence
            box.SetPriceCommand.Execute(null);
            // Read as 150 pence, the price is £1.50 each; times quantity 2 that is £3.00, exactly
            // the cap, so it is accepted and the item is confirmed.
            Assert.Equal(3.00M, item.NewTotalAmount);
            Assert.True(item.Confirmed);

            box.SubstitutionName = "";
            box.SetSubstitutionCommand.Execute(null);
            Assert.Equal("Please enter a description", box.SubstitutionError);
            box.SubstitutionName = "Oat";
            // The substitution cap is MaxSubstitutionPrice, 3.00 + 1 = £4.00: 4.50 is refused and
            // 3.99 is shown as the total.
            box.ObtainTotalPrice = true;
            box.SubstitutionPrice = "4.50";
            box.SetSubstitutionCommand.Execute(null);
            Assert.Equal("Maximum cost is £4.00", box.SubstitutionError);
            box.SubstitutionPrice = "3.99";
            box.SetSubstitutionCommand.Execute(null);
            Assert.Equal("SUBSTITUTION: Oat. Total: £3.99", item.NewTotalAmountDisplay);
        }

        private static DeliveryDetails Order(long orderId, params ShopDeliveryDetails[] shops) =>
            new DeliveryDetails { OrderId = orderId, ShopOrderDetails = shops.ToList() };

        private static ShopDeliveryDetails Shop(int shopId, params DeliveryItemAndName[] items) =>
            new ShopDeliveryDetails { ShopId = shopId, OrderItems = items.ToList() };

        [Fact]
        public void DeliveryDetailsKeepPricesAndCountOutOfStock()
        {
            var repository = _fixture.Kernel.Get<IDeliveryDetailsRepository>();
            // Order 7001 has two items in shop 1 and, in shop 2, one that needs no price;
            // quantities 1 + 1 + 3 = 5 and caps 2 + 2 + 6 = £10 are the totals used by the
            // out-of-stock checks.
            repository.InsertOrReplace(new List<DeliveryDetails> { Order(7001, Shop(1, Item(11, 1, 2), Item(12, 1, 2)), Shop(2, Item(21, 3, 6, false))) }, true);
            var stored = repository.Get(7001);
            Assert.Equal(new[] { 2, 1 }, stored.ShopOrderDetails.OrderBy(s => s.ShopId).Select(s => s.OrderItems.Count));
            // Items 11 and 12 still need a price, and no item is out of stock.
            Assert.False(repository.AllPricesEntered(7001));
            Assert.False(repository.TooManyOutOfStock(7001));

            var items = stored.ShopOrderDetails.Single(s => s.ShopId == 1).OrderItems;
            items.Single(i => i.ItemID == 11).NewTotalAmount = 1.80M;
            items.Single(i => i.ItemID == 12).InStock = false; // £2 of £10, 1 of 5 items out of stock
            // Only shop 1's items are stored for order 7001; the price check then passes with item
            // 11 priced, item 12 out of stock and item 21 needing no price.
            repository.StoreItems(7001, 1, items);
            Assert.True(repository.AllPricesEntered(7001));
            Assert.False(repository.TooManyOutOfStock(7001));

            // The server's copy again: the driver's changes are kept; another order replaces this one.
            repository.InsertOrReplace(new List<DeliveryDetails> { Order(7001, Shop(1, Item(11, 1, 2), Item(12, 2, 4)), Shop(2, Item(21, 3, 6, false))) }, true);
            // Sorted by ItemID, so kept[0] is item 11 and kept[1] is item 12.
            var kept = repository.Get(7001).ShopOrderDetails.Single(s => s.ShopId == 1).OrderItems.OrderBy(i => i.ItemID).ToList();
            // The server copy brings item 12 at quantity 2 with a cap of 4, so the totals become 6
            // items and £12, yet the driver's price and out-of-stock flag survive the replace.
            Assert.Equal(1.80M, kept[0].NewTotalAmount);
            Assert.False(kept[1].InStock);
            // Each label offers the opposite of the item's current state.
            Assert.Equal(("SET OUT OF STOCK", "SET TO IN STOCK"), (kept[0].OutOfStockLabel, kept[1].OutOfStockLabel));
            Assert.True(repository.TooManyOutOfStock(7001)); // now 2 of 6 items
            // A different order id replaces the whole stored set: 7001 is gone and 7002 is the
            // only order left.
            repository.InsertOrReplace(new List<DeliveryDetails> { Order(7002, Shop(1, Item(31, 1, 2))) }, true);
            Assert.Null(repository.Get(7001));
            Assert.Equal(new long[] { 7002 }, repository.GetAllDeliveryDetails().Select(d => d.OrderId));
        }
    }
}
