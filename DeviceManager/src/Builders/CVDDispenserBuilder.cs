/*
 * Builder for a dispenser that starts polling once it opens on a COM port. It is enabled only when
 * the configured dispenser type equals its device type name, and it never reports busy.
 */
using Interfaces.Device;
using Interfaces.Device.Builders;
using Interfaces.Device.Dispenser.CVD;
using Interfaces.Event;
using SettingsConfig;

namespace DeviceManager.Builders
{
	public class CVDDispenserBuilder:IComPortDeviceBuilder<ICVDDispenser>
	{
		private readonly SettingsManager _settingsManager;
		public CVDDispenserBuilder(ICVDDispenser device, SettingsManager settingsManager)
		{
			_settingsManager = settingsManager;
			Device = device;
		}

		public bool IsEnabled => _settingsManager.Settings.DeviceSettings.DispenserType == DeviceType.ToString();

		public bool IsBusy => false;

		public bool Open(byte comPort)
		{
			// A disabled builder fails before the device is touched.
			if (!IsEnabled)
				return false;

			if (!Device.Open(comPort))
				return false;

			// Polling starts only after a successful open. Its result is not checked, so Open
			// returns true whenever the port opened.
			Device.StartPoll();

			return true;
		}

		public ICVDDispenser Device { get; }

		public void Close()
		{
			Device?.Close();
		}

		public void Dispose()
		{
			Close();
		}

		public DeviceType DeviceType => DeviceType.CVD;
		public EventSource EventSource => EventSource.PRCELLDISPENSER;
	}
}
