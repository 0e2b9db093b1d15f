/*
 * Turns a JSON snapshot of a paired device's state into a read-only information tile. Each JSON
 * string is deserialized into a DriverState, whose fields are copied into typed UI properties and
 * published with Commit. The constructor fills all ten properties. UpdateStatus later refreshes
 * only the four power readings. Commands and property writes only log, then report success.
 */
using System;
using System.IO;
using System.Text;
using System.Collections.Generic;
using Crestron.RAD.Common;
using Crestron.RAD.Common.Enums;
using Crestron.RAD.Common.BasicDriver;
using Crestron.RAD.Common.Transports;
using Crestron.RAD.Common.Interfaces;
using Crestron.RAD.Common.Interfaces.ExtensionDevice;
using Crestron.RAD.DeviceTypes.ExtensionDevice;

using Crestron.SimplSharp.CrestronSockets;
using Crestron.SimplSharp;
using System.IO.Ports;
using Newtonsoft.Json;


namespace Alsazo.Paired.Information
{
	public class Information : AExtensionDevice
	{
		/// <summary>
		/// Identifier supplied at construction; IsSetup treats the value "0" as the setup instance.
		/// </summary>
		private readonly string _id;

		/// <summary>
		/// Property values keyed by the same names as their definitions. Later casts must match the
		/// generic type each entry was created with, or the cast throws and is only logged.
		/// </summary>
		private readonly Dictionary<string, IPropertyValue> _properties = new Dictionary<string, IPropertyValue>();

		private readonly string _uiName = "InfoDefinition.xml";

		/// <summary>
		/// Replaced wholesale on every successful deserialize rather than merged field by field.
		/// </summary>
		public DriverState Status = new DriverState();

		public Information(string id, string currentState)
		{
			// This runs before the try, so malformed JSON throws out of the constructor. JSON null
			// gives a null Status, so the reads below fail and are only logged.
			Status = JsonConvert.DeserializeObject<DriverState>(currentState);
			_id = id;

			try
			{
				// create properties

				_properties["titleState"] = CreateProperty<string>(new PropertyDefinition("titleState", "titleState", DevicePropertyType.String));
				_properties["deviceIcon"] = CreateProperty<string>(new PropertyDefinition("deviceIcon", "deviceIcon", DevicePropertyType.String));
				_properties["model"] = CreateProperty<string>(new PropertyDefinition("model", "model", DevicePropertyType.String));
				_properties["outletCount"] = CreateProperty<int>(new PropertyDefinition("outletCount", "outletCount", DevicePropertyType.Int32));
				_properties["firmware"] = CreateProperty<string>(new PropertyDefinition("firmware", "firmware", DevicePropertyType.String));
				_properties["serviceTag"] = CreateProperty<string>(new PropertyDefinition("serviceTag", "serviceTag", DevicePropertyType.String));
				_properties["powerAmps"] = CreateProperty<double>(new PropertyDefinition("powerAmps", "powerAmps", DevicePropertyType.Double));
				_properties["powerWatts"] = CreateProperty<int>(new PropertyDefinition("powerWatts", "powerWatts", DevicePropertyType.Int32));
				_properties["powerVoltage"] = CreateProperty<int>(new PropertyDefinition("powerVoltage", "powerVoltage", DevicePropertyType.Int32));
				_properties["powerSafe"] = CreateProperty<bool>(new PropertyDefinition("powerSafe", "powerSafe", DevicePropertyType.Boolean));

				((PropertyValue<string>)_properties["titleState"]).Value = "Online";
				((PropertyValue<string>)_properties["deviceIcon"]).Value = "icGenericDeviceOff";
				((PropertyValue<string>)_properties["model"]).Value = Status.Model;
				((PropertyValue<string>)_properties["firmware"]).Value = Status.Firmware;
				((PropertyValue<int>)_properties["outletCount"]).Value = Status.OutletCount;
				((PropertyValue<string>)_properties["serviceTag"]).Value = Status.ServiceTag;
				((PropertyValue<double>)_properties["powerAmps"]).Value = Status.PowerAmps;
				((PropertyValue<int>)_properties["powerWatts"]).Value = Status.PowerWatts;
				((PropertyValue<int>)_properties["powerVoltage"]).Value = Status.PowerVoltage;
				((PropertyValue<bool>)_properties["powerSafe"]).Value = Status.PowerSafe;

				// Publishes every value set above in one step. Nothing reaches the UI until this
				// runs.
				Commit();
			}
			catch (Exception ex)
			{
				// Any failure is logged and construction still completes, possibly with properties
				// unset or uncommitted.
				ErrorLog.Error(string.Format("ERR: {0}", ex));
  			}
		}

