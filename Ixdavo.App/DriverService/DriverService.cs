/*
 * Enumerations shared under the DriverService namespace: invite kinds, order statuses and app
 * setting flags. Each member of the first two enums carries EnumMember without a Value, so
 * data-contract serialization writes it by its member name.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using IxriLia.App.Data.Helpers;

namespace DriverService
{
    public enum InviteType
    {

        [System.Runtime.Serialization.EnumMemberAttribute()]
        DriverInvite,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        ShopInvite
    }

    /// <summary>
    /// Every value is set explicitly and the type is backed by short, so inserting or reordering
    /// members leaves each existing name on its number.
    /// </summary>
    public enum OrderStatus : short
    {
                   
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Cart = 0,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        Ordered = 1,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        Cancelled = 2,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        Paused = 3,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        Confirmed = 4,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        Shipped = 5,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        Pending = 6,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        Lead = 7,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        Code10 = 8,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        CancelledCode10 = 9,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        WaitingForCustomerReply = 10,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        WaitingForDriverReply = 11,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        WaitingForShopReply = 12,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        WaitingForShopPickup = 13,

    }

    /// <summary>
    /// Read through IAppSettings.Flags. Its only member starts at 1, so the default value 0 matches
    /// no named member.
    /// </summary>
    public enum AppSettings
    {
        EnterPricePage = 1,
    };
}
