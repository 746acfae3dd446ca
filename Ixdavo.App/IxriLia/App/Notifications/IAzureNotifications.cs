/*
 * Contract for registering the device for push notifications via GCM.
 */
namespace IxriLia.App.Notifications
{
    public interface IAzureNotifications
    {
        void RegisterWithGCM();
    }
}
