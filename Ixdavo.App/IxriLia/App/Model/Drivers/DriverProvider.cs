/*
 * Adapts the DriverService client to IDriverProvider. Each async method forwards its arguments to
 * the matching service call and turns any exception into a fallback value. Invite lists, delivery
 * details and completion results fall back to null, invite details and invite responses to new
 * empty objects, and boolean calls to false, so callers must check for the right form.
 * PhoneHomeSync blocks on its call and lets errors escape. The file also defines DriverChange
 * records that SerialiseDriverChanges turns into JSON.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Runtime.Serialization;
using IxriLia.App.Data.Helpers;
using IxriLia.App.Data.Models;
using DriverService;
using IxriLia.App.Interfaces;

namespace IxriLia.App.Model.Drivers
{
    /// <summary>
    /// Inside this namespace, the bare name DeliveryInvite means this class. For that reason
    /// GetDeliveryInvites qualifies its return type to get the service's own DeliveryInvite.
    /// </summary>
    public class DeliveryInvite
    {
        [DataMember]
        public string DeliverBy { get; set; }
        [DataMember]
        public DateTime DeliveryDate { get; set; }
        [DataMember]
        public string Detail { get; set; }
        [DataMember]
        public string Distance { get; set; }
        [DataMember]
        public long Driverinviteid { get; set; }
        [DataMember]
        public InviteType InviteType { get; set; }
        [DataMember]
        public string Label { get; set; }
        [DataMember]
        public long OrderID { get; set; }
        [DataMember]
        public OrderStatus OrderStatus { get; set; }
        [DataMember]
        public bool OrderTaken { get; set; }
        [DataMember]
        public decimal Payamount { get; set; }
    }

    public class DriverProvider : IDriverProvider
    {
        private readonly DriverService.DriverServiceClient _driverServiceClient;

        public DriverProvider()
        {
            _driverServiceClient = new DriverServiceClient();
        }

        public async Task<List<DriverService.DeliveryInvite>> GetDeliveryInvites(string token, double latitude, double longitude)
        {
            try
            {
                // If the service returns null, ToList throws, and the catch turns that into a null
                // result as well.
                return (await _driverServiceClient.GetDeliveryInvitesAsync(token, latitude, longitude)).ToList();
            }
            catch (Exception)
            {
                return null;
            }
        }

        public async Task<DeliveryInviteDetails> GetInviteDetails(string token, long orderid, double latitude, double longitude)
        {
            try
            {
                return await _driverServiceClient.GetInviteDetailsAsync(token, orderid, latitude, longitude);
            }
            catch (Exception)
            {
                // A failure returns a default-valued details object rather than null, so callers
                // cannot tell it from a missing record by a null check.
                return new DeliveryInviteDetails();
            }
        }

        public async Task<bool> InviteReceived(string token, long inviteid)
        {
            try
            {
                return await _driverServiceClient.InviteReceivedAsync(token, inviteid);
            }
            catch (Exception)
            {
                return false;
            }
        }

        public async Task<bool> PhoneHome(string token, string deviceid, string info)
        {
            try
            {
                return await _driverServiceClient.PhoneHomeAsync(token, deviceid, info);
            }
            catch (Exception)
            {
                return false;
            }
        }

        public void PhoneHomeSync(string token, string deviceid, string info)
        {
            // Blocks the calling thread until the call finishes; the boolean result is discarded,
            // and a failure escapes wrapped in an AggregateException.
            _driverServiceClient.PhoneHomeAsync(token, deviceid, info).Wait();
        }

        public async Task<InviteResponse> AcceptDelivery(string token, long orderid)
        {
            try
            {
                return await _driverServiceClient.AcceptDeliveryWithMessageAsync(token, orderid);
            }
            catch (Exception)
            {
                // An empty response object stands in for any failure, so callers must inspect its
                // fields rather than check for null.
                return new InviteResponse();
            }
        }

        public async Task<InviteResponse> RejectDeliveryChoice(string token, long orderid, int choice1, int choice2, int choice3)
        {
            try
            {
                // The three rejection choices are passed through as plain integers, unchecked.
                return await _driverServiceClient.RejectDeliveryChoiceAsync(token, orderid, choice1, choice2, choice3);
            }
            catch (Exception)
            {
                return new InviteResponse();
            }
        }

        public async Task<bool> CancelDelivery(string token, long orderid)
        {
            try
            {
                return await _driverServiceClient.CancelDeliveryAsync(token, orderid);
            }
            catch (Exception)
            {
                return false;
            }
        }

        public async Task<AllDeliveryDetails> GetAllAssignedDeliveryDetails(string token)
        {
            try
            {
                return await _driverServiceClient.GetAllAssignedDeliveryDetailsAsync(token);
            }
            catch (Exception)
            {
                return null;
            }
        }

        public async Task<CompleteOrderResponse> CompleteDelivery(string token, long orderid, string pin, TimeSpan deliveredTimeSpan, string changes, string appInfo)
        {
            try
            {
                // The delivered time span, change text and app info are forwarded unchanged; a
                // failure yields null rather than an empty response.
                return await _driverServiceClient.CompleteDeliveryWithTimespanAsync(token, orderid, pin, deliveredTimeSpan, changes, appInfo);
            }
            catch (Exception)
            {
                return null;
            }
        }

        public async Task<bool> SendLocation(string token, double latitude, double longitude, double? accuracy, double? heading, int secondsLeftToTrack)
        {
            try
            {
                return await _driverServiceClient.ReceiveLocationAsync(token, latitude, longitude, accuracy, heading);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Produces the JSON text passed as the changes argument of CompleteDelivery, using the
        /// shared JsonHelper.
        /// </summary>
        public static string SerialiseDriverChanges(DriverChange[] driverChanges)
        {
            return JsonHelper.Serialize(driverChanges);
        }
    }

    /// <summary>
    /// One changed order item: its id, value, substitution name and quantity.
    /// </summary>
    [DataContract]
    public class DriverChange
    {
        [DataMember]
        public long itemid { get; set; }
        [DataMember]
        public decimal value { get; set; }
        [DataMember]
        public string substitutionName { get; set; }
        [DataMember]
        public decimal quantity { get; set; }
    }
}
