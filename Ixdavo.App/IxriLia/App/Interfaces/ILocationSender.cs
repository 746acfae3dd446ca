/*
 * Sends one location fix synchronously, with the seconds left to track, and reports success.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IxriLia.App.Interfaces
{
    public interface ILocationSender
    {

        bool SendLocationSync(string previousToken, double latitude, double longitude, double? accuracy, double? heading, int secondsLeft, bool https = false);

    }
}
