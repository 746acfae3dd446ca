using System;
using Android.App;
using Ixdavo.App.Interfaces;
using Android.Content;
using Android.OS;
using Microsoft.AppCenter.Crashes;

namespace Ixdavo.App.Droid
{
    public class BatterySettingsImplementation : IBatterySettings
    {
        public bool IsIgnoringBatteryOptimizations()
        {
            try
            {
                var pm = (PowerManager) Application.Context.GetSystemService(Context.PowerService);
                return pm.IsIgnoringBatteryOptimizations("com.IxriLia.app");
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
                return true;
            }
        }

        public void StartSetting()
        {
            Intent intent = new Intent();
            intent.SetAction(Android.Provider.Settings.ActionIgnoreBatteryOptimizationSettings);
            intent.AddFlags(ActivityFlags.NewTask);
            Application.Context.StartActivity(intent);
        }
    }
}
