/*
 * Creates the payment page through a static closure that receives the payment method from
 * GetDefault. The closure must be assigned first.
 */
using System;
using IxriLia.App.Data.Repository;
using IxriLia.App.Helpers;
using IxriLia.App.ViewModels;

namespace IxriLia.App.Pages
{
    public class OrderPaymentPageFactory
    {
        public static Func<PaymentMethod, OrderPaymentPage> CreationClosure;

        public OrderPaymentPage GetDefault(PaymentMethod paymentMethod)
        {
            return CreationClosure(paymentMethod);
        }
    }
}
