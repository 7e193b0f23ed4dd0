/*
 * Builder for a dispenser whose open depends on the barcode reader. After the dispenser opens on
 * the given port, the injected search manager opens the barcode reader, and only then does the
 * dispenser start polling. The builder is enabled only when the configured dispenser type equals
 * its device type name, and it never reports busy.
 */
using Interfaces.Device;
using Interfaces.Device.Builders;
using Interfaces.Device.Dispenser.Syncotek;
using Interfaces.Event;
using SettingsConfig;
using BarcodeReader;

namespace DeviceManager.Builders
{
	public class SyncotekDispenserBuilder : IComPortDeviceBuilder<ISyncotekDispenser>
	{
		/// <summary>
		/// This is the barcode reader's search manager, not the reader itself, so the reader is
		/// opened on whatever port that manager uses.
		/// </summary>
		private readonly IDeviceSearchManager<IMindeoBarcodeReader> _barcodeReaderManager;
		private readonly SettingsManager _settingsManager;
		public SyncotekDispenserBuilder(ISyncotekDispenser dispenser,
			IDeviceSearchManager<IMindeoBarcodeReader> barcodeReaderManager, SettingsManager settingsManager)
		{
			Device = dispenser;
			_barcodeReaderManager = barcodeReaderManager;
			_settingsManager = settingsManager;
		}

		public bool IsBusy => false;

		public bool IsEnabled => _settingsManager.Settings.DeviceSettings.DispenserType == DeviceType.ToString();

		public bool Open(byte port)
		{
			// Порялок открытия устройств критичен!
			// В первую очередь должно открываться какое либо устройство с поддержкой поллинга (поддержка обновления порта)
			// Т.к. в настоящее время это ридер Minedo, необходимо чтобы метод ниже открывал Minedo, после открытия диспенсера.

			if (!IsEnabled)
				return false;

			if (!Device.Open(port))
				return false;

			// If the reader does not open, Close shuts both the dispenser and the reader, so this
			// failure leaves neither open.
			if (!_barcodeReaderManager.Open())
			{
				Close();
				return false;
			}
				
			// Open's result is whether polling started.
			return Device.StartPoll();
		}
		
		public void Dispose()
		{
			Close();
		}

		public void Close()
		{
			// Closing the dispenser always closes the reader too, through its manager.
			Device?.Close();
			_barcodeReaderManager.Close();
		}

		public ISyncotekDispenser Device { get; } 
		
		public DeviceType DeviceType => DeviceType.Syncotek;
		public EventSource EventSource => EventSource.PRCELLDISPENSER;
	}
}
