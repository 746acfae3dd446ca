/*
 * Opens the device phone dialer for a number and turns dialing failures into alert messages
 * instead of exceptions.
 */
using System.Threading.Tasks;
using Ixdavo.App.Interfaces;
using Xamarin.Essentials;
using IxriLia.App;

namespace Ixdavo.App
{
    public class PhoneCall : IPhoneCall
    {
        private readonly IAlertController _alertController;

        public PhoneCall(IAlertController alertController)
        {
            _alertController = alertController;
        }

        /// <summary>
        /// A successful open returns without any alert. The specific catches must stay ahead of the
        /// general System.Exception catch, because C# rejects a catch made unreachable by an
        /// earlier broader one.
        /// </summary>
        public async Task MakeQuickCall(string number)
        {
            try
            {
                PhoneDialer.Open(number);
            }
            catch (System.ArgumentNullException anEx)
            {
                // Number was null or white space
                await _alertController.ShowMessage("Sorry, unable to dial. Please enter the number manually.");
            }
            catch (FeatureNotSupportedException ex)
            {
                // Phone Dialer is not supported on this device.
                await _alertController.ShowMessage("Sorry, this device does not appear to support phone calls.");
            }
            catch (System.Exception ex)
            {
                // Other error has occurred.
                await _alertController.ShowMessage("Sorry, there was an error.");
            }
        }
    }
}
