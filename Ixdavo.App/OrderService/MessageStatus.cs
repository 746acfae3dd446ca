/*
 * Short-backed message states numbered 0 to 3: sent, received, read and hidden.
 */
using IxriLia.App.Data.Models;

namespace OrderService
{
    public enum MessageStatus : short
    {

        Sent = 0,

        Received = 1,

        Read = 2,

        Hidden = 3,
    }

}
