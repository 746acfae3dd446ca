/*
 * Contract for opening battery settings and checking the optimization exemption.
 */
namespace Ixdavo.App.Interfaces
{
    public interface IBatterySettings
    {
        void StartSetting();
        bool IsIgnoringBatteryOptimizations();
    }
}
