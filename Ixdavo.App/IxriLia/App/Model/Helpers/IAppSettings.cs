/*
 * Persisted app state: tokens, location, contact details and saved address, per-platform accuracy
 * settings, a log, and flags.
 */
using System;

namespace IxriLia.App.Model.Helpers
{
    public interface IAppSettings
    {

        string PushToken { get; set; }
        string Postcode { get; set; }
        string Token { get; set; }
        double Latitude { get; set; }
        double Longitude { get; set; }
        /// <summary>
        /// NotificationHelper uses this rather than Token for push tags and server calls.
        /// </summary>
        string PreviousToken { get; set; }
        string MobilePhone { get; set; }
        string ContactName { get; set; }
        DateTime TrackUntil { get; set; }
        /// <summary>
        /// Holds the last device report built by NotificationHelper.PhoneHome.
        /// </summary>
        string DeviceInfo { get; set; }
        decimal AndroidAccuracy { get; set; }
        decimal IosAccuracy { get; set; }
        decimal WindowsPhoneAccuracy { get; set; }
        int MinimumBatteryLevelForThisAccuracy { get; set; }
        decimal AccuracyOnCharge { get; set; }
        string Log { get; set; }
        /// <summary>
        /// Typed by the DriverService.AppSettings enum, whose only named value is EnterPricePage.
        /// </summary>
        DriverService.AppSettings Flags { get; set; }
        double SearchLatitude { get; set; }
        double SearchLongitude { get; set; }
        /// <summary>
        /// A comma-separated list; GetTags adds each piece as a push tag.
        /// </summary>
        string RegisterChannels { get; set; }
        string SavedPostCode { get; set; }
        string SavedAddress1 { get; set; }
        string SavedAddress2 { get; set; }
        string SavedAddress3 { get; set; }
        string SavedAddress4 { get; set; }
        string Email { get; set; }

    }
}
