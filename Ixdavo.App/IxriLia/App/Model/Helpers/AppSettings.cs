/*
 * Persists app preferences in the Plugin.Settings cross-platform store. Each property reads or
 * writes one key with the same name as the property on every access, so nothing is cached in the
 * instance. Strings default to empty, UserId to 0 and TrackUntil to DateTime.MinValue. Decimal,
 * int and double values and the Flags enum are stored as text and parsed back with TryParse, which
 * falls back to zero when the text is missing or cannot be parsed.
 */
using DriverService;
using Plugin.Settings;
using Plugin.Settings.Abstractions;
using System;
using IxriLia.App.Data.Helpers;

namespace IxriLia.App.Model.Helpers
{
    public class AppSettings : IAppSettings
    {
        /// <summary>
        /// Static and fetched on every access, so all AppSettings instances read and write the same
        /// underlying store.
        /// </summary>
        private static ISettings Settings
        {
            get { return CrossSettings.Current; }
        }
        
        public string PushToken
        {
            get { return Settings.GetValueOrDefault("PushToken", ""); }
            set { Settings.AddOrUpdateValue("PushToken", value); }
        }

        public string Log
        {
            get { return Settings.GetValueOrDefault("Log", ""); }
            set { Settings.AddOrUpdateValue("Log", value); }
        }

        public string Postcode
        {
            get { return Settings.GetValueOrDefault("Postcode", ""); }
            set { Settings.AddOrUpdateValue("Postcode", value); }
        }

        /// <summary>
        /// LocationTracking sends this token, not Token, with each location update.
        /// </summary>
        public string PreviousToken
        {
            get { return Settings.GetValueOrDefault("PreviousToken", ""); }
            set { Settings.AddOrUpdateValue("PreviousToken", value); }
        }

        public string Token
        {
            get { return Settings.GetValueOrDefault("Token", ""); }
            set { Settings.AddOrUpdateValue("Token", value); }
        }

        public string MobilePhone
        {
            get { return Settings.GetValueOrDefault("MobilePhone", ""); }
            set { Settings.AddOrUpdateValue("MobilePhone", value); }
        }

        public string ContactName
        {
            get { return Settings.GetValueOrDefault("ContactName", ""); }
            set { Settings.AddOrUpdateValue("ContactName", value); }
        }

        public string SavedPostCode
        {
            get { return Settings.GetValueOrDefault("SavedPostCode", ""); }
            set { Settings.AddOrUpdateValue("SavedPostCode", value); }
        }

        public string SavedAddress1
        {
            get { return Settings.GetValueOrDefault("SavedAddress1", ""); }
            set { Settings.AddOrUpdateValue("SavedAddress1", value); }
        }

        public string SavedAddress2
        {
            get { return Settings.GetValueOrDefault("SavedAddress2", ""); }
            set { Settings.AddOrUpdateValue("SavedAddress2", value); }
        }

        public string SavedAddress3
        {
            get { return Settings.GetValueOrDefault("SavedAddress3", ""); }
            set { Settings.AddOrUpdateValue("SavedAddress3", value); }
        }

        public string SavedAddress4
        {
            get { return Settings.GetValueOrDefault("SavedAddress4", ""); }
            set { Settings.AddOrUpdateValue("SavedAddress4", value); }
        }

        public string Email
        {
            get { return Settings.GetValueOrDefault("Email", ""); }
            set { Settings.AddOrUpdateValue("Email", value); }
        }

        public string DeviceInfo
        {
            get { return Settings.GetValueOrDefault("DeviceInfo", ""); }
            set { Settings.AddOrUpdateValue("DeviceInfo", value); }
        }

        public string RegisterChannels
        {
            get { return Settings.GetValueOrDefault("RegisterChannels", ""); }
            set { Settings.AddOrUpdateValue("RegisterChannels", value); }
        }

        public long UserId
        {
            // The cast selects the long overload so that the value is stored and read as a long.
            get { return Settings.GetValueOrDefault("UserId", (long) 0); }
            set { Settings.AddOrUpdateValue("UserId", value); }
        }

