/*
 * Local store of cart products, with replace by product, removal by id, and clearing all at once.
 */
using System.Collections.Generic;
using IxriLia.App.Data.Models;


namespace IxriLia.App.Data.Repository
{
    public interface ICartRepository
    {
        void InsertOrReplace(Product product);     
        List<Product> GetAllProducts();
        void DeleteProduct(long productId);
        void Clear();
    }
}
