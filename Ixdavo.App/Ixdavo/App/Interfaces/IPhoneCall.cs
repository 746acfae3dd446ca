/*
 * Contract for placing a call to a delivery phone number asynchronously.
 */
using System.Threading.Tasks;

namespace Ixdavo.App.Interfaces
{
    public interface IPhoneCall
    {
        Task MakeQuickCall(string deliveryPhone);
    }
}
