/*
 * Contract to register a service and switch geolocation on or off.
 */
namespace IxriLia.App.Interfaces
{
    public interface IServiceController
    {
        void Register();
        void Geolocation(bool active);
    }
}
