// Stand-in for the common part of Crestron Home's driver framework (RAD), written from the driver's
// calls so that the driver builds and runs off a Crestron processor. Not Crestron's code.
using System;
using Crestron.RAD.Common.Enums;
using Crestron.SimplSharp;

namespace Crestron.RAD.Common
{
    /// <summary>
    /// What every part of a driver has: a logging switch, and Log that writes only when it is on.
    /// </summary>
    public abstract class ADriverPart
    {
        public bool EnableLogging { get; set; }

        protected void Log(string message)
        {
            if (EnableLogging)
                CrestronConsole.PrintLine(message);
        }
    }
}

namespace Crestron.RAD.Common.Enums
{
    public enum CommonCommandGroupType
    {
        Unknown,
        Generic
    }

    public enum DevicePropertyType
    {
        String,
        Boolean,
        Int32,
        Double
    }

    public enum OperationResultCode
    {
        Success,
        Failure,
        Unknown
    }
}

namespace Crestron.RAD.Common.Events
{
    public enum ListChangedAction
    {
        Added,
        Updated,
        Removed
    }

    public class ListChangedEventArgs<T> : EventArgs
    {
        public ListChangedAction Action { get; private set; }
        public T Item { get; private set; }

        public ListChangedEventArgs(ListChangedAction action, T item)
        {
            Action = action;
            Item = item;
        }
    }
}

namespace Crestron.RAD.Common.Logging
{
    public enum LoggingLevel
    {
        Info
    }

    public static class Logger
    {
        public static LoggingLevel CurrentLevel { get; set; }
    }
}

namespace Crestron.RAD.Common.Attributes.Programming
{
    /// <summary>
    /// Marks an event that Crestron Home offers to its sequences under the given name.
    /// </summary>
    [AttributeUsage(AttributeTargets.Event)]
    public class ProgrammableEventAttribute : Attribute
    {
        public ProgrammableEventAttribute(string name)
        {
        }
    }

    /// <summary>
    /// Marks a method that Crestron Home offers to its sequences under the given name.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class ProgrammableOperationAttribute : Attribute
    {
        public ProgrammableOperationAttribute(string name)
        {
        }
    }
}

namespace Crestron.RAD.Common.BasicDriver
{
    /// <summary>
    /// A named command; Command is the text that goes to the transport.
    /// </summary>
    public class CommandSet
    {
        public string Command { get; private set; }
        public object[] Parameters { get; set; }

        public CommandSet(string name, string command, CommonCommandGroupType commandGroup)
        {
            Command = command;
        }
    }

    public class ValidatedRxData
    {
        public bool Ready { get; private set; }
        public string Data { get; private set; }

        public ValidatedRxData(bool ready, string data)
        {
            Ready = ready;
            Data = data;
        }
    }
}

namespace Crestron.RAD.Common.Transports
{
    public interface ISerialTransport
    {
        Action<string> DataHandler { get; set; }
        Action<bool> ConnectionChanged { get; set; }
        void Send(string message, object[] parameters);
    }

    /// <summary>
    /// A transport: Start and Stop the link, SendMethod the text; what arrives goes to DataHandler,
    /// link changes to ConnectionChanged.
    /// </summary>
    public abstract class ATransportDriver : ADriverPart, ISerialTransport
    {
        public Action<string> DataHandler { get; set; }
        public Action<bool> ConnectionChanged { get; set; }

        public void Send(string message, object[] parameters)
        {
            SendMethod(message, parameters);
        }

        public abstract void SendMethod(string message, object[] parameters);
        public abstract void Start();
        public abstract void Stop();
    }
}

namespace Crestron.RAD.Common.Interfaces
{
    public interface ITcp
    {
        int Port { get; }
        void Initialize(IPAddress ipAddress, int port);
    }
}

namespace Crestron.RAD.Common.Interfaces.ExtensionDevice
{
    public interface IOperationResult
    {
        OperationResultCode Code { get; }
    }

    public interface IPropertyValue
    {
        string Key { get; }
        object ObjectValue { get; }
    }
}

namespace RADCommon.Devices.Gateway.Interfaces
{
    public interface IDeviceInformation
    {
        string Id { get; }
        string Name { get; }
        string DeviceType { get; }
    }
}
