/*
 * Keeps delivery orders, with their shop sections and item lines, in a local SQLite database
 * through SQLite-Net Extensions, reading and writing whole object graphs with their children.
 * Every method that touches the database takes one static lock and opens a fresh connection from
 * the platform's ISQLite service, disposing it before the lock is released. A full replace deletes
 * stored orders missing from the incoming list. It can first carry over fields recorded locally,
 * such as receipt files, the delivery pin and per-item stock and price changes, so incoming data
 * does not overwrite them. The other methods update single fields or answer checks about one
 * stored order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SQLite;
using SQLiteNetExtensions.Extensions;
using IxriLia.App.Data.Models;
using IxriLia.App.Model.Repository;
using Xamarin.Forms;

namespace IxriLia.App.Model.Repository
{
    public class DeliveryDetailsRepository : IDeliveryDetailsRepository
    {
        public DeliveryDetailsRepository()
        {
            // Creates the three tables on every construction; CreateTable keeps tables that
            // already exist. Any exception is caught and ignored, so a failure here shows up only
            // later, when a query runs.
            lock (_dbLock)
            {
                using (SQLiteConnection dbConnection = DependencyService.Get<ISQLite>().GetConnection())
                {
                    try
                    {
                        dbConnection.CreateTable<DeliveryDetails>();

                        dbConnection.CreateTable<ShopDeliveryDetails>();

                        dbConnection.CreateTable<DeliveryItemAndName>();

                    }
                    catch (Exception e)
                    {   
                    }

                }
            }
        }

        public void InsertOrReplace(List<DeliveryDetails> deliveryDetails, bool keepOrderChanges)
        {
            // Rows whose OrderId is absent from the new list are deleted first, then each incoming
            // order is upserted with its children. Afterwards the stored orders match the list,
            // and an empty list deletes every stored order.
            DeleteAllDeliveryDetailsExcept(deliveryDetails.Select(e => e.OrderId).ToList());
            foreach (var detail in deliveryDetails)
            {
                this.InsertOrReplace(detail, keepOrderChanges);
            }
        }

        private static void DeleteAllDeliveryDetailsExcept(ICollection<long> newOrderIds)
        {
            lock (_dbLock)
            {
                using (SQLiteConnection dbConnection = DependencyService.Get<ISQLite>().GetConnection())
                {
                    TableQuery<DeliveryDetails> deliveryDetails = dbConnection.Table<DeliveryDetails>();
                    // All rows are loaded with ToList before filtering, so Contains runs in memory
                    // on the id collection and the deletes start only after the read has finished.
                    foreach (DeliveryDetails deliveryDetail in deliveryDetails.ToList().Where(d => !newOrderIds.Contains(d.OrderId)))
                    {
                        // Deletes by primary key, which this class treats as OrderId.
                        dbConnection.Delete<DeliveryDetails>(deliveryDetail.OrderId);
                    }
                }
            }
        }

        public void InsertOrReplace(DeliveryDetails deliveryDetails, bool keepOrderChanges)
        {
            // Carrying over happens before the lock is taken. Get locks on its own, so the read of
            // the stored copy and the write below are two separate locked steps.
            if (keepOrderChanges)
                this.KeepOrderChanges(deliveryDetails);

            lock (_dbLock)
            {
                using (SQLiteConnection dbConnection = DependencyService.Get<ISQLite>().GetConnection())
                {
                    // A recursive insert-or-replace writes the order, its shop sections and their
                    // item lines in one call.
                    dbConnection.InsertOrReplaceWithChildren(deliveryDetails, true);
                }
            }
        }

        public DeliveryDetails Get(long orderId)
        {
            lock (_dbLock)
            {
                using (SQLiteConnection dbConnection = DependencyService.Get<ISQLite>().GetConnection())
                {
                    TableQuery<DeliveryDetails> deliveryDetails = dbConnection.Table<DeliveryDetails>();
                    // An absent OrderId returns null before GetWithChildren is called;
                    // KeepOrderChanges relies on that null to detect a new order.
                    if (deliveryDetails.All(o => o.OrderId != orderId))
                    {
                        return null;
                    }

                    return dbConnection.GetWithChildren<DeliveryDetails>(orderId, true);

                }
            }
        }

        /// <summary>
        /// Replaces the item lines of one shop within a stored order and writes the whole order
        /// back without carrying over earlier item changes, so the given items win. The order must
        /// exist and have exactly one shop section with shopId; otherwise the null from Get or the
        /// call to Single throws.
        /// </summary>
        public void StoreItems(long orderId, int shopId, IEnumerable<DeliveryItemAndName> items)
        {
            DeliveryDetails order = this.Get(orderId);
            var shop = order.ShopOrderDetails.Single(s => s.ShopId == shopId);
            shop.OrderItems = items.ToList();
            this.InsertOrReplace(order, false);
        }

        public List<DeliveryDetails> GetAllDeliveryDetails()
        {
            lock (_dbLock)
            {
                using (SQLiteConnection dbConnection = DependencyService.Get<ISQLite>().GetConnection())
                {
                    // A null filter loads every stored order with all of its children recursively.
                    return dbConnection.GetAllWithChildren<DeliveryDetails>(null, true);
                }

            }
        }

        /// <summary>
        /// Copies locally recorded fields from the stored copy of the same order onto the incoming
        /// one before it is written. Shops are matched by ShopId and items by ItemID. Incoming
        /// shops or items with no stored match keep their incoming values, and a duplicate ShopId
        /// or ItemID in the stored copy makes SingleOrDefault throw.
        /// </summary>
        void KeepOrderChanges(DeliveryDetails deliveryDetails)
        {
            DeliveryDetails existing = this.Get(deliveryDetails.OrderId);
            if (existing != null)
            {
                deliveryDetails.ReceiptFilename = existing.ReceiptFilename;
                deliveryDetails.ReceiptFilenames = existing.ReceiptFilenames;
                deliveryDetails.CorrectPin = existing.CorrectPin;
                deliveryDetails.DeliveredUtc = existing.DeliveredUtc;

                foreach (ShopDeliveryDetails sd in deliveryDetails.ShopOrderDetails)
                {
                    ShopDeliveryDetails sdEx = existing.ShopOrderDetails.SingleOrDefault(s => s.ShopId == sd.ShopId);

                    if (sdEx != null)
                    {
                        foreach (var item in sd.OrderItems)
                        {
                            var oi = sdEx.OrderItems.SingleOrDefault(i => i.ItemID == item.ItemID);
                            if (oi != null)
                            {
                                // Only stock, purchased quantity, new total, substitution name and
                                // obtain price are kept; every other field comes from the incoming
                                // item.
                                item.InStock = oi.InStock;
                                item.PurchasedQuantity = oi.PurchasedQuantity;
                                item.NewTotalAmount = oi.NewTotalAmount;
                                item.SubstitutiionName = oi.SubstitutiionName;
                                item.ObtainTotalPrice = oi.ObtainTotalPrice;
                            }
                        }
                    }


                }
            }

        }

        public bool UpdateOrderReceiptFilename(long orderId, string receiptFilename)
        {
            lock (_dbLock)
            {
                using (SQLiteConnection dbConnection = DependencyService.Get<ISQLite>().GetConnection())
                {
                    TableQuery<DeliveryDetails> deliveryDetails = dbConnection.Table<DeliveryDetails>();
                    if (deliveryDetails.All(o => o.OrderId != orderId))
                    {
                        return false;
                    }

                    DeliveryDetails orderDeliveryDetails = dbConnection.GetWithChildren<DeliveryDetails>(orderId, true);
                    // ReceiptFilename always holds the latest name, even when that name is already
                    // in the list.
                    orderDeliveryDetails.ReceiptFilename = receiptFilename;
                    // ReceiptFilenames is a semicolon-joined list that starts with a separator.
                    // From null it becomes "", adding a.jpg gives ";a.jpg", and adding b.jpg then
                    // gives ";a.jpg;b.jpg". A name already present is not added twice.
                    if (orderDeliveryDetails.ReceiptFilenames == null)
                    {
                        orderDeliveryDetails.ReceiptFilenames = "";

                    }
                    if (!orderDeliveryDetails.ReceiptFilenames.Split(';').Contains(receiptFilename))
                    {
                        orderDeliveryDetails.ReceiptFilenames += ";" + receiptFilename;
                    }
                    // Update writes only the order row, not its children.
                    dbConnection.Update(orderDeliveryDetails);
                    return true;
                }
            }
        }

        public bool UpdateCorrectPin(long orderId, string pin)
        {
            lock (_dbLock)
            {
                using (SQLiteConnection dbConnection = DependencyService.Get<ISQLite>().GetConnection())
                {
                    TableQuery<DeliveryDetails> deliveryDetails = dbConnection.Table<DeliveryDetails>();
                    if (deliveryDetails.All(o => o.OrderId != orderId))
                    {
                        return false;
                    }

                    DeliveryDetails orderDeliveryDetails = dbConnection.GetWithChildren<DeliveryDetails>(orderId, true);
                    orderDeliveryDetails.CorrectPin = pin;
                    // Recording the pin also stamps the delivery time in UTC, overwriting any
                    // earlier value.
                    orderDeliveryDetails.DeliveredUtc = DateTime.UtcNow;
                    dbConnection.Update(orderDeliveryDetails);
                    return true;
                }
            }
        }

        public bool AllPricesEntered(long orderId)
        {
            lock (_dbLock)
            {
                using (SQLiteConnection dbConnection = DependencyService.Get<ISQLite>().GetConnection())
                {
                    // There is no existence check here, unlike Get, so the order must already be
                    // stored.
                    var order = dbConnection.GetWithChildren<DeliveryDetails>(orderId, true);

                    // True when every item is out of stock, has NewTotalAmount set, or needs no
                    // new price. An order with no items gives true.
                    return order.ShopOrderDetails.SelectMany(s=>s.OrderItems).All(i => !(i.RequireNewPrice && i.NewTotalAmount == null) ||
                               !i.InStock);
                }
            }
        }

        public bool TooManyOutOfStock(long orderId)
        {
            lock (_dbLock)
            {
                using (SQLiteConnection dbConnection = DependencyService.Get<ISQLite>().GetConnection())
                {
                    var order = dbConnection.GetWithChildren<DeliveryDetails>(orderId, true);
                    // Two shares of out-of-stock items are compared with 0.25, one weighted by
                    // MaxNewTotalPrice and one by Quantity.
                    var valAll = order.ShopOrderDetails.Sum(s => s.OrderItems.Sum(oi => oi.MaxNewTotalPrice));
                    var qtyAll = order.ShopOrderDetails.Sum(s => s.OrderItems.Sum(oi => oi.Quantity));
                    // Each share is zero when its total is zero, which avoids dividing by zero for
                    // an order with no items. The method returns true if either share is above a
                    // quarter.
                    var valTotal = valAll == 0 ? 0 : order.ShopOrderDetails.Sum(s => s.OrderItems.Where(oi => !oi.InStock).Sum(oi => oi.MaxNewTotalPrice)) /
                                   valAll;
                    decimal qtyTotal = qtyAll == 0 ? 0 : order.ShopOrderDetails.Sum(s => s.OrderItems.Where(oi => !oi.InStock).Sum(oi => oi.Quantity)) /
                                       qtyAll;
                    return valTotal > (decimal)0.25 || qtyTotal > (decimal)0.25;

                }
            }
        }

        /// <summary>
        /// Static, so every instance of this repository shares one lock and database work here runs
        /// one call at a time.
        /// </summary>
        private static readonly object _dbLock = new object();
    }
}
