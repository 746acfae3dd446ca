using PubnubApi;
using System;
using System.Collections.Generic;
using System.Linq;
using IxriLia.App.Droid.Services;

namespace IxriLia.App.Droid
{
    /// <summary>
    /// Receives the channels already provisioned for a push token and brings them in line with the
    /// app's tags: tags not yet provisioned are added, provisioned channels that are no longer tags
    /// are removed. Runs on the thread the PubNub client answers on, never the main thread.
    /// </summary>
    public class PNPushListChannelsCallback : PNCallback<PNPushListProvisionsResult>
    {
        const string TAG = "PNPushListChannelsCallback";

        private readonly string _token;
        private readonly string[] _tags;

        public PNPushListChannelsCallback(string token, string[] tags)
        {
            _token = token;
            _tags = tags ?? new string[0];
        }

        public override void OnResponse(PNPushListProvisionsResult result, PNStatus status)
        {
            // The audit failed, so nothing is known about this token's channels; the next
            // registration tries again.
            if (result == null || status == null || status.Error)
            {
                Android.Util.Log.Debug(TAG, "Push channel audit failed: " + (status == null ? "no status" : status.Category.ToString()));
                return;
            }

            var pubnub = PubNubService.Pubnub;
            if (pubnub == null)
            {
                return;
            }

            List<string> provisioned = result.Channels ?? new List<string>();

            // Empty tags (from a RegisterChannels list such as "a,,b") are not channels.
            string[] toAdd = _tags.Where(tag => !string.IsNullOrEmpty(tag) && !provisioned.Contains(tag)).Distinct().ToArray();
            string[] toRemove = provisioned.Where(channel => !_tags.Contains(channel)).Distinct().ToArray();

            if (toAdd.Length > 0)
            {
                pubnub.AddPushNotificationsOnChannels()
                    .PushType(PNPushType.GCM)
                    .Channels(toAdd)
                    .DeviceId(_token)
                    .Async(new PushChannelsChangedCallback<PNPushAddChannelResult>("add " + string.Join(",", toAdd)));
            }

            if (toRemove.Length > 0)
            {
                pubnub.RemovePushNotificationsFromChannels()
                    .PushType(PNPushType.GCM)
                    .Channels(toRemove)
                    .DeviceId(_token)
                    .Async(new PushChannelsChangedCallback<PNPushRemoveChannelResult>("remove " + string.Join(",", toRemove)));
            }
        }

        /// <summary>
        /// Only logs how an add or remove went; a failure is put right at the next registration,
        /// which audits again.
        /// </summary>
        private class PushChannelsChangedCallback<T> : PNCallback<T>
        {
            private readonly string _change;

            public PushChannelsChangedCallback(string change)
            {
                _change = change;
            }

            public override void OnResponse(T result, PNStatus status)
            {
                if (status == null || status.Error)
                {
                    Android.Util.Log.Debug(TAG, "Push channel " + _change + " failed: " + (status == null ? "no status" : status.Category.ToString()));
                }
            }
        }
    }
}
