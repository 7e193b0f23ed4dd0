/*
 * Finds devices that need no COM port. Search opens the device through its builder, reads its
 * model and serial, records it as a kiosk device, and closes it again. Open logs a connected or
 * disconnected event for each real open attempt. In both methods any exception is logged and
 * turned into false.
 */
using Interfaces.Device;
using Interfaces.Device.Builders;
using log4net;
using System;
using Interfaces.DB;

namespace DeviceManager.SearchManagers
{
	public class AutoSearchDeviceManager<T> : DeviceSearchManager<T> where T : IDevice
	{
		private static readonly ILog Logger = LogManager.GetLogger(typeof(T));
		private readonly IDBEventManager _eventManager;
		private readonly IDBKioskDeviceManager _dbKioskDeviceManager;

		private readonly IAutoSearchDeviceBuilder<T> _deviceBuilder;

		public AutoSearchDeviceManager(IAutoSearchDeviceBuilder<T> deviceBuilder,IDBEventManager eventManager,IDBKioskDeviceManager dbKioskDeviceManager) 
			: base(deviceBuilder)
		{
			_deviceBuilder = deviceBuilder;
			_eventManager = eventManager;
			_dbKioskDeviceManager = dbKioskDeviceManager;
		}

		public override bool Search()
		{
			// Once IsInitialized is true, Search reports success without touching the device.
			if (IsInitialized)
				return true;

			try
			{
				var state = Open();

				if (!state)
					return false;

				// Reached only after a successful Open, so the builder's device is available to
				// answer model and serial queries.
				var model = _deviceBuilder.Device.GetModel();
				var serial = _deviceBuilder.Device.GetSerial();

				Logger.Info("Обнаружено устройство. Модель: " + model + ". Серийный номер " + serial);
				_dbKioskDeviceManager.AddToKioskDevices(_deviceBuilder.DeviceType, model, serial, _deviceBuilder.DeviceType.ToString());

				return true;
			}
			catch (Exception ex)
			{
				Logger.Error(ex.Message, ex);
				return false;
			}
			finally
			{
				// Search is only a probe: the device is closed after success, failure and
				// exception alike.
				Close();
			}
		}

		public override bool Open()
		{
			try
			{
				// A device that is already initialized counts as open and is not reopened, so no
				// event is logged for it.
				if (_deviceBuilder.Device?.IsInitialized == true)
					return true;

				var state = _deviceBuilder.Open();

				_eventManager.AddToEventLog(_deviceBuilder.EventSource,
					state ? Interfaces.Event.EventCode.DeviceConnected : Interfaces.Event.EventCode.DeviceDisconnected);

				return state;
			}
			catch (Exception ex)
			{
				Logger.Error(ex.Message, ex);
				return false;
			}
		}

		public override void Close()
		{
			_deviceBuilder.Close();
		}
	}
}
