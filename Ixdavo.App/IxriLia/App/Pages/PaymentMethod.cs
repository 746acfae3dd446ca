/*
 * Payment options a user can choose: card or PayPal.
 */
namespace IxriLia.App.Pages
{
    public enum PaymentMethod
    {
        Card,
        PayPal
    }
}
