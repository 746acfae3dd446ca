using Android.Content;
using System;
using System.Net;
using IxriLia.App.Data.Helpers;
using IxriLia.App.Data.Models;
using IxriLia.App.Interfaces;
using Plugin.Battery;

namespace IxriLia.App.Droid
{
    internal class LocationSender : ILocationSender
    {
        public LocationSender()
        {
        }

        /// <summary>
        /// Posts position plus the current battery percent as JSON. Returns true only when the
        /// response body contains "true" anywhere.
        /// </summary>
        public bool SendLocationSync(string token, double latitude, double longitude, double? accuracy, double? heading, int secondsLeft,bool https = true)
        {
            // IXDAVO_API, when set, points the sender at that server instead.
            var api = Environment.GetEnvironmentVariable("IXDAVO_API");
            string url = (string.IsNullOrEmpty(api) ? "https://www.ixrilia.co.uk/" : api.TrimEnd('/') + "/") + "Services/Mobile.asmx/SetLocationAndBattery";

            // A missing accuracy or heading is sent as 0.0, so the server cannot tell absent from
            // zero.
            var locationJson = JsonHelper.Serialize(new SendLocation
                                                        {
                                                            token = token,
                                                            latitude = latitude,
                                                            longitude = longitude,
                                                            accuracy  = accuracy ?? 0.0,
                                                            heading = heading ?? 0.0,
                                                            secondsLeft = secondsLeft,
                                                            batterypercent = CrossBattery.Current.RemainingChargePercent
                                                        });

            using WebClient client = new WebClient();

            client.Headers.Add(HttpRequestHeader.ContentType, "application/json");

            // UploadString blocks the calling thread and throws WebException on a network or HTTP
            // error instead of returning false.
            var response = client.UploadString(url, "POST", locationJson);

            return response.Contains("true");
        }
    }
}
