/*
 * Finds and opens COM-port devices and keeps each device type's port in the kiosk settings under
 * the type name followed by "ComPort". Open tries only that stored port. Search walks every listed
 * port, stops at the first one that opens, and stores the new port when it differs from the stored
 * one. A port is reserved through SerialPortManager before a builder opens it. It is released when
 * the open fails or throws, and when Close or Search ends.
 */
using Interfaces.DB;
using Interfaces.Device;
using Interfaces.Device.Builders;
using log4net;
using System;
using System.Linq;
using Interfaces.Event;
using Utilities;

namespace DeviceManager.SearchManagers
{
	public class ComDeviceSearchManager<T> : DeviceSearchManager<T>, IComDeviceSearchManager<T> where T : IDevice
	{
		private static readonly ILog Logger = LogManager.GetLogger(typeof(T));
		private readonly IDBEventManager _eventManager;
		private readonly IDBKioskDeviceManager _dbKioskDeviceManager;
		private readonly IComPortDeviceBuilder<T> _deviceBuilder;
		private readonly IDBSettingsConfig _dbSettingsConfig;

		public ComDeviceSearchManager(IComPortDeviceBuilder<T> deviceBuilder,
			IDBSettingsConfig dbSettingsConfig, IDBEventManager eventManager, IDBKioskDeviceManager dbKioskDeviceManager)
			: base(deviceBuilder)
		{
			_deviceBuilder = deviceBuilder;
			_dbSettingsConfig = dbSettingsConfig;
			_eventManager = eventManager;
			_dbKioskDeviceManager = dbKioskDeviceManager;
		}

		public override bool Open()
		{
			try
			{
				if (_deviceBuilder.Device?.IsInitialized == true)
					return true;

				// With no stored port, or a stored value that is not a byte, Open fails without
				// trying any port.
				if (!GetLastPort(out var port))
					return false;

				return Open(port);
			}
			catch (Exception ex)
			{
				Logger.Error(ex.Message, ex);
				return false;
			}
		}

		public override void Close()
		{
			// The stored port is released even if this manager never reserved it during this run.
			if (GetLastPort(out var port))
			{
				SerialPortManager.ReleasePort($"COM{port}");
			}

			_deviceBuilder.Close();
		}

		public override bool Search()
		{
			// -1 means no port found yet; it can never equal a real port, because ports are bytes
			// from 0 to 255.
			var currentPort = -1;
			try
			{
				// Port names are cut after their first three characters, so "COM12" becomes 12. A
				// rest that is not a number from 0 to 255 makes byte.Parse throw, and the whole
				// search returns false. The list is walked in reverse order.
				var ports = SerialPortManager.PortList
					.Select(p => byte.Parse(p.Substring(3)))
					.Reverse();

				foreach (var port in ports)
				{
					// The first port that opens ends the scan, and its reservation is kept until
					// the finally block.
					if (!Open(port))
						continue;

					currentPort = port;

					break;
				}

				if (currentPort == -1)
					return false;

				// A null model or serial becomes an empty string before it is logged and recorded.
				var model = (_deviceBuilder.Device.GetModel() ?? string.Empty);
				var serial = (_deviceBuilder.Device.GetSerial() ?? string.Empty);

				Logger.Info("Устройство обнаружено. Модель: " + model + ". Серийный номер " + serial);
				_dbKioskDeviceManager.AddToKioskDevices(_deviceBuilder.DeviceType, model, serial, _deviceBuilder.DeviceType.ToString());

				// When nothing is stored, lastPort comes back as 0, so any found port other than 0
				// is saved. Example: stored "5" and found 7 gives the setting "7" and a
				// PortChanged event carrying "7".
				GetLastPort(out var lastPort);
				if (currentPort != lastPort)
				{
					_dbSettingsConfig.AddToKioskConfigSettings(_deviceBuilder.DeviceType.ToString() + "ComPort",
						currentPort.ToString(), null);

					_eventManager.AddToEventLog(_deviceBuilder.EventSource, EventCode.PortChanged, currentPort.ToString());

					Logger.InfoFormat($"Произошла смена COM порта устройства {_deviceBuilder.DeviceType}");
				}

				Logger.Info($"Устройство {_deviceBuilder.DeviceType}. Модель: {model}. Серийный номер {serial}. Подключен на {currentPort}");

				return true;
			}
			catch (Exception ex)
			{
				Logger.Error(ex.Message, ex);
				return false;
			}
			finally
			{
				// Even on success the device is closed and its port released, so Search leaves
				// nothing open; a later Open uses the stored port instead.
				_deviceBuilder.Close();

				if (currentPort != -1)
					SerialPortManager.ReleasePort($"COM{currentPort}");
			}
		}

		public bool GetLastPort(out byte port)
		{
			// Returns false when the setting is missing or is not a number from 0 to 255; port is
			// then 0.
			var portStr = _dbSettingsConfig.GetConfigValue(_deviceBuilder.DeviceType.ToString() + "ComPort");

			return byte.TryParse(portStr, out port);
		}

		private bool Open(byte comPort)
		{
			try
			{
				// A port that cannot be reserved counts as a failed open, and no event is logged
				// for it.
				if (!SerialPortManager.ReservePort($"COM{comPort}"))
					return false;

				var state = _deviceBuilder.Open(comPort);

				if (state)
				{
					_eventManager.AddToEventLog(_deviceBuilder.EventSource, EventCode.DeviceConnected, comPort.ToString());
				}
				else
				{
					_eventManager.AddToEventLog(_deviceBuilder.EventSource, EventCode.DeviceDisconnected, comPort.ToString());
					// A failed open gives the reservation back at once, so the next port in a scan
					// starts clean.
					SerialPortManager.ReleasePort($"COM{comPort}");
				}

				return state;
			}
			catch (Exception ex)
			{
				Logger.Error(ex.Message, ex);
				SerialPortManager.ReleasePort($"COM{comPort}");
				return false;
			}
		}

	}
}
