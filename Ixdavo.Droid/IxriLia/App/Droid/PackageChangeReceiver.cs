using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using System;

namespace IxriLia.App.Droid
{
    /// <summary>
    /// Receives the broadcast sent when this app is updated in place.
    /// </summary>
    [BroadcastReceiver]
    [IntentFilter(new string[] { Intent.ActionMyPackageReplaced }) ]
    public class PackageChangeReceiver : BroadcastReceiver
    {
        public override void OnReceive(Context context, Intent intent)
        {
            // Any other action returns at once.
            if(intent.Action != Intent.ActionMyPackageReplaced)
            {
                return;
            }
        }
    }
}
