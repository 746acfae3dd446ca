/*
 * Async driver operations, each keyed by a session token: fetching and answering delivery invites,
 * sending location, cancelling and completing deliveries, and device reporting.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using IxriLia.App.Data.Models;

namespace IxriLia.App.Model.Drivers
{
    public interface IDriverProvider
    {
        Task<List<DriverService.DeliveryInvite>> GetDeliveryInvites(string token, double latitude, double longitude);
        
        Task<DriverService.DeliveryInviteDetails> GetInviteDetails(string token, long orderid, double latitude, double longitude);
        
        Task<DriverService.InviteResponse> AcceptDelivery(string token, long orderid);

        Task<DriverService.InviteResponse> RejectDeliveryChoice(string token, long orderid, int choice1, int choice2, int choice3);

        Task<AllDeliveryDetails> GetAllAssignedDeliveryDetails(string token);

        Task<bool> SendLocation(string token, double latitude, double longitude, double? accuracy, double? heading, int secondsLeftToTrack);
        
        Task<bool> CancelDelivery(string token, long orderid);

        /// <summary>
        /// NotificationHelper calls this and PhoneHome with AppSettings.PreviousToken. PhoneHome
        /// receives the runtime platform as deviceid and the device info string as info.
        /// </summary>
        Task<bool> InviteReceived(string token, long inviteid);

        Task<bool> PhoneHome(string token, string deviceid, string info);
        
        /// <summary>
        /// Completion carries the delivery PIN, the elapsed delivery time, a changes string and app
        /// info.
        /// </summary>
        Task<DriverService.CompleteOrderResponse> CompleteDelivery(string token, long orderid, string pin, TimeSpan deliveredTimeSpan, string changes, string appInfo);


    }
}
