/*
 * Plain data holders for what the device reports: identity, outlet count, per-outlet states and
 * names, total power readings, a safe flag and a per-outlet power array.
 */
namespace Alsazo.TCP
{
    public class PowerState
    {
        public int Amps;
        public int Watts;
        public int Voltage;
    }

    public class DriverState
    {
        public string Firmware;
        public string ServiceTag;
        public string Model;
        public int OutletCount;

        public double PowerAmps;
        public int PowerWatts;
        public int PowerVoltage;
        public bool PowerSafe;

        public int[] OutletStates;
        public string[] OutletNames;
        public PowerState[] PowerStates;
    }
}
