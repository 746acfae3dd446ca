/*
 * Stores Product rows in a local SQLite database reached through the Xamarin.Forms
 * DependencyService. Every operation opens a new connection inside a lock on one static object, so
 * calls from any repository instance are serialized. The constructor makes sure the Product table
 * exists before any other call. Clear is built from GetAllProducts and DeleteProduct, which each
 * take the lock separately, so the clear as a whole is not one locked step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SQLite;
using SQLiteNetExtensions.Extensions;
using IxriLia.App.Data.Models;
using IxriLia.App.Model.Repository;
using Xamarin.Forms;
using IxriLia.App.Model.Helpers;
using Microsoft.AppCenter.Crashes;

namespace IxriLia.App.Data.Repository
{
    public class CartRepository : ICartRepository
    {
        /// <summary>
        /// Static, so every CartRepository instance shares the same lock around the database file.
        /// </summary>
        private static readonly object _dbLock = new object();
        
        public CartRepository()
        {
            lock (_dbLock)
            {
                using (var connection = DependencyService.Get<ISQLite>().GetConnection())
                {
                    try
                    {
                        connection.CreateTable<Product>();
                    }
                    catch (Exception)
                    {
                        // If creating the table throws, all Product rows are deleted and creation
                        // is tried once more; a second failure escapes the constructor.
                        connection.DeleteAll<Product>();
                        connection.CreateTable<Product>();
                    }
                }
            }
        }

        public void InsertOrReplace(Product product)
        {
            try
            {
                lock (_dbLock)
                {
                    using (var connection = DependencyService.Get<ISQLite>().GetConnection())
                    {
                        // The true argument makes the insert-or-replace recursive, so related
                        // child objects are written along with the product.
                        connection.InsertOrReplaceWithChildren(product, true);
                    }
                }
            }
            catch (Exception exception)
            {
                // The failure is only reported to App Center; the caller gets no exception and no
                // return value to detect it.
                Crashes.TrackError(exception);
            }
        }

        public void Clear()
        {
            foreach (var product in GetAllProducts())
            {
                DeleteProduct(product.ProductId);
            }
        }

        public void DeleteProduct(long productId)
        {
            lock (_dbLock)
            {
                using (var connection = DependencyService.Get<ISQLite>().GetConnection())
                {
                    // The whole table is loaded into memory and filtered there, so the cost grows
                    // with the number of stored products.
                    var products = connection.Table<Product>().ToList().Where(p => p.ProductId == productId);
                    foreach (var product in products)
                    {
                        connection.Delete<Product>(product.ProductId);
                    }
                }
            }
        }

        public List<Product> GetAllProducts()
        {
            lock (_dbLock)
            {
                using (var connection = DependencyService.Get<ISQLite>().GetConnection())
                {
                    // A null filter returns every row, and true loads children recursively; the
                    // list is built before the connection is disposed.
                    return connection.GetAllWithChildren<Product>(null, true);
                }
            }
        }
    }
}
