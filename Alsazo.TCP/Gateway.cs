/*
 * Drives a networked power distribution unit over TCP as a gateway whose paired devices are one
 * outlet device per port plus an information widget. Gateway builds the transport and a
 * GatewayProtocol, then forwards connect, disconnect, credentials and disposal to it. The protocol
 * answers the login prompts and then queries firmware, service tag, model, outlet count, outlet
 * states and outlet names. The name reply starts discovery through the shared
 * GatewayDeviceFactory, whose Added events create the outlet devices. Outlets request commands
 * through SendCommandEvent, which the protocol turns into !OutletSet and ?OutletPowerStatus text,
 * while a timer re-queries outlet status every poll period.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Crestron.RAD.Common;
using Crestron.RAD.Common.BasicDriver;
using Crestron.RAD.Common.Enums;
using Crestron.RAD.Common.Events;
using Crestron.RAD.Common.Interfaces;
using Crestron.RAD.Common.Transports;
using Crestron.RAD.DeviceTypes.Gateway;
using Crestron.SimplSharp;
using Crestron.SimplSharp.CrestronSockets;
using Newtonsoft.Json;
using RADCommon.Devices.Gateway.Interfaces;
using Alsazo.Paired.Information;
using Alsazo.Paired.Outlet;

namespace Alsazo.TCP
{
    /// <summary>
    /// Driver entry point. Each override wraps its work in try/catch, so errors are written to
    /// ErrorLog and are not passed back to the caller.
    /// </summary>
    public class Gateway : AGateway, ITcp
    {
        /// <summary>
        /// Must run before Connect. The transport is assigned to ConnectionTransport first because
        /// the protocol is built from it, and EnableLogging is copied into both objects at this
        /// point.
        /// </summary>
        public void Initialize(IPAddress ipAddress, int port)
        {
            var transport = new GatewayTransport { EnableLogging = EnableLogging };
            transport.Initialize(ipAddress, port);
            ConnectionTransport = transport;
            Port = port;

            Protocol = new GatewayProtocol(ConnectionTransport, Id) { EnableLogging = EnableLogging };
            Protocol.Initialize(DriverData);
        }

        /// <summary>
        /// Connects the base transport first. The protocol then hooks the factory outlet events and
        /// sends the discovery request. A failure in either step is logged, not thrown.
        /// </summary>
        public override void Connect()
        {
            try
            {
                base.Connect();
                (Protocol as GatewayProtocol).Connect();
            }
            catch (Exception e)
            {
                ErrorLog.Error(string.Format("GATEWAY_CONN_ERR: {0}", e.Message));
            }
        }

        /// <summary>
        /// After the base disconnect, the protocol only unhooks the factory outlet events. Its own
        /// list of paired outlets is left as it is.
        /// </summary>
        public override void Disconnect()
        {
            try
            {
                base.Disconnect();
                (Protocol as GatewayProtocol).Disconnect();
            }
            catch (Exception e)
            {
                ErrorLog.Error(string.Format("GATEWAY_DISCONN_ERR: {0}", e.Message));
            }
        }

        /// <summary>
        /// Stores the username on the protocol, which sends it when the device shows its Username:
        /// prompt.
        /// </summary>
        public override void OverrideUsername(string username)
        {
            if (EnableLogging)
                Log($"OVERRIDE_USER: {username}");
            try
            {
                Log($"set username: {username}");
                (Protocol as GatewayProtocol).Username = username;
            }
            catch (Exception e)
            {
                ErrorLog.Error(string.Format("OVERRIDE_USER_ERR: {0}", e.Message));
            }
        }

        /// <summary>
        /// The password is masked in the log and kept on the protocol until the Password: prompt
        /// arrives.
        /// </summary>
        public override void OverridePassword(string password)
        {
            if (EnableLogging)
                Log("OVERRIDE_PASS: ********");

            try
            {
                (Protocol as GatewayProtocol).Password = password;
            }
            catch (Exception e)
            {
                ErrorLog.Error(string.Format("OVERRIDE_PASS_ERR: {0}", e.Message));
            }
        }

        /// <summary>
        /// Adds only logging and error capture around the base handling.
        /// </summary>
        protected override void OnDeviceListChanged(object sender, ListChangedEventArgs<IDeviceInformation> deviceListChangedEventArgs)
        {
            if (EnableLogging)
                Log("GATEWAY_DEVICE_CHANGED");
            try
            {
                base.OnDeviceListChanged(sender, deviceListChangedEventArgs);
            }
            catch (Exception e)
            {
                ErrorLog.Error(string.Format("GATEWAY_DEVICE_CHANGED_ERR: {0}", e.Message));
            }
        }

        /// <summary>
        /// Disposes the base first and then the protocol, which releases its timer, its information
        /// widget and its outlets.
        /// </summary>
        public override void Dispose()
        {
            if (EnableLogging)
                Log("GATE_DISPOSE");

            try
            {
                base.Dispose();
                Protocol.Dispose();
            }
            catch (Exception e)
            {
                ErrorLog.Error(string.Format("GATE_DISPOSE_ERR: {0}", e.Message));
            }
        }

        /// <summary>
        /// Explicit ITcp member that returns the port stored by Initialize.
        /// </summary>
        int ITcp.Port
        {
            get
            {
                return this.Port;
            }
        }
    }

    /// <summary>
    /// Holds the parsed device state and the paired outlets. Outlets are keyed by ids of the form
    /// outlet_N, with N counting from 1.
    /// </summary>
    class GatewayProtocol : AGatewayProtocol
    {
        /// <summary>
        /// Holds only outlets; the information widget is tracked separately in _informationDevice.
        /// </summary>
        private readonly Dictionary<string, Outlet> _pairedDevices = new Dictionary<string, Outlet>();
        internal String Username;
        internal String Password;
        /// <summary>
        /// Filled one field at a time as query replies arrive. It is serialized to JSON for the
        /// information widget.
        /// </summary>
        public DriverState Status = new DriverState();
        private Information _informationDevice;
        private CTimer _powerStateTimer;
        /// <summary>
        /// Poll period in milliseconds, used by the status timer and handed to the outlets; the
        /// default is 20000.
        /// </summary>
        internal ushort PollTime = 20000;
        /// <summary>
        /// Models for which power readings are queried and whose outlets are created as powered.
        /// </summary>
        private readonly List<string> SupportPower = new List<string>
        {
            "WB-800VPS-IPVM-18",
            "WB-800VPS-IPVM-12",
            "WB-800CH1U-IPVM-8",
            "WB-800-IPVM-6"
        };


        /// <summary>
        /// Hooks the static factory Command event and starts the status timer with both the first
        /// tick and the period set to PollTime. With the default, the first GetOutletStatus goes
        /// out 20000 ms after construction.
        /// </summary>
        public GatewayProtocol(ISerialTransport transport, byte id)
            : base(transport, id)
        {
            // Installs GatewayValidateResponse as the base validation delegate.
            base.ValidateResponse = GatewayValidateResponse;

            GatewayDeviceFactory.Command += OnCommand;

            EnableStackTrace = true;

            _powerStateTimer = new CTimer(UpdatePowerState, null, PollTime, PollTime);
        }

        public override void Initialize(object driverData)
        {
            base.Initialize(driverData);
        }
        /// <summary>
        /// Timer callback that sends the GetOutletStatus custom command. The ?OutletStatus reply
        /// then refreshes the on state of every outlet.
        /// </summary>
        private void UpdatePowerState(object userSpecific)
        {
            this.SendCustomCommandByName("GetOutletStatus");
        }

        public override void SetUserAttribute(string attributeId, ushort attributeValue)
        {
            if (EnableLogging)
                Log($"USER_ATT: id: {attributeId} value: {attributeValue}");

            // The first tick is delayed by one and a half periods, then repeats every period. For
            // 20000 the first tick comes at 30000 ms, then every 20000. A ushort tops out at
            // 65535, so dueTime stays well inside int. Periods under 250 ms are raised to 250, as in
            // the outlets, so a zero cannot stop the polling.
            if (attributeId == "pollTime")
            {
                PollTime = attributeValue;

                var dueTime = attributeValue + (attributeValue / 2);
                var period = attributeValue >= 250 ? attributeValue : 250;

                if (_powerStateTimer != null)
                    _powerStateTimer.Reset(dueTime, period);

                // The outlet number is the text after the last underscore, so outlet_4 gives 4.
                // Each outlet receives the unclamped PollTime together with its number and the
                // total outlet count.
                foreach (var pd in _pairedDevices)
                {
                    var outletNum = Int32.Parse(pd.Key.Split('_').Last());
                    _pairedDevices[pd.Key].UpdateTimer(PollTime, outletNum, _pairedDevices.Count);
                }
            }
        }

        public override void DataHandler(string rx)
        {
            if (EnableLogging)
                Log($"DATA_HANDLER: {rx}");
            base.DataHandler(rx);
        }

        /// <summary>
        /// When the response holds a newline, only the second line is kept, so A\nB\nC gives B. A
        /// response that ends at its first newline yields an empty string. If an exception occurs,
        /// the response is passed on unchanged.
        /// </summary>
        protected override ValidatedRxData ResponseValidator(string response, CommonCommandGroupType commandGroup)
        {
            if (EnableLogging)
                Log($"RESP_VALID: data: {response}, grp: {commandGroup}");

            try
            {
                var data = response.Contains("\n") ? response.Split('\n')[1] : response;

                return new ValidatedRxData(true, data);
            }
            catch (Exception e)
            {
                ErrorLog.Error("VALIDATE_ERR: {0}", e.Message);
            }

            if (EnableLogging)
                Log($"sending unaltered ValidatedData: {response}");

            return new ValidatedRxData(true, response);
        }

        /// <summary>
        /// Routes each reply by the text before the first '='. The text after it, up to any second
        /// '=', becomes the parameter. For example, ?Model=X gives command ?Model and param X, and
        /// a reply with no '=' becomes the command with an empty param.
        /// </summary>
        protected override void ChooseDeconstructMethod(ValidatedRxData validatedData)
        {
            if (EnableLogging)
            {
                Log("ChooseDeconstructMethod");
                validatedData.Dump();
            }

            var command = validatedData.Data.Contains('=') ? validatedData.Data.Split('=')[0] : validatedData.Data;
            var param = validatedData.Data.Contains('=') ? validatedData.Data.Split('=')[1] : "";

            switch (command)
            {
                // Relies on OutletCount, OutletNames and OutletStates already being filled. The
                // factory raises one Added event per outlet, which reaches AddOutletDevice through
                // the handler hooked in Connect. Only after that are the custom commands and the
                // information widget added.
                case ("DiscoverDevicesResponse"):
                    foreach (var name in Status.OutletNames)
                    {
                        if (EnableLogging)
                            Log($"Outlet Name: {name}");
                    }

                    var powered = SupportPower.Contains(Status.Model);

                    Log($"Count: {Status.OutletCount}");

                    GatewayDeviceFactory.Instance.DiscoverDevices(this.PollTime, powered, Status.OutletCount, Status.OutletNames, Status.OutletStates);

                    AddOutletCommands(Status.OutletCount);

                    Log("Adding Info Widget");
                    try { AddInformationWidget(); }
                    catch (Exception e) { ErrorLog.Error("ADD_INFO_ERR: {0}", e.Message); }

                    break;

                // Login handshake: each prompt is answered with the stored credential, and the
                // success line starts the status queries.
                case ("Username:"):
                    {
                        Log("Got Username Prompt, sending username");
                        SendCommand(new CommandSet("Username", Username, CommonCommandGroupType.Generic));
                        break;
                    }
                case ("Password:"):
                    {
                        Log("Got Password Prompt, sending password");
                        SendCommand(new CommandSet("Password", Password, CommonCommandGroupType.Generic));
                        break;
                    }
                // The name reply is what starts discovery, so it depends on the count and status
                // replies having been handled first. A model known before the count arrives
                // decides whether the power array is created.
                case ("Successfully Logged In!"):
                    Log("Getting status");
                    this.SendCustomCommandByName("GetFirmware");
                    this.SendCustomCommandByName("GetServiceTag");
                    this.SendCustomCommandByName("GetModel");
                    this.SendCustomCommandByName("GetOutletCount");
                    this.SendCustomCommandByName("GetOutletStatus");
                    this.SendCustomCommandByName("GetOutletName");
                    break;

                case ("?Firmware"):
                    Log($"Got Firmware: {param}");
                    Status.Firmware = param;
                    break;
                case ("?ServiceTag"):
                    Log($"Got ServiceTag: {param}");
                    Status.ServiceTag = param;
                    break;
                case ("?Model"):
                    Log($"Got Model: {param}");
                    Status.Model = param;
                    // For supported models, a power query is sent as soon as the model is known.
                    if (SupportPower.Contains(Status.Model))
                        this.SendCustomCommandByName("GetPowerStatus");
                    break;
                case ("?OutletCount"):
                    Log($"Got OutletCount: {param}");
                    // An unparsable count leaves OutletCount at 0. For a supported model the power
                    // array gets count + 1 entries, so 8 outlets give 9.
                    Int32.TryParse(param, out Status.OutletCount);
                    if (SupportPower.Contains(Status.Model))
                        Status.PowerStates = new PowerState[Status.OutletCount + 1];
                    break;

                case ("?OutletStatus"):
                    Log($"Got OutletState: {param}");
                    // Parses a comma list such as 1,0,1 into [1,0,1]. With that list, outlet_2
                    // reads index 1, which is 0, so it is set off. Keys without an underscore read
                    // index 0.
                    Status.OutletStates = Array.ConvertAll(param.Split(','), int.Parse);
                    foreach (var outlet in _pairedDevices)
                    {
                        var num = 0;
                        if (outlet.Key.Contains("_")) num = int.Parse(outlet.Key.Split('_')[1]) - 1;

                        Log($"Updating Outlet({outlet.Key}): {num} ({Status.OutletStates[num] == 1})");

                        _pairedDevices[outlet.Key].UpdateState(Status.OutletStates[num] == 1);
                    }
                    break;

                // A change notice sent by the device itself; the full outlet status is queried
                // again.
                case ("~OutletStatus"):
                    this.SendCustomCommandByName("GetOutletStatus");
                    break;
                case ("?OutletName"):
                    Log($"Got OutletName: {param}");
                    // Nothing is stored until a reply ends in '}'. Each entry then loses its first
                    // and last character, so {Desk},{Rack} gives Desk and Rack.
                    if (param.Last() != '}') break;
                    Status.OutletNames =
                        param
                            .Split(',')
                            .ToList()
                            .Select(n => n.Substring(1, n.Length - 2))
                            .ToArray();
                    // Feeds the DiscoverDevicesResponse marker back into DataHandler to start
                    // discovery with the names just stored.
                    DataHandler("DiscoverDevicesResponse");
                    break;
                case ("?PowerStatus"):
                    Log($"Got PowerStatus: {param}");
                    // Fields are watts, amps, voltage and a safe flag, so 350,2.9,120,1 gives 350
                    // W, 2.9 A, 120 V and PowerSafe true. The whole Status is then pushed to the
                    // information widget as JSON.
                    var powerData = param.Split(',');
                    Int32.TryParse(powerData[0], out Status.PowerWatts);
                    Double.TryParse(powerData[1], out Status.PowerAmps);
                    Int32.TryParse(powerData[2], out Status.PowerVoltage);
                    var safe = 0;
                    Int32.TryParse(powerData[3], out safe);

                    Status.PowerSafe = safe == 1;
                    _informationDevice.UpdateStatus(JsonConvert.SerializeObject(Status));
                    break;
                case ("?OutletPowerStatus"):
                    Log($"Got OutletPowerStatus: {param}");
                    try
                    {
                        // Fields are outlet number, watts, amps and voltage, so 3,120,1.0,120
                        // updates outlet_3. UpdatePower takes amps before watts. An unparsable
                        // number gives outlet_0, and an unknown key or a short reply is caught and
                        // logged with its stack trace.
                        int number = 0, watts;
                        double amps;
                        Int32.TryParse(param.Split(',')[0], out number);
                        Int32.TryParse(param.Split(',')[1], out watts);
                        Double.TryParse(param.Split(',')[2], out amps);
                        int voltage;
                        Int32.TryParse(param.Split(',')[3], out voltage);

                        var key = string.Format("outlet_{0}", number);

                        Log($"KEY: {key}");

                        _pairedDevices[key].UpdatePower(amps, watts, voltage);

                    }
                    catch (Exception e)
                    {
                        ErrorLog.Error("OUTLET_STATUS_ERR: {0}", e.Message);
                        ErrorLog.Error("OUTLET_STATUS_TRACE: {0}", e.StackTrace);
                    }

                    break;
                case ("#Error"):
                    Log("Invalid command or parameter");
                    break;
                default:
                    Log($"Unhandled response: {command}");
                    break;
            }
        }

        /// <summary>
        /// After the base handling, the new connection state is passed to every outlet; the
        /// information widget is not included.
        /// </summary>
        protected override void ConnectionChangedEvent(bool connection)
        {
            base.ConnectionChangedEvent(connection);

            foreach (var pd in _pairedDevices.Values)
            {
                pd.SetConnectionStatus(connection);
            }
        }

        /// <summary>
        /// Handler for the static factory Command event. The event Id becomes the command name, and
        /// the Command text is sent unchanged.
        /// </summary>
        public void OnCommand(object sender, CommandEventArgs e)
        {
            CommandSet cmd = new CommandSet(e.Id, e.Command, CommonCommandGroupType.Generic);

            if (EnableLogging)
                Log($"OnCommand>Sending Command: {cmd.Command} : {cmd.Parameters}");

            SendCommand(cmd);
        }

        /// <summary>
        /// Removing the handler before adding it keeps a single subscription when Connect runs more
        /// than once.
        /// </summary>
        public void Connect()
        {
            GatewayDeviceFactory.Instance.OutletStatusChanged -= Factory_PairedDeviceStatusChanged;

            GatewayDeviceFactory.Instance.OutletStatusChanged += Factory_PairedDeviceStatusChanged;

            SendDeviceDiscoveryRequest();
        }

        public void Disconnect()
        {
            GatewayDeviceFactory.Instance.OutletStatusChanged -= Factory_PairedDeviceStatusChanged;
        }

        /// <summary>
        /// Unhooks the static Command event first. It then disposes the timer, the widget and each
        /// outlet, clears the list and disposes the base.
        /// </summary>
        public override void Dispose()
        {
            try
            {
                GatewayDeviceFactory.Command -= OnCommand;

                if (_powerStateTimer != null)
                    _powerStateTimer.Dispose();
                if (_informationDevice != null)
                    _informationDevice.Dispose();

                foreach (var d in _pairedDevices.Values)
                {
                    if (d != null)
                        d.Dispose();
                }

                _pairedDevices.Clear();


                base.Dispose();
            }
            catch (Exception e)
            {
                ErrorLog.Error("PROTO_DISPOSE_ERR: {0}", e.Message);
            }
        }


        /// <summary>
        /// Sends the text DiscoverDevices under the command name DeviceDiscovery.
        /// </summary>
        private void SendDeviceDiscoveryRequest()
        {
            CommandSet cmd = new CommandSet("DeviceDiscovery", "DiscoverDevices", CommonCommandGroupType.Generic);

            if (EnableLogging)
                Log($"SendDeviceDiscoveryRequest>SendCommand: {cmd.Command} : {cmd.Parameters}");

            SendCommand(cmd);
        }


        /// <summary>
        /// Dispatches factory events to add, update or remove an outlet. Other statuses are
        /// ignored, and any failure is logged.
        /// </summary>
        private void Factory_PairedDeviceStatusChanged(object sender, FactoryEventArgs args)
        {
            if (EnableLogging)
                Log($"Factory_PairedDeviceStatusChanged - status: {args.Status}");
            try
            {
                switch (args.Status)
                {
                    case DeviceStatus.Added:
                        AddOutletDevice(args.Device);
                        break;
                    case DeviceStatus.Updated:
                        UpdateOutletDevice(args.Device);
                        break;
                    case DeviceStatus.Removed:
                        RemoveOutletDevice(args.Device);
                        break;
                }
            }
            catch (Exception e)
            {
                ErrorLog.Error("FACT_STAT_CHANGE_ERR: {0}", e.Message);
            }
        }

        /// <summary>
        /// Replaces any earlier widget, so repeated discovery keeps only one. The widget uses id 0
        /// and starts from the indented JSON of the current Status.
        /// </summary>
        private void AddInformationWidget()
        {
            Log("AddInformationWidget");
            var info = JsonConvert.SerializeObject(Status, Formatting.Indented);
            if (_informationDevice != null)
                _informationDevice.Dispose();
            _informationDevice = new Information("0", info);

            _informationDevice.SetConnectionStatus(IsConnected);

            var pairedInfo = new GatewayPairedDeviceInformation(_informationDevice.Id, _informationDevice.Name, _informationDevice.Description, _informationDevice.Manufacturer, _informationDevice.Model, _informationDevice.DeviceType, _informationDevice.DeviceSubtype);

            AddPairedDevice(pairedInfo, _informationDevice); //Add instance to Gateway device
        }

        private void AddOutletDevice(Outlet pairedDevice)
        {
            pairedDevice.SetConnectionStatus(IsConnected);

            // A duplicate Id keeps the first instance and disposes the new one, so SendCommandEvent is
            // hooked only once per outlet and the new one's timer does not run on.
            if (!_pairedDevices.ContainsKey(pairedDevice.Id))
            {
                var pairedInfo = new GatewayPairedDeviceInformation(pairedDevice.Id, pairedDevice.Name, pairedDevice.Description, pairedDevice.Manufacturer, pairedDevice.Model, pairedDevice.DeviceType, pairedDevice.DeviceSubtype);

                AddPairedDevice(pairedInfo, pairedDevice);

                _pairedDevices.Add(pairedDevice.Id, pairedDevice);

                pairedDevice.SendCommandEvent += OnSendCommand;
            }
            else
                pairedDevice.Dispose();
        }

        /// <summary>
        /// Turns an outlet request into device text using the number after the underscore in its
        /// id. For outlet_3, powerstate with Params True gives name outlet_3_on and text
        /// !OutletSet=3,ON; any other Params value gives off. These names match the ones from
        /// AddOutletCommands. Matching ignores case, unknown commands are skipped, and
        /// OutletPowerStatus requests are not logged.
        /// </summary>
        public void OnSendCommand(object sender, CommandEventArgs e)
        {
            if(e.Command != "OutletPowerStatus")
                Log($"CMD: {e.Command}, ID: {e.Id}");

            try
            {
                CommandSet cmd;
                string text;
                string name;

                switch (e.Command.ToLower())
                {
                    case ("powerstate"):
                        name = $"{e.Id}_{(e.Params == "True" ? "on" : "off")}";
                        text = string.Format("!OutletSet={0},{1}", e.Id.Split('_')[1], (e.Params == "True" ? "ON" : "OFF"));
                        break;
                    case ("reset"):
                        name = string.Format("{0}_reset", e.Id);
                        text = string.Format("!OutletSet={0},RESET", e.Id.Split('_')[1]);
                        break;
                    case ("outletpowerstatus"):
                        name = string.Format("{0}_powerstatus", e.Id);
                        text = string.Format("?OutletPowerStatus={0}", e.Id.Split('_')[1]);
                        break;
                    default:
                        Log($"Unhandled Command {e.Command}, skipping");
                        return;
                }

                cmd = new CommandSet(name, text, CommonCommandGroupType.Generic);

                Log($"OnSendCommand>SendCommand:  {cmd.Command} : {cmd.Parameters}");

                SendCommand(cmd);
            }
            catch (Exception error)
            {
                ErrorLog.Error("onSendCommand ERR: {0}", error.Message);
            }
        }

        /// <summary>
        /// Only outlets with known ids are refreshed on the gateway, but the connection state is
        /// set on the outlet in every case.
        /// </summary>
        private void UpdateOutletDevice(Outlet pairedDevice)
        {
            pairedDevice.SetConnectionStatus(IsConnected);

            if (_pairedDevices.ContainsKey(pairedDevice.Id))
            {
                var pairedInfo = new GatewayPairedDeviceInformation(pairedDevice.Id, pairedDevice.Name, pairedDevice.Description, pairedDevice.Manufacturer, pairedDevice.Model, pairedDevice.DeviceType, pairedDevice.DeviceSubtype);

                UpdatePairedDevice(pairedDevice.Id, pairedInfo);
            }
        }

        /// <summary>
        /// Stops the outlet's timer before removing it from the gateway and from the dictionary.
        /// Unknown ids are ignored.
        /// </summary>
        private void RemoveOutletDevice(Outlet pairedDevice)
        {
            if (_pairedDevices.ContainsKey(pairedDevice.Id))
            {
                Log($"pairedDevice.StopTimer id: {pairedDevice.Id}");

                pairedDevice.StopTimer();

                RemovePairedDevice(pairedDevice.Id);
                _pairedDevices.Remove(pairedDevice.Id);
            }
        }

        /// <summary>
        /// Maps any response to the fixed DiscoverDevicesResponse marker, the name of the discovery
        /// case in ChooseDeconstructMethod.
        /// </summary>
        private ValidatedRxData GatewayValidateResponse(string response, CommonCommandGroupType commandGroup)
        {
            Log($"Validated Data: {response}");
            return new ValidatedRxData(true, "DiscoverDevicesResponse");
        }

        /// <summary>
        /// Registers three commands for each outlet from 1 to count. For count 2 these are
        /// outlet_1_on, outlet_1_off and outlet_1_reset plus the same three for outlet_2, six in
        /// all. A count of 0 adds none.
        /// </summary>
        private void AddOutletCommands(int count)
        {
            try
            {
                Log("adding custom commands");
                for (var i = 1; i <= count; i++)
                {
                    var onName = $"outlet_{i}_on";
                    var offName = $"outlet_{i}_off";
                    var resetName = $"outlet_{i}_reset";

                    this.AddCustomCommand(onName, $"!OutletSet={i},ON", null);
                    this.AddCustomCommand(offName, $"!OutletSet={i},OFF", null);
                    this.AddCustomCommand(resetName, $"!OutletSet={i},RESET", null);
                }
            }
            catch (Exception e)
            {
                ErrorLog.Error("ADD_CUST_COMM_ERR: {0}", e.Message);
            }
        }
    }


}
