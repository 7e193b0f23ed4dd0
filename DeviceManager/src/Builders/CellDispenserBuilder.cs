/*
 * Builder for a cell dispenser opened on a given COM port. It has no busy state and is enabled
 * only when the configured dispenser type equals its device type name.
 */
using Interfaces.Device;
using Interfaces.Device.Builders;
using Interfaces.Device.Dispenser.Cell;
using Interfaces.Event;
using SettingsConfig;

namespace DeviceManager.Builders
{
	public class CellDispenserBuilder : IComPortDeviceBuilder<ICellDispenser>
	{
		private readonly SettingsManager _settingsManager;
		public CellDispenserBuilder(ICellDispenser dispenser,SettingsManager settingsManager)
		{
			_settingsManager = settingsManager;
			Device = dispenser;
		}

		public ICellDispenser Device { get; }
		
		public bool IsBusy => false;

		/// <summary>
		/// The setting must match DeviceType.Cell's name exactly, so only one dispenser builder is
		/// enabled for any given setting.
		/// </summary>
		public bool IsEnabled => _settingsManager.Settings.DeviceSettings.DispenserType == DeviceType.ToString();
		
		public bool Open(byte comPort)
		{
			// A disabled builder never touches the device and reports false.
			return IsEnabled && Device.Open(comPort);
		}

		public DeviceType DeviceType => DeviceType.Cell;
		public EventSource EventSource => EventSource.PRCELLDISPENSER;
		
		public void Close()
		{
			Device?.Close();
		}

		public void Dispose()
		{
			Close();
		}
	}
}