		public void UpdateStatus(string currentState)
		{
			if ( EnableLogging )
			{
				Log("AlsazoInfo update status");    
			}


			try
			{
				// Inside the try, unlike the constructor, so bad JSON is logged and the earlier
				// property values stay in place.
				Status = JsonConvert.DeserializeObject<DriverState>(currentState);

				((PropertyValue<double>)_properties["powerAmps"]).Value = Status.PowerAmps;
				((PropertyValue<int>)_properties["powerWatts"]).Value = Status.PowerWatts;
				((PropertyValue<int>)_properties["powerVoltage"]).Value = Status.PowerVoltage;
				((PropertyValue<bool>)_properties["powerSafe"]).Value = Status.PowerSafe;

				// Without this the new power values would not be published.
				Commit();
			}
			catch (Exception ex)
			{
				ErrorLog.Error(string.Format("ERR: {0}",  ex));
			}
		}

		public bool IsSetup()
		{
			// Exact string match: "0" gives true, while "00" or null give false.
			return _id != null && _id == "0";
		}

		/// <summary>
		/// Loads the tile layout named by _uiName from the folder the framework passes in.
		/// </summary>
		protected override string GetUiDefinition(string uiFolderPath)
		{
			if (EnableLogging)
            	Log(string.Format("_uiName: {0}", _uiName));
			var uiPath = Path.Combine(uiFolderPath, _uiName);
			if (!File.Exists(uiPath) )
			{
				ErrorLog.Error(string.Format("Ui Definition file not found. Path: {0}", uiPath));
				// A missing file yields null after logging rather than throwing.
				return null;
			}
			if (EnableLogging)
            	Log(string.Format("UI Definition file found. Path: '{0}'", uiPath));
			// Read as UTF-8 text.
			return File.ReadAllText(uiPath, Encoding.UTF8);
		}

		/// <summary>
		/// Every command is accepted with Success and has no effect beyond optional logging.
		/// </summary>
		protected override IOperationResult DoCommand(string Command, string[] parameters)
		{
			if (EnableLogging)
			Log(string.Format("DO: {0}", Command));

			return new OperationResult(OperationResultCode.Success);
		}

		/// <summary>
		/// Property writes are acknowledged but never change any value in _properties.
		/// </summary>
		protected override IOperationResult SetDriverPropertyValue<T>(string propertyKey, T value)
		{
			if ( EnableLogging )
			{
				Log(string.Format("Alsazo: set info driver prop"));
			} 

			return new OperationResult(OperationResultCode.Success);
		}

		/// <summary>
		/// The object-scoped overload behaves the same as the one above.
		/// </summary>
		protected override IOperationResult SetDriverPropertyValue<T>(string objectId, string propertyKey, T value)
		{
			if ( EnableLogging )
			{
				Log(string.Format("Alsazo: set info driver prop"));
			} 

			return new OperationResult(OperationResultCode.Success);
		}

		public void SetConnectionStatus(bool connection)
		{
			// Sets the base class's Connected flag directly from the caller's value.
			Connected = connection;
		}

		public string Id
		{
			get { return _id; }
		}

		public string Name
		{
			get { return "Information"; }
		}

		public string Description
		{
			get { return "Alsazo Device Information"; }
		}

		public string Manufacturer
		{
			get { return "Alsazo"; }
		}

		public string Model
		{
			get { return "Controlled Outlets"; }
		}

		public string DeviceType
		{
			get { return "Information"; }
		}

		public string DeviceSubtype
		{
			get { return "Motor"; }
		}
	}

	/// <summary>
	/// Target of JSON deserialization. Keys absent from the JSON leave the defaults: null strings,
	/// 0 numbers and false.
	/// </summary>
	public class DriverState
	{
		public string Firmware;
		public string ServiceTag;
		public string Model;
		public int OutletCount;
		public double PowerAmps;
		public int PowerWatts;
		public int PowerVoltage;
		public bool PowerSafe;
	}

}
