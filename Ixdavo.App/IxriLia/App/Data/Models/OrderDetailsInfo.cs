/*
 * Wraps a list of products under CheckoutInfluenceProducts; nothing else is held.
 */
using System.Collections.Generic;

namespace IxriLia.App.Data.Models
{
    public class OrderDetailsInfo
    {
        public List<Product> CheckoutInfluenceProducts { get; set; }
    }
}
