/*
 * Builder for an NFC reader that is opened without a port, for automatic search. It is enabled by
 * the UseNfcReader setting, never reports busy, and closes the reader on Dispose.
 */
using Interfaces.Device;
using Interfaces.Device.Builders;
using Interfaces.Device.Readers.Nfc;
using Interfaces.Event;
using SettingsConfig;

namespace DeviceManager.Builders
{
	public class NfcReaderBuilder : IAutoSearchDeviceBuilder<INfcReader>
	{
		private readonly SettingsManager _settingsManager;
		public NfcReaderBuilder(INfcReader nfcReader, SettingsManager settingsManager)
		{
			Device = nfcReader;
			_settingsManager = settingsManager;
		}
		public bool IsBusy => false;
		public bool IsEnabled => _settingsManager.Settings.DeviceSettings.UseNfcReader;
		public bool Open()
		{
			// A disabled reader is never opened, and the result is false.
			return IsEnabled && Device.Open();
		}
		public void Dispose()
		{
			Close();
		}

		public INfcReader Device { get; }
		public DeviceType DeviceType => DeviceType.NfcReader;
		public EventSource EventSource => EventSource.BARCODE;
		public void Close()
		{
			Device.Close();
		}
	}
}
