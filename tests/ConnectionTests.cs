/*
 * Runs the gateway against a simulated strip through the GatewayTest helpers. Each test starts the
 * gateway, then checks the devices, their committed values and the requests the strip received.
 * The cases are a normal login, a refused password, and a disconnect followed by a reconnect.
 */
using System.Linq;
using PowerStrip;
using Xunit;

namespace Alsazo.Tests
{
    public class ConnectionTests : GatewayTest
    {
        [Fact]
        public void LogsInAndDiscoversEveryOutletAndTheInformation()
        {
            StartDiscovered();

            // Discovery yields key "0" for the strip information plus one "outlet_n" key per
            // outlet. Sorting keeps the check independent of dictionary order.
            Assert.Equal(new[] { "0", "outlet_1", "outlet_2", "outlet_3" }, Devices.Keys.OrderBy(k => k));
            Assert.Equal(new object[] { "Projector", "Amp", "Router" }, new[] { 1, 2, 3 }.Select(n => Value("outlet_" + n, "outletName")));
            Assert.Equal(new object[] { true, false, true }, new[] { 1, 2, 3 }.Select(n => Value("outlet_" + n, "powerstate")));
            Assert.Equal("WB-800-IPVM-6", Value("0", "model"));
            Assert.Equal(Strip.Firmware, Value("0", "firmware"));
            Assert.Equal(3, Value("0", "outletCount"));
            Assert.Equal(Strip.ServiceTag, Value("0", "serviceTag"));
        }

        [Fact]
        public void WrongPasswordDiscoversNothing()
        {
            Start(password: "wrong");

            Until(() => Logged().Contains("Login refused"));
            // The condition requires exactly two requests at the strip after the refusal. The
            // sleep allows time for any late discovery before asserting that no device exists.
            Until(() => Strip.Received.Count == 2);
            System.Threading.Thread.Sleep(300);
            Assert.Empty(Devices);
        }

        [Fact]
        public void DisconnectTakesEveryOutletOfflineAndConnectLogsInAgain()
        {
            StartDiscovered();
            var outlets = new[] { Outlet(1), Outlet(2), Outlet(3) };
            Assert.All(outlets, o => Assert.True(o.Connected));

            Gateway.Disconnect();

            Assert.All(outlets, o => Assert.False(o.Connected));

            Gateway.Connect();

            // A second "?OutletName" request shows that the reconnect repeated discovery. The same
            // outlet objects must then report connected again and still switch the strip.
            Until(() => Strip.Received.Count(r => r == "?OutletName") == 2);
            Assert.All(outlets, o => Assert.True(o.Connected));
            Outlet(2).TurnOn();
            Until(() => Strip.IsOn(2));
        }
    }
}
