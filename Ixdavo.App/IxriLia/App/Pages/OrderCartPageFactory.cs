/*
 * Supplies an OrderCartPage by calling a static closure; it throws NullReferenceException if the
 * closure was never assigned.
 */
using System;
using IxriLia.App.Pages.Order;

namespace IxriLia.App.Pages
{
    public class OrderCartPageFactory
    {
        public static Func<OrderCartPage> CreationClosure;

        public OrderCartPage GetDefault()
        {
            return CreationClosure();
        }
    }
}
