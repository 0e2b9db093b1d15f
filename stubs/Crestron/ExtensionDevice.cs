// Stand-in for the extension (paired) device part of Crestron Home's driver framework (RAD), written
// from the driver's calls so that the driver builds and runs off a Crestron processor. Not Crestron's code.
using System;
using System.Collections.Generic;
using System.Linq;
using Crestron.RAD.Common;
using Crestron.RAD.Common.Enums;
using Crestron.RAD.Common.Interfaces.ExtensionDevice;

namespace Crestron.RAD.DeviceTypes.ExtensionDevice
{
    public class OperationResult : IOperationResult
    {
        public OperationResultCode Code { get; private set; }

        public OperationResult(OperationResultCode code)
        {
            Code = code;
        }
    }

    public class PropertyDefinition
    {
        public string Key { get; private set; }

        public PropertyDefinition(string key, string name, DevicePropertyType type, double min = 0, double max = 0, double step = 0)
        {
            Key = key;
        }
    }

    public class PropertyValue<T> : IPropertyValue
    {
        public PropertyValue(string key)
        {
            Key = key;
        }

        public string Key { get; private set; }
        public T Value { get; set; }

        public object ObjectValue
        {
            get { return Value; }
        }
    }

    /// <summary>
    /// A device that the host shows with its own panel. Values set on its properties reach the host
    /// when the device commits them. The host's ways in: CommittedValues, PropertyCommitted,
    /// HostGetUiDefinition, HostSetProperty and HostDoCommand.
    /// </summary>
    public abstract class AExtensionDevice : ADriverPart
    {
        private readonly List<IPropertyValue> _properties = new List<IPropertyValue>();
        private readonly Dictionary<string, object> _committed = new Dictionary<string, object>();

        /// <summary>
        /// Raised with the key and new value of each property whose value a commit changed.
        /// </summary>
        public event Action<string, object> PropertyCommitted;

        public bool Connected { get; set; }

        public IDictionary<string, object> CommittedValues
        {
            get { lock (_committed) return new Dictionary<string, object>(_committed); }
        }

        protected PropertyValue<T> CreateProperty<T>(PropertyDefinition definition)
        {
            var property = new PropertyValue<T>(definition.Key);
            lock (_committed)
                _properties.Add(property);
            return property;
        }

        protected void Commit()
        {
            List<IPropertyValue> changed;
            lock (_committed)
            {
                changed = _properties.Where(p => !_committed.ContainsKey(p.Key) || !Equals(_committed[p.Key], p.ObjectValue)).ToList();
                foreach (var property in changed)
                    _committed[property.Key] = property.ObjectValue;
            }
            foreach (var property in changed)
                PropertyCommitted?.Invoke(property.Key, property.ObjectValue);
        }

        protected abstract string GetUiDefinition(string uiFolderPath);
        protected abstract IOperationResult DoCommand(string command, string[] parameters);
        protected abstract IOperationResult SetDriverPropertyValue<T>(string propertyKey, T value);
        protected abstract IOperationResult SetDriverPropertyValue<T>(string objectId, string propertyKey, T value);

        public virtual void Dispose()
        {
        }

        public string HostGetUiDefinition(string uiFolderPath)
        {
            return GetUiDefinition(uiFolderPath);
        }

        public IOperationResult HostSetProperty<T>(string propertyKey, T value)
        {
            return SetDriverPropertyValue(propertyKey, value);
        }

        public IOperationResult HostDoCommand(string command, string[] parameters)
        {
            return DoCommand(command, parameters);
        }
    }
}