        public DateTime TrackUntil
        {
            // DateTime.MinValue marks an unset value; a time-left figure computed from it, as
            // LocationTracking does, comes out negative.
            get { return Settings.GetValueOrDefault("TrackUntil", DateTime.MinValue); }
            set { Settings.AddOrUpdateValue("TrackUntil", value); }
        }

        public decimal AndroidAccuracy
        {
            // The value is written with ToString and read with TryParse, both in the current
            // culture, so it round-trips while the culture stays the same. Text that no longer
            // parses, for example after a culture change, reads back as zero. The other decimal,
            // int and double properties below work the same way.
            get { decimal result; return Decimal.TryParse(Settings.GetValueOrDefault("AndroidAccuracy", "0"), out result) ? result : Decimal.Zero; }
            set { Settings.AddOrUpdateValue("AndroidAccuracy", value.ToString()); }
        }

        public decimal IosAccuracy
        {
            get { decimal result; return Decimal.TryParse(Settings.GetValueOrDefault("IosAccuracy", "0"), out result) ? result : Decimal.Zero; }
            set { Settings.AddOrUpdateValue("IosAccuracy", value.ToString()); }
        }

        public decimal WindowsPhoneAccuracy
        {
            get { decimal result; return Decimal.TryParse(Settings.GetValueOrDefault("WindowsPhoneAccuracy", "0"), out result) ? result : Decimal.Zero; }
            set { Settings.AddOrUpdateValue("WindowsPhoneAccuracy", value.ToString()); }
        }

        public int MinimumBatteryLevelForThisAccuracy
        {
            // A missing key gives the default text "0", which parses to 0; any text that is not an
            // integer also gives 0.
            get { int result; return Int32.TryParse(Settings.GetValueOrDefault("MinimumBatteryLevelForThisAccuracy", "0"), out result) ? result : 0; }
            set { Settings.AddOrUpdateValue("MinimumBatteryLevelForThisAccuracy", value.ToString()); }
        }

        public decimal AccuracyOnCharge
        {
            get { decimal result; return Decimal.TryParse(Settings.GetValueOrDefault("AccuracyOnCharge", "0"), out result) ? result : Decimal.Zero; }
            set { Settings.AddOrUpdateValue("AccuracyOnCharge", value.ToString()); }
        }

        public double Latitude
        {
            get { double result; return Double.TryParse(Settings.GetValueOrDefault("Latitude", "0"), out result) ? result : 0D; }
            set { Settings.AddOrUpdateValue("Latitude", value.ToString()); }
        }

        public double Longitude
        {
            get { double result; return Double.TryParse(Settings.GetValueOrDefault("Longitude", "0"), out result) ? result : 0D; }
            set { Settings.AddOrUpdateValue("Longitude", value.ToString()); }
        }

        public double SearchLatitude
        {
            get { double result; return Double.TryParse(Settings.GetValueOrDefault("SearchLatitude", "0"), out result) ? result : 0D; }
            set { Settings.AddOrUpdateValue("SearchLatitude", value.ToString()); }
        }

        public double SearchLongitude
        {
            get { double result; return Double.TryParse(Settings.GetValueOrDefault("SearchLongitude", "0"), out result) ? result : 0D; }
            set { Settings.AddOrUpdateValue("SearchLongitude", value.ToString()); }
        }

        /// <summary>
        /// The qualified name is needed because, inside this class, the bare name AppSettings
        /// refers to the class itself.
        /// </summary>
        public DriverService.AppSettings Flags
        {
            // Any stored integer is cast to the enum; for example, a stored "5" yields the value 5
            // whether or not a member has it.
            get { Int32 result; return (DriverService.AppSettings) (Int32.TryParse(Settings.GetValueOrDefault("Flags", "0"), out result) ? result : 0); }
            // The numeric value is stored, not the member name, so the getter's integer parse can
            // read it back.
            set { Settings.AddOrUpdateValue("Flags", ((int) value).ToString()); }
        }
    }
}
