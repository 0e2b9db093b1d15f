/*
 * Drives outlets through direct calls, property writes, host commands, named custom commands and
 * switches made at the strip itself, and checks both the strip state and the committed values. It
 * also covers polling set by the pollTime attribute, panel input that is refused or ignored, error
 * replies from the strip, and a model for which no power requests are sent. Conditions passed to
 * Until combine the strip side and the committed value, so both ends of a change are checked.
 */
using System.Linq;
using System.Threading;
using Crestron.RAD.Common.Enums;
using Xunit;

namespace Alsazo.Tests
{
    public class OutletTests : GatewayTest
    {
        [Fact]
        public void OperationsPanelToggleAndCommandsReachTheStrip()
        {
            StartDiscovered();
            var offEvents = 0;
            Outlet(1).powerStateOff += () => Interlocked.Increment(ref offEvents);

            Outlet(1).TurnOff();
            Until(() => !Strip.IsOn(1) && offEvents > 0 && Equals(Value("outlet_1", "powerstate"), false));
            // Reset must leave the outlet on again, as seen both at the strip and in the committed
            // powerstate.
            Outlet(1).Reset();
            Until(() => Strip.IsOn(1) && Equals(Value("outlet_1", "powerstate"), true));

            // A bool written to powerstate succeeds, while a string such as "on" returns Failure
            // in PanelMistakesAndInformationWritesChangeNothing.
            Assert.Equal(OperationResultCode.Success, Devices["outlet_2"].HostSetProperty("powerstate", true).Code);
            Until(() => Strip.IsOn(2));

            Devices["outlet_3"].HostDoCommand("outletpowerstatus", new[] { "3" });
            // The readings agree with one another: 1.5 A × 120 V = 180 W.
            Until(() => Equals(Value("outlet_3", "powerWatts"), 180) && Equals(Value("outlet_3", "powerAmps"), 1.5) && Equals(Value("outlet_3", "powerVoltage"), 120));
        }

        [Fact]
        public void CustomCommandsSwitchTheirOutlet()
        {
            StartDiscovered();

            Gateway.SendCustomCommandByName("outlet_2_on");
            Until(() => Strip.IsOn(2) && Equals(Value("outlet_2", "powerstate"), true));
            Gateway.SendCustomCommandByName("outlet_3_off");
            Until(() => !Strip.IsOn(3));
            Gateway.SendCustomCommandByName("outlet_3_reset");
            Until(() => Strip.IsOn(3));
        }

        [Fact]
        public void SwitchAtTheStripReachesTheOutlet()
        {
            StartDiscovered();
            var offEvents = 0;
            Outlet(3).powerStateOff += () => Interlocked.Increment(ref offEvents);

            Strip.Switch(3, "OFF");

            Until(() => offEvents > 0 && Equals(Value("outlet_3", "powerstate"), false));
        }

        [Fact]
        public void TotalPowerReachesTheInformation()
        {
            StartDiscovered();

            // The strip totals follow the same relation: 2.0 A × 120 V = 240 W.
            Until(() => Equals(Value("0", "powerWatts"), 240));
            Assert.Equal(2.0, Value("0", "powerAmps"));
            Assert.Equal(120, Value("0", "powerVoltage"));
            Assert.Equal(true, Value("0", "powerSafe"));
        }

        [Fact]
        public void PollTimeResetsTheGatewayAndOutletTimers()
        {
            StartDiscovered();

            Gateway.SetUserAttribute("pollTime", 500);

            // With a 500 ms poll time, at least three ?OutletStatus requests and a power request
            // for outlet 2 must reach the strip. The watts for outlets 1 and 3 are then committed
            // as 60 and 180.
            Until(() => Strip.Received.Count(r => r == "?OutletStatus") >= 3 && Strip.Received.Contains("?OutletPowerStatus=2"));
            Until(() => Equals(Value("outlet_1", "powerWatts"), 60) && Equals(Value("outlet_3", "powerWatts"), 180));

            // A poll time of 0 is raised to 250 ms: after the first round, the polling goes on.
            Gateway.SetUserAttribute("pollTime", 0);
            Thread.Sleep(500);
            // The count after the sleep is a baseline. A further ?OutletStatus beyond it shows
            // that polling still runs. Outlet 3, switched off at the strip, must then read 0 W.
            var polled = Strip.Received.Count(r => r == "?OutletStatus");
            Strip.Switch(3, "OFF");
            Until(() => Equals(Value("outlet_3", "powerWatts"), 0) && Strip.Received.Count(r => r == "?OutletStatus") > polled);
        }

        [Fact]
        public void PanelMistakesAndInformationWritesChangeNothing()
        {
            StartDiscovered();
            Until(() => Strip.Received.Contains("?PowerStatus"));
            // The count is taken after ?PowerStatus has arrived, so it serves as the baseline for
            // proving that the panel input below sends no request.
            var requests = Strip.Received.Count;

            // An unknown command returns Success but is only logged. Writes and commands on the
            // information device "0" also succeed, yet model keeps its discovered value.
            Assert.Equal(OperationResultCode.Success, Devices["outlet_2"].HostDoCommand("blink", new[] { "" }).Code);
            Assert.Equal(OperationResultCode.Failure, Devices["outlet_2"].HostSetProperty("powerstate", "on").Code);
            Assert.Equal(OperationResultCode.Success, Devices["0"].HostSetProperty("model", "other").Code);
            Assert.Equal(OperationResultCode.Success, Devices["0"].HostDoCommand("reset", new[] { "" }).Code);

            Thread.Sleep(300);
            Assert.Equal(requests, Strip.Received.Count);
            Assert.Equal(false, Value("outlet_2", "powerstate"));
            Assert.Equal("WB-800-IPVM-6", Value("0", "model"));
            Assert.Contains("Unhandled command: blink", Logged());
        }

        [Fact]
        public void StripErrorsAreLoggedAndLeaveTheOutletsAsTheyWere()
        {
            StartDiscovered(logging: true);

            Strip.Send("#Error");
            // Only three outlets were discovered, so this reply for outlet 9 must be logged as a
            // key error. The later switch of outlet 1 shows that replies are still processed.
            Strip.Send("?OutletPowerStatus=9,100,0.83,120");
            Strip.Switch(1, "OFF");

            Until(() => Equals(Value("outlet_1", "powerstate"), false));
            Assert.Contains("Invalid command or parameter", Logged());
            Assert.Contains("OUTLET_STATUS_ERR: The given key 'outlet_9'", Logged());
        }

        [Fact]
        public void PollTimeWithoutPowerReadingsStillPollsTheStates()
        {
            // For model "WB-100", no request containing "PowerStatus" may be sent. ?OutletStatus
            // polling continues anyway, and UPD_PWR_ERR is logged.
            StartDiscovered("WB-100");

            Gateway.SetUserAttribute("pollTime", 500);

            Until(() => Strip.Received.Count(r => r == "?OutletStatus") >= 3);
            Assert.Contains("UPD_PWR_ERR", Logged());
            Assert.DoesNotContain(Strip.Received, r => r.Contains("PowerStatus"));
        }
    }
}
