/*
 * Builder for a barcode reader opened on a given COM port. It is enabled by the UseBarcodeScanner
 * setting, never reports busy, and closes the reader on Dispose.
 */
using Interfaces.Device;
using Interfaces.Device.Builders;
using Interfaces.Event;
using BarcodeReader;
using SettingsConfig;

namespace DeviceManager.Builders
{
	public class MindeoBarcodeReaderBuilder : IComPortDeviceBuilder<IMindeoBarcodeReader>
	{
		private readonly SettingsManager _settingsManager;

		public MindeoBarcodeReaderBuilder(IMindeoBarcodeReader device,SettingsManager settingsManager)
		{
			_settingsManager = settingsManager;
			Device = device;
		}

		public bool IsBusy => false;

		public bool IsEnabled => _settingsManager.Settings.DeviceSettings.UseBarcodeScanner;

		public bool Open(byte comPort)
		{
			// When the scanner is disabled the reader is never opened, so a COM-port search fails
			// on every port.
			return IsEnabled && Device.Open(comPort);
		}

		public void Dispose()
		{
			Close();
		}

		public DeviceType DeviceType => DeviceType.Barcode;
		public EventSource EventSource => EventSource.BARCODE;

		public void Close()
		{
			Device.Close();
		}

		public IMindeoBarcodeReader Device { get; }
	}
}
