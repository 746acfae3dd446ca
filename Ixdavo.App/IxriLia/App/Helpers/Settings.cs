using Plugin.Settings;
using Plugin.Settings.Abstractions;

namespace IxriLia.App.Helpers
{
    /// <summary>
    /// This is the Settings static class that can be used in your Core solution or in any
    /// of your client applications. All settings are laid out the same exact way with getters
    /// and setters. 
    /// </summary>
    public static class Settings
    {
        private const string SettingsKey = "settings_key";
        private static readonly string SettingsDefault = string.Empty;

        private static ISettings AppSettings => CrossSettings.Current;


        /// <summary>
        /// Kept in the platform's settings store under one key, so the value outlasts app restarts.
        /// Reading it before anything is stored returns an empty string.
        /// </summary>
        public static string GeneralSettings
        {
            get
            {
                return AppSettings.GetValueOrDefault(SettingsKey, SettingsDefault);
            }
            set
            {
                AppSettings.AddOrUpdateValue(SettingsKey, value);
            }
        }


    }
}
