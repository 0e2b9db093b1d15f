/*
 * Presents one outlet of a paired power controller as an extension device. It keeps a set of UI
 * properties and turns UI writes and programmable operations into SendCommandEvent notifications
 * for whichever object owns the outlet. It takes state and power readings back through UpdateState
 * and UpdatePower. Requests go out through DoCommand, or straight from the timer callback when
 * polling, as CommandEventArgs that carry the outlet id. When the outlet has power monitoring, a
 * repeating timer asks for its power status on a schedule staggered by outlet number. UpdateTimer
 * can reschedule that timer, and Dispose stops it before the base device is released.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Crestron.RAD.Common.Attributes.Programming;
using Crestron.RAD.Common.Enums;
using Crestron.RAD.Common.Interfaces.ExtensionDevice;
using Crestron.RAD.Common.Logging;
using Crestron.RAD.DeviceTypes.ExtensionDevice;
using Crestron.SimplSharp; // For CTimer

namespace Alsazo.Paired.Outlet
{
    /// <summary>
    /// Payload of SendCommandEvent: the id of the sending outlet, the command name with the casing
    /// it was given, and one parameter string, which is empty for reset.
    /// </summary>
    public class CommandEventArgs
    {
        public string Id { get; set; }
        public string Command { get; set; }
        public string Params { get; set; }
        
        public CommandEventArgs(string id, string command, string parameters)
        {
            Id = id;
            Command = command;
            Params = parameters;
        }
    }

    public class Outlet : AExtensionDevice
    {
        public delegate void SendCommandEventHandler(object sender, CommandEventArgs e);

        /// <summary>
        /// Holds every UI property by key. SetDriverPropertyValue indexes it with the incoming key,
        /// so a key not added in the constructor makes that call fail and return Failure.
        /// </summary>
        private readonly Dictionary<string, IPropertyValue> _properties = new Dictionary<string, IPropertyValue>();
        private readonly string _id;
        private readonly string _name;
        /// <summary>
        /// Used only to stagger the poll timer and as the parameter of the power status request.
        /// </summary>
        private readonly int _outletNumber;
        /// <summary>
        /// Fixed at construction. It decides whether the poll timer is created at all, so
        /// _powerStateTimer stays null for outlets without power monitoring.
        /// </summary>
        private readonly bool _powered;
        
        private bool _state;
        /// <summary>
        /// Length of one poll slot in milliseconds, never below 250.
        /// </summary>
        private int _time;
        private readonly CTimer _powerStateTimer;

        public Outlet(string id, int outletNumber, string name, bool initialState, bool powered, ushort pollTime, int totalOutlets)
        {
            // Any exception is logged and swallowed, so a failure partway leaves the outlet with
            // only the fields and properties set before it.
            try
            {
                // Internal identifiers
                _properties["titleState"] = CreateProperty<string>(new PropertyDefinition("titleState", "titleState", DevicePropertyType.String));
                _properties["deviceIcon"] = CreateProperty<string>(new PropertyDefinition("deviceIcon", "deviceIcon", DevicePropertyType.String));
                _properties["outletName"] = CreateProperty<string>(new PropertyDefinition("outletName", "outletName", DevicePropertyType.String));
                _properties["powerstate"] = CreateProperty<bool>(new PropertyDefinition("powerstate", "powerstate", DevicePropertyType.Boolean));
                _properties["resetTime"] = CreateProperty<int>(new PropertyDefinition("resetTime", "resetTime", DevicePropertyType.Int32, 1.0, 255.0, 1.0));
                _properties["powerStateAvailable"] = CreateProperty<bool>(new PropertyDefinition("powerstateAvailable", "powerstateAvailable", DevicePropertyType.Boolean));
                _properties["powerAmps"] = CreateProperty<double>(new PropertyDefinition("powerAmps", "powerAmps", DevicePropertyType.Double));
                _properties["powerWatts"] = CreateProperty<int>(new PropertyDefinition("powerWatts", "powerWatts", DevicePropertyType.Int32));
                _properties["powerVoltage"] = CreateProperty<int>(new PropertyDefinition("powerVoltage", "powerVoltage", DevicePropertyType.Int32));

                // Initial Values
                _id = id;
                _name = name;
                _outletNumber = outletNumber;
                _powered = powered;
                _state = initialState;
                // Applies a 250 ms floor: a pollTime of 100 becomes 250, while 1000 stays 1000.
                _time = pollTime >= 250 ? pollTime : 250;

                ((PropertyValue<string>)_properties["titleState"]).Value = "Online";
                ((PropertyValue<string>)_properties["deviceIcon"]).Value = "icGenericDeviceOff";
                ((PropertyValue<string>)_properties["outletName"]).Value = _name;
                ((PropertyValue<bool>)_properties["powerstate"]).Value = _state;
                ((PropertyValue<int>)_properties["resetTime"]).Value = _time;
                ((PropertyValue<bool>)_properties["powerStateAvailable"]).Value = _powered;
                ((PropertyValue<double>)_properties["powerAmps"]).Value = 0.0;
                ((PropertyValue<int>)_properties["powerWatts"]).Value = 0;
                ((PropertyValue<int>)_properties["powerVoltage"]).Value = 0;

                // Commits all initial property values as one batch.
                Commit();

                // Staggers the first poll by outlet number: with _time 1000 and outlet 2, the
                // first poll fires at 3000 ms.
                int startTime = _time + (_time * _outletNumber);
                // The period covers one slot per outlet plus one. With 4 outlets and _time 1000,
                // each outlet polls every 5000 ms, so outlets with different numbers fall in
                // different slots of each cycle.
                int totalTime = _time * (totalOutlets + 1);
                
                if(EnableLogging) { Log(string.Format("Outlet Constructor: id:{0} powered:{1} startTime:{2} totalTime:{3} polltime:{4}", _id, _powered, startTime, totalTime, pollTime)); }

                // The timer is only started if the device has power monitoring
                if (_powered)
                {
                    if (EnableLogging) { Log("Setting timer for power status"); }

                    // Due time and period are in milliseconds, and the callback repeats until the
                    // timer is reset or stopped.
                    _powerStateTimer = new CTimer(UpdatePowerState, null, startTime, totalTime);
                    // The level is set on the static Logger, so it affects all logging through
                    // Logger and not only this outlet.
                    Logger.CurrentLevel = LoggingLevel.Info;
                }
            }
            catch (Exception err)
            {
                ErrorLog.Error(string.Format("ERR: {0}", err));
            }
        }

        /// <summary>
        /// Returns the text of OutletDefinition.xml from the given folder, read as UTF-8.
        /// </summary>
        protected override string GetUiDefinition(string uiFolderPath)
        {
            string definitionFileName = "OutletDefinition.xml";
            string definitionFilePath = Path.Combine(uiFolderPath, definitionFileName);

            // A missing file is logged and yields null instead of throwing.
            if (!File.Exists(definitionFilePath))
            {
                ErrorLog.Error(string.Format("ERROR: Ui Definition file not found. Path: {0}", definitionFilePath));
                return null;
            }

            if (EnableLogging) { Log(string.Format("UI Definition file found. Path: '{0}'", definitionFilePath)); }

            return File.ReadAllText(definitionFilePath, Encoding.UTF8);
        }

        public event SendCommandEventHandler SendCommandEvent;

        /// <summary>
        /// Turns a command name into one SendCommandEvent for the owner. An exception from the
        /// handler is logged and reported as Failure.
        /// </summary>
        protected override IOperationResult DoCommand(string Command, string[] parameters)
        {
            if (EnableLogging) { Log(string.Format("OUT_CMD Command: {0} params: {1}", Command, parameters[0])); }

            try
            {
                // Matching ignores case, but the event carries Command unchanged, so the receiver
                // sees the caller's casing.
                switch (Command.ToLower())
                {
                    case "reset":
                        // Reset ignores its parameters and always sends an empty parameter string.
                        SendCommandEvent(this, new CommandEventArgs(_id, Command, ""));
                        break;
                    case "powerstate":
                        SendCommandEvent(this, new CommandEventArgs(_id, Command, parameters[0]));
                        break;
                    case "outletpowerstatus":
                        SendCommandEvent(this, new CommandEventArgs(_id, Command, parameters[0]));
                        break;
                    // An unknown command is only warned about, and the method still returns
                    // Success.
                    default:
                        ErrorLog.Warn(string.Format("Unhandled command: {0}", Command));
                        break;
                }

                return new OperationResult(OperationResultCode.Success);
            }
            catch (Exception err)
            {
                ErrorLog.Error(string.Format("OUT_CMD_ERR: {0}", err.Message));
                return new OperationResult(OperationResultCode.Failure);
            }
        }

        /// <summary>
        /// Stores and commits the value under propertyKey first, for every key. Only powerstate is
        /// then also sent to the paired controller. A wrong key or a type that does not match the
        /// stored property throws, and the catch below reports Failure.
        /// </summary>
        protected override IOperationResult SetDriverPropertyValue<T>(string propertyKey, T value)
        {
            if (EnableLogging) { Log(string.Format("SET_PROP Key: {0} Val: {1}", propertyKey, value.ToString())); }

            try
            {
                ((PropertyValue<T>)_properties[propertyKey]).Value = value;
                Commit();

                // Do nothing special for these props. Just handle powerstate
                if (propertyKey.ToLower() == "powerstate")
                {
                    bool? boolValue = (object)value as bool?;
                    // A value that is not a bool is logged, and the method still goes on. The
                    // empty Nullable then gives an empty string from ToString, and a bool gives
                    // "True" or "False".
                    if (!boolValue.HasValue)
                    {
                        ErrorLog.Error("The powerstate value provided could not be converted to a bool.");
                    }

                    // Send powerstate to paired master
                    DoCommand("powerstate", new string[] { boolValue.ToString() });
                    return new OperationResult(OperationResultCode.Success);
                }

                // Other keys are already stored and committed above. Unknown only signals that
                // nothing more was done with them.
                ErrorLog.Warn(string.Format("Device: Unhandled property: {0}", propertyKey));
                return new OperationResult(OperationResultCode.Unknown);
            }
            catch (Exception err)
            {
                ErrorLog.Error(string.Format("SET_PROP_ERR: {0}", err));
                return new OperationResult(OperationResultCode.Failure);
            }
        }

        /// <summary>
        /// Object-level writes are logged and answered with Success, and nothing is stored or sent.
        /// </summary>
        protected override IOperationResult SetDriverPropertyValue<T>(string objectId, string propertyKey, T value)
        {
            if (EnableLogging) { Log(string.Format("SET_PROP Id: {0} Key: {1} Val: {2}", objectId, propertyKey, value.ToString())); }

            try
            {
                return new OperationResult(OperationResultCode.Success);
            }
            catch (Exception err)
            {
                ErrorLog.Error(string.Format("SET_PROP_ERR: {0}", err.Message));
                return new OperationResult(OperationResultCode.Failure);
            }
        }

        #region METHODS

        /// <summary>
        /// Timer callback. It raises the power status request directly instead of going through
        /// DoCommand, with the outlet number as the parameter. The owner answers later through
        /// UpdatePower.
        /// </summary>
        private void UpdatePowerState(object userSpecific)
        {
            if (EnableLogging) { Log(string.Format("PWR_STATE: Id:{0} State:{1} Time:{2}", _id, _state, _time)); }

            try
            {
                SendCommandEvent(this, new CommandEventArgs(_id, "OutletPowerStatus", _outletNumber.ToString()));
            }
            catch (Exception err)
            {
                ErrorLog.Error(string.Format("PWR_STATE_ERR: {0}", err.Message));
            }
        }

        #endregion

        #region INTERNAL MODULE FUNCTIONS

        /// <summary>
        /// Records the state reported for this outlet, raises the matching programmable event and
        /// commits the powerstate property. It sends nothing back to the controller.
        /// </summary>
        public void UpdateState(bool state)
        {
            if (EnableLogging) { Log(string.Format("UPD_STATE Id: {0} State: {1}", _id, state)); }
            _state = state;

            try
            {
                // The programmable event fires before the property is committed, so handlers run
                // while the UI property still shows the previous state.
                if (_state) { powerStateOn?.Invoke(); }
                else { powerStateOff?.Invoke(); }

                ((PropertyValue<bool>)_properties["powerstate"]).Value = _state;
                Commit();
            }
            catch (Exception err)
            {
                ErrorLog.Error(string.Format("UPD_STATE_ERR: {0}", err.Message));
            }
        }

        /// <summary>
        /// Publishes the latest readings for amps, watts and voltage together in one Commit.
        /// </summary>
        public void UpdatePower(double amps, int watts, int voltage)
        {
            if (EnableLogging) { Log(string.Format("UPD_PWR Amps: {0} Watt: {1} Volt: {2}", amps, watts, voltage)); }

            try
            {
                ((PropertyValue<double>)_properties["powerAmps"]).Value = amps;
                ((PropertyValue<int>)_properties["powerWatts"]).Value = watts;
                ((PropertyValue<int>)_properties["powerVoltage"]).Value = voltage;
                Commit();
            }
            catch (Exception err)
            {
                ErrorLog.Error(string.Format("UPD_PWR_ERR: {0}", err.Message));
            }
        }

        /// <summary>
        /// Reschedules polling with the same floor and stagger as the constructor, and updates
        /// _time for later logging. An exception here, for example when no timer exists because the
        /// outlet is not powered, is only logged.
        /// </summary>
        public void UpdateTimer(ushort pollTime, int outletNumber, int totalOutlets)
        {
            if (EnableLogging) { Log(string.Format("UPD_TMR: No: {0} Tot: {1} Time: {2}", outletNumber, totalOutlets, pollTime)); }

            try
            {
                _time = pollTime >= 250 ? pollTime : 250;

                // Same stagger and the same 250 ms floor as the constructor.
                int time = _time + (_time * outletNumber);
                int totalTime = _time * (totalOutlets + 1);

                // Reset applies the new due time and the new period. With pollTime 500, outlet 1
                // and 3 outlets, the next poll comes after 1000 ms and then every 2000 ms.
                _powerStateTimer.Reset(time, totalTime);
            }
            catch (Exception err)
            {
                ErrorLog.Error(string.Format("UPD_PWR_ERR: {0}", err.Message));
            }
        }

        /// <summary>
        /// Stops the poll timer and then disposes it. It does nothing when no timer was created.
        /// </summary>
        public void StopTimer()
        {
            if (_powerStateTimer != null) 
            { 
                _powerStateTimer.Stop();
                _powerStateTimer.Dispose();
            }
        }

        #endregion

        #region Dispose

        /// <summary>
        /// Stops the timer before disposing the base device, so the callback does not keep raising
        /// requests for a released outlet. Errors are logged, not rethrown.
        /// </summary>
        public override void Dispose()
        {
            try
            {
                StopTimer();
                base.Dispose();
            }
            catch (Exception err)
            {
                ErrorLog.Error(string.Format("OUTLET_DISPOSE_ERR: {0}", err.Message));
            }
        }

        #endregion

        #region Extension Device

        /// <summary>
        /// Lets the owner mirror the controller's link state onto this outlet.
        /// </summary>
        public void SetConnectionStatus(bool connection)
        {
            Connected = connection;
        }

        public string Id
        {
            get { return _id; }
        }

        public string Name
        {
            get { return _name; }
        }

        public string Description
        {
            get { return "Alsazo controlled outlet"; }
        }

        public string Manufacturer
        {
            get { return "Alsazo"; }
        }

        public string Model
        {
            get { return "Controlled Outlet"; }
        }

        public string DeviceType
        {
            get { return "Blind"; }
        }

        public string DeviceSubtype
        {
            get { return "Motor"; }
        }

        #endregion

        #region Logic

        /// <summary>
        /// Raised by UpdateState whenever the state is set to false, even if it was false before.
        /// </summary>
        [ProgrammableEvent("powerStateOff")]
        public event Action powerStateOff;

        [ProgrammableEvent("powerStateOn")]
        public event Action powerStateOn;

        /// <summary>
        /// Sends the off request and then sets the local state to off at once, without waiting for
        /// the controller to confirm.
        /// </summary>
        [ProgrammableOperation("TurnOff")]
        public void TurnOff()
        {
            DoCommand("powerstate", new string[] { "False" });
            UpdateState(false);
        }

        [ProgrammableOperation("TurnOn")]
        public void TurnOn()
        {
            DoCommand("powerstate", new string[] { "True" });
            UpdateState(true);
        }

        /// <summary>
        /// Sends reset, whose "0" parameter DoCommand drops, and then marks the outlet as on.
        /// </summary>
        [ProgrammableOperation("Reset")]
        public void Reset()
        {
            DoCommand("reset", new string[] { "0" });
            UpdateState(true);
        }

        #endregion
    }
}
