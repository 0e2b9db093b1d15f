// The host's part: loads the Alsazo gateway as Crestron Home does, shows its paired devices and what
// they commit, and lets a person drive them from the console.
//   Example <address> <port> <username> <password>
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using Alsazo.Paired.Outlet;
using Alsazo.TCP;
using Crestron.RAD.Common.Events;
using Crestron.RAD.DeviceTypes.ExtensionDevice;
using Crestron.SimplSharp;

namespace Example
{
    /// <summary>
    /// Drives the gateway from the console: arguments give address, port, username and password,
    /// each paired device the gateway adds is kept by id, and typed lines act on those devices
    /// until "quit" or end of input.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Printed for any line that matches no case, which includes a known word whose guard
        /// fails, such as "on 7" when no outlet_7 or device 7 has been added.
        /// </summary>
        private const string Help = "on N | off N | reset N | set N true|false | do N <command> [param] | cmd <name> | poll <ms> | show | quit";

        public static void Main(string[] args)
        {
            var uiFolder = Path.Combine(AppContext.BaseDirectory, "UiDefinitions");
            // Filled by the DeviceListChanged handler and read by the console loop and "show", so
            // entries are looked up by id from both sides.
            var devices = new ConcurrentDictionary<string, AExtensionDevice>();
            var gateway = new Gateway();
            gateway.DeviceListChanged += (sender, e) =>
            {
                // The device is fetched before the action is checked, but it is used only for
                // Added; Updated and Removed change nothing here, so an entry once stored is never
                // taken out.
                var id = e.Item.Id;
                // The cast throws InvalidCastException if the paired object is not an
                // AExtensionDevice.
                var device = (AExtensionDevice)gateway.GetPairedDevice(id);
                if (e.Action != ListChangedAction.Added)
                    return;
                // The indexer replaces any device already stored under the same id.
                devices[id] = device;
                Console.WriteLine($"Added {id}: {e.Item.Name} ({e.Item.DeviceType})");
                Show(id, device);
                // Subscribed after the first Show, so from here on each committed change prints as
                // "id key=value".
                device.PropertyCommitted += (key, value) => Console.WriteLine($"{id} {key}={value}");
                // Only an Outlet also reports powerStateOn and powerStateOff; other devices print
                // just their committed values and the UI line.
                var outlet = device as Outlet;
                if (outlet != null)
                {
                    outlet.powerStateOn += () => Console.WriteLine($"{id} event powerStateOn");
                    outlet.powerStateOff += () => Console.WriteLine($"{id} event powerStateOff");
                }
                // The definition is looked up under UiDefinitions next to the running program;
                // only whether it is null is printed.
                Console.WriteLine($"{id} UI definition {(device.HostGetUiDefinition(uiFolder) == null ? "did not come back" : "came back")}");
            };

            // The arguments are parsed without checks, so fewer than four, or a bad address or
            // port, throw before anything connects.
            gateway.Initialize(IPAddress.Parse(args[0]), int.Parse(args[1]));
            gateway.OverrideUsername(args[2]);
            gateway.OverridePassword(args[3]);
            // The username and password are overridden before Connect, so they are set when the
            // link starts.
            gateway.Connect();

            string line;
            while ((line = Console.ReadLine()) != null && line != "quit")
            {
                // N names outlet_N, or a paired device by its id (the Information device is 0).
                var words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                AExtensionDevice device = null;
                // "outlet_N" is tried first, then N as an id: "on 2" finds outlet_2, while "set 0
                // true" falls back to id 0 when there is no outlet_0; device stays null when
                // neither exists.
                if (words.Length > 1 && !devices.TryGetValue("outlet_" + words[1], out device))
                    devices.TryGetValue(words[1], out device);
                // Null for a device that is not an Outlet, so on, off and reset with such a device
                // print Help.
                var target = device as Outlet;
                bool state;
                switch (words.FirstOrDefault())
                {
                    case "on" when target != null: target.TurnOn(); break;
                    case "off" when target != null: target.TurnOff(); break;
                    case "reset" when target != null: target.Reset(); break;
                    // Needs exactly three words, such as "set 2 false".
                    case "set" when device != null && words.Length == 3:
                        // A value that is not true or false goes to the device as the string it is.
                        Console.WriteLine(bool.TryParse(words[2], out state) ? device.HostSetProperty("powerstate", state).Code : device.HostSetProperty("powerstate", words[2]).Code);
                        break;
                    case "do" when device != null && words.Length > 2:
                        // The parameter array always has one element: "do 2 blink" sends an empty
                        // string, "do 2 blink 3" sends "3"; the result code is printed.
                        Console.WriteLine(device.HostDoCommand(words[2], new[] { words.Length > 3 ? words[3] : "" }).Code);
                        break;
                    // Needs no device; the name goes to the gateway as typed.
                    case "cmd" when words.Length == 2: gateway.SendCustomCommandByName(words[1]); break;
                    // The value must parse as a ushort, 0 to 65535; "poll 70000" or "poll x"
                    // prints Help.
                    case "poll" when words.Length == 2 && ushort.TryParse(words[1], out var pollTime): gateway.SetUserAttribute("pollTime", pollTime); break;
                    case "show":
                        foreach (var paired in devices)
                            Show(paired.Key, paired.Value);
                        break;
                    default: Console.WriteLine(Help); break;
                }
            }
            // Reached on "quit" or end of input.
            gateway.Disconnect();
            gateway.Dispose();
        }

        private static void Show(string id, AExtensionDevice device)
        {
            // Prints the id and then each committed key=value pair, separated by spaces.
            Console.WriteLine($"{id} {string.Join(" ", device.CommittedValues.Select(v => $"{v.Key}={v.Value}"))}");
        }
    }
}
