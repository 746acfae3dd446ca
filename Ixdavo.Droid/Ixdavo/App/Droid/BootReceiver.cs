/*
 * Starts the PubNub background service when the device finishes booting, so it runs without the
 * user opening the app; any exception is reported to App Center instead of escaping the receiver.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Microsoft.AppCenter.Crashes;

namespace Ixdavo.App.Droid
{
    [BroadcastReceiver(Enabled = true, Exported = true, DirectBootAware = false)]
    [IntentFilter(new[] { Intent.ActionBootCompleted, "android.intent.action.QUICKBOOT_POWERON", "com.htc.intent.action.QUICKBOOT_POWERON" })]
    public class BootReceiver : BroadcastReceiver
    {
        public override void OnReceive(Context context, Intent intent)
        {
            try
            {
                // The standard boot action must match exactly, while any action containing
                // QUICKBOOT_POWERON is accepted, which covers both vendor quick-boot actions in
                // the filter.
                if (intent.Action.Equals(Intent.ActionBootCompleted) || intent.Action.Contains("QUICKBOOT_POWERON"))
                {
                    Intent myIntent = new Intent(context, typeof(IxriLia.App.Droid.Services.PubNubService));
                    myIntent.SetAction("My.Action");

                    context.StartService(myIntent);
                }
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
            }
        }
    }
}
