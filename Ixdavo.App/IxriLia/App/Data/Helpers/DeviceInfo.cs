/*
 * Holds a snapshot of the device, app, location permission, battery and push state, and renders it
 * as JSON through JsonHelper when turned into a string.
 */
namespace IxriLia.App.Data.Helpers
{
    public class DeviceInfo
    {
        public string Platform { get; set; }

        public string Version { get; set; }

        public string Model { get; set; }

        public string AppVersion { get; set; }

        public string Id { get; set; }

        public bool IsGeolocationAvailable { get; set; }

        public bool IsGeolocationEnabled { get; set; }

        public int RemainingChargePercent { get; set; }

        public bool IsListening { get; set; }

        public bool IsGeolocationAlwaysEnabled { get; set; }

        public string PushToken { get; set; }

        /// <summary>
        /// DataContractJsonSerializer handles this class, so every public read/write property here
        /// is written out.
        /// </summary>
        public override string ToString()
        {
            return JsonHelper.Serialize(this);
        }
    }
}
