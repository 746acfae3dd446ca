/*
 * Groups a list of products under a shop, a category and an optional subcategory; SubCategoryId is
 * null when the products sit directly under the category.
 */
using System.Collections.Generic;

namespace IxriLia.App.Data.Models
{
    public class ProductCategory
    {
        public string ShopName { get; set; }

        public int ShopId { get; set; }

        public string CategoryName { get; set; }

        public int CategoryId { get; set; }

        public string SubCategoryName { get; set; }

        public int? SubCategoryId { get; set; }

        public string CategoryTitle { get; set; }

        public List<Product> Products { get; set; }
    }
}
