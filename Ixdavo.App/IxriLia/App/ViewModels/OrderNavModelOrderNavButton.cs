/*
 * Holds one navigation tree node: category IDs, link, sort order, text and child nodes of the same
 * type.
 */
using System.Collections.Generic;

namespace IxriLia.App.ViewModels
{
    public class OrderNavModelOrderNavButton
    {
        public int CategoryID;
        public int? SubcategoryID;
        public List<OrderNavModelOrderNavButton> SubNavButtons { get; set; }
        public string Link { get; set; }
        public int Sort { get; set; }
        public string Text { get; set; }
    }
}
