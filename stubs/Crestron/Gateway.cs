// Stand-in for the gateway part of Crestron Home's driver framework (RAD), written from the driver's
// calls so that the driver builds and runs off a Crestron processor. Not Crestron's code.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using Crestron.RAD.Common;
using Crestron.RAD.Common.BasicDriver;
using Crestron.RAD.Common.Enums;
using Crestron.RAD.Common.Events;
using Crestron.RAD.Common.Transports;
using Crestron.SimplSharp;
using Newtonsoft.Json.Linq;
using RADCommon.Devices.Gateway.Interfaces;

namespace Crestron.RAD.DeviceTypes.Gateway
{
    public class GatewayPairedDeviceInformation : IDeviceInformation
    {
        public string Id { get; private set; }
        public string Name { get; private set; }
        public string DeviceType { get; private set; }

        public GatewayPairedDeviceInformation(string id, string name, string description, string manufacturer, string model, string deviceType, string deviceSubtype)
        {
            Id = id;
            Name = name;
            DeviceType = deviceType;
        }
    }

    /// <summary>
    /// The gateway driver that the host loads. Its driver data is the JSON file embedded in the
    /// driver's assembly. The host's ways in: DeviceListChanged, GetPairedDevice, SetUserAttribute
    /// and SendCustomCommandByName.
    /// </summary>
    public abstract class AGateway : ADriverPart
    {
        private AGatewayProtocol _protocol;

        protected AGateway()
        {
            var assembly = GetType().Assembly;
            var resource = assembly.GetManifestResourceNames().First(n => n.EndsWith(".json"));
            using (var reader = new StreamReader(assembly.GetManifestResourceStream(resource)))
                DriverData = JObject.Parse(reader.ReadToEnd());
        }

        public event EventHandler<ListChangedEventArgs<IDeviceInformation>> DeviceListChanged;

        public byte Id { get; set; }
        protected object DriverData { get; private set; }
        protected int Port { get; set; }
        protected ATransportDriver ConnectionTransport { get; set; }

        protected AGatewayProtocol Protocol
        {
            get { return _protocol; }
            set
            {
                if (_protocol != null)
                    _protocol.DeviceListChanged -= OnDeviceListChanged;
                _protocol = value;
                _protocol.DeviceListChanged += OnDeviceListChanged;
            }
        }

        public virtual void Connect()
        {
            ConnectionTransport.Start();
        }

        public virtual void Disconnect()
        {
            ConnectionTransport.Stop();
        }

        public virtual void OverrideUsername(string username)
        {
        }

        public virtual void OverridePassword(string password)
        {
        }

        protected virtual void OnDeviceListChanged(object sender, ListChangedEventArgs<IDeviceInformation> deviceListChangedEventArgs)
        {
            DeviceListChanged?.Invoke(this, deviceListChangedEventArgs);
        }

        public virtual void Dispose()
        {
        }

        public object GetPairedDevice(string id)
        {
            return Protocol.GetPairedDevice(id);
        }

        public void SetUserAttribute(string attributeId, ushort attributeValue)
        {
            Protocol.SetUserAttribute(attributeId, attributeValue);
        }

        public void SendCustomCommandByName(string name)
        {
            Protocol.SendCustomCommandByName(name);
        }
    }

    /// <summary>
    /// The gateway's protocol: what the transport receives goes through ValidateResponse to
    /// ChooseDeconstructMethod; commands go out through the transport; the paired devices it adds,
    /// updates and removes reach the gateway.
    /// </summary>
    public abstract class AGatewayProtocol : ADriverPart
    {
        private readonly ISerialTransport _transport;
        private readonly ConcurrentDictionary<string, string> _customCommands = new ConcurrentDictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private readonly ConcurrentDictionary<string, Tuple<IDeviceInformation, object>> _pairedDevices = new ConcurrentDictionary<string, Tuple<IDeviceInformation, object>>();

        protected Func<string, CommonCommandGroupType, ValidatedRxData> ValidateResponse;

        internal event EventHandler<ListChangedEventArgs<IDeviceInformation>> DeviceListChanged;

        protected AGatewayProtocol(ISerialTransport transport, byte id)
        {
            _transport = transport;
            _transport.DataHandler = DataHandler;
            _transport.ConnectionChanged = ConnectionChangedEvent;
        }

        public bool EnableStackTrace { get; set; }
        protected bool IsConnected { get; private set; }

        public virtual void Initialize(object driverData)
        {
            ValidateResponse = ResponseValidator;
            foreach (var command in ((JObject)driverData).SelectTokens("CrestronSerialDeviceApi.Api.CustomCommands[*]"))
                AddCustomCommand((string)command["Name"], (string)command["Command"], null);
        }

        public virtual void DataHandler(string rx)
        {
            var validated = ValidateResponse(rx, CommonCommandGroupType.Unknown);
            if (validated.Ready)
                ChooseDeconstructMethod(validated);
        }

        protected abstract ValidatedRxData ResponseValidator(string response, CommonCommandGroupType commandGroup);

        protected abstract void ChooseDeconstructMethod(ValidatedRxData validatedData);

        public abstract void SetUserAttribute(string attributeId, ushort attributeValue);

        protected virtual void ConnectionChangedEvent(bool connection)
        {
            IsConnected = connection;
        }

        protected void SendCommand(CommandSet commandSet)
        {
            _transport.Send(commandSet.Command, commandSet.Parameters);
        }

        public void SendCustomCommandByName(string name)
        {
            string command;
            if (_customCommands.TryGetValue(name, out command))
                SendCommand(new CommandSet(name, command, CommonCommandGroupType.Generic));
            else
                ErrorLog.Warn("No custom command named {0}", name);
        }

        protected void AddCustomCommand(string name, string command, object[] parameters)
        {
            _customCommands.TryAdd(name, command);
        }

        protected void AddPairedDevice(GatewayPairedDeviceInformation info, object device)
        {
            _pairedDevices[info.Id] = Tuple.Create<IDeviceInformation, object>(info, device);
            DeviceListChanged?.Invoke(this, new ListChangedEventArgs<IDeviceInformation>(ListChangedAction.Added, info));
        }

        protected void UpdatePairedDevice(string id, GatewayPairedDeviceInformation info)
        {
            _pairedDevices[id] = Tuple.Create<IDeviceInformation, object>(info, GetPairedDevice(id));
            DeviceListChanged?.Invoke(this, new ListChangedEventArgs<IDeviceInformation>(ListChangedAction.Updated, info));
        }

        protected void RemovePairedDevice(string id)
        {
            Tuple<IDeviceInformation, object> removed;
            if (_pairedDevices.TryRemove(id, out removed))
                DeviceListChanged?.Invoke(this, new ListChangedEventArgs<IDeviceInformation>(ListChangedAction.Removed, removed.Item1));
        }

        internal object GetPairedDevice(string id)
        {
            Tuple<IDeviceInformation, object> paired;
            return _pairedDevices.TryGetValue(id, out paired) ? paired.Item2 : null;
        }

        public virtual void Dispose()
        {
        }
    }
}
