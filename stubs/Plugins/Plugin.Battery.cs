// Stand-in for Plugin.Battery (CrossBattery.Current): level and charging state are the phone's
// (Ixdavo.Stubs.PhoneDevice.BatteryPercent/Charging, set by its `battery PERCENT [charging]` command).
using Ixdavo.Stubs;
using Plugin.Battery.Abstractions;

namespace Plugin.Battery.Abstractions
{
    public enum BatteryStatus
    {
        Charging,
        Discharging,
        Full,
        NotCharging,
        Unknown
    }

    public interface IBattery
    {
        int RemainingChargePercent { get; }
        BatteryStatus Status { get; }
    }
}

namespace Plugin.Battery
{
    public static class CrossBattery
    {
        public static IBattery Current { get; } = new PhoneBattery();
    }

    public class PhoneBattery : IBattery
    {
        public int RemainingChargePercent => PhoneDevice.BatteryPercent;

        public BatteryStatus Status => PhoneDevice.Charging ? BatteryStatus.Charging : BatteryStatus.Discharging;
    }
}
