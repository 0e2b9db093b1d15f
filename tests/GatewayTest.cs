using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Alsazo.Paired.Outlet;
using Alsazo.TCP;
using Crestron.RAD.DeviceTypes.ExtensionDevice;
using Crestron.SimplSharp;
using PowerStrip;
using Xunit;

// The device factory is a process-wide singleton, so one gateway runs at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Alsazo.Tests
{
    /// <summary>
    /// Joins the real Gateway to a strip stand-in on loopback, as the host does: outlets Projector
    /// (on), Amp (off), Router (on), user admin, password secret.
    /// </summary>
    public abstract class GatewayTest : IDisposable
    {
        private readonly StringWriter _output = new StringWriter();
        private readonly TextWriter _console;
        protected readonly ConcurrentDictionary<string, AExtensionDevice> Devices = new ConcurrentDictionary<string, AExtensionDevice>();
        protected Strip Strip;
        protected Gateway Gateway;

        protected GatewayTest()
        {
            // The console writer is replaced for the whole process, and the driver and the strip
            // write from their own threads, so writes go through this synchronized wrapper. Logged
            // locks the same wrapper while it reads.
            _console = TextWriter.Synchronized(_output);
            Console.SetOut(_console);
        }

        /// <summary>
        /// What the driver and the stand-ins wrote to the console.
        /// </summary>
        protected string Logged()
        {
            lock (_console) return _output.ToString();
        }

        protected void Start(string model = "WB-800-IPVM-6", string password = "secret", bool logging = false)
        {
            // The strip always expects "secret", so a test that passes any other password to Start
            // makes the gateway log in with the wrong credentials.
            Strip = new Strip(0, "admin", "secret", model, new[] { "Projector", "Amp", "Router" }, new[] { true, false, true });
            Gateway = new Gateway { EnableLogging = logging };
            // This runs for every kind of change, so a removal overwrites the entry with whatever
            // GetPairedDevice returns at that point.
            Gateway.DeviceListChanged += (sender, e) => Devices[e.Item.Id] = (AExtensionDevice)Gateway.GetPairedDevice(e.Item.Id);
            Gateway.Initialize(IPAddress.Parse("127.0.0.1"), Strip.Port);
            Gateway.OverrideUsername("admin");
            Gateway.OverridePassword(password);
            Gateway.Connect();
        }

        protected void StartDiscovered(string model = "WB-800-IPVM-6", bool logging = false)
        {
            Start(model, logging: logging);
            // Discovery counts as done once a device with id "0" has been reported.
            Until(() => Devices.ContainsKey("0"));
        }

        protected void Until(Func<bool> condition)
        {
            var clock = Stopwatch.StartNew();
            while (!condition())
            {
                // Polls every 20 ms and fails with the full log once 5000 ms have passed without
                // the condition holding.
                Assert.True(clock.ElapsedMilliseconds < 5000, "timed out; the log:\n" + Logged());
                Thread.Sleep(20);
            }
        }

        protected object Value(string id, string key)
        {
            return Devices[id].CommittedValues[key];
        }

        protected Outlet Outlet(int number)
        {
            // Outlet(2) reads the device "outlet_2". The cast fails if that device is not an
            // Outlet.
            return (Outlet)Devices["outlet_" + number];
        }

        public void Dispose()
        {
            Gateway.Disconnect();
            Gateway.Dispose();
            Strip.Dispose();
        }
    }
}
