/*
 * Singleton that turns discovered outlet data into outlet devices and announces each one through
 * the OutletStatusChanged event. It also declares a static Command event, which GatewayProtocol
 * subscribes to so it can send command text.
 */
using System;
using Crestron.SimplSharp;
using Alsazo.Paired.Outlet;

namespace Alsazo.TCP
{
    public sealed class GatewayDeviceFactory
    {
        public delegate void CommandEventHandler(object sender, CommandEventArgs e);

        public static event CommandEventHandler Command;

        private enum DeviceFactoryState
        {
            None,
            DiscoverDevices,
            Active,
            Inactive
        }

        private DeviceFactoryState _deviceFactoryState;

        internal event EventHandler<FactoryEventArgs> OutletStatusChanged;

        private static readonly GatewayDeviceFactory StaticInstance;

        static GatewayDeviceFactory()
        {
            StaticInstance = new GatewayDeviceFactory();
        }

        private GatewayDeviceFactory()
        {
        }

        public static GatewayDeviceFactory Instance
        {
            get { return StaticInstance; }
        }


        /// <summary>
        /// Creates outlet_1 to outlet_count, so names and states must each hold at least count
        /// entries. A null name falls back to Outlet- plus the zero-based index, so the first
        /// outlet becomes Outlet-0, and a state of 1 means on. Each Added event is raised
        /// synchronously. A failure for one outlet is logged and the loop continues.
        /// </summary>
        public void DiscoverDevices(ushort pollTime, bool powered, int count, string[] names, int[] states)
        {
            _deviceFactoryState = DeviceFactoryState.DiscoverDevices;
            CrestronConsole.PrintLine($"Factory: Discovering {count} Devices");
            CrestronConsole.PrintLine($"Name Array Size: {names.Length}");
            CrestronConsole.PrintLine($"State Array Size: {states.Length}");

            for (var i = 0; i <= count - 1; i++)
            {
                var num = i + 1;

                var id = $"outlet_{num}";
                var name = names[i] == null ? $"Outlet-{i}" : names[i];
                var state = states[i] == 1;

                CrestronConsole.PrintLine($"Added new device {id} named {name}");
                try
                {
                    var outlet = new Outlet(id, num, name, state, powered, pollTime, count);

                    OutletStatusChanged?.Invoke(this, new FactoryEventArgs(DeviceStatus.Added, outlet));
                }
                catch (Exception e)
                {
                    ErrorLog.Error("DISCOVERY_ERR: {0}", e.Message);
                    ErrorLog.Error("DISCOVERY_TRACE: {0}", e.StackTrace);
                }
            }
        }

        public void Dispose()
        {
            _deviceFactoryState = DeviceFactoryState.None;
        }


    }

    /// <summary>
    /// Carries the kind of change and the outlet it concerns.
    /// </summary>
    class FactoryEventArgs : EventArgs
    {
        public DeviceStatus Status { get; private set; }
        public Outlet Device { get; private set; }

        public FactoryEventArgs(DeviceStatus status, Outlet device)
        {
            Status = status;
            Device = device;
        }
    }
}
