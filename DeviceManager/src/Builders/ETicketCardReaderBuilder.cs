/*
 * Builder for an e-ticket card reader that is found without a COM port. Open takes the reader's
 * URL from the device settings and a timeout and a service provider token from the kiosk
 * properties, and opens the reader with them. The builder is enabled only when the configured card
 * reader type equals its device type name.
 */
using Interfaces.Device;
using Interfaces.DB.Enums;
using Interfaces.Device.Builders;
using Interfaces.Device.Readers.ETicket;
using Interfaces.Event;
using Interfaces.DB;
using SettingsConfig;

namespace DeviceManager.Builders
{
	public class ETicketCardReaderBuilder : IAutoSearchDeviceBuilder<IETicketCardReader>
	{
		private readonly SettingsManager _settingsManager;
		private readonly IDBKioskData _kioskData;

		public ETicketCardReaderBuilder(IETicketCardReader eTicketCardReader,SettingsManager settingsManager,IDBKioskData kioskData)
		{
			Device = eTicketCardReader;
			_settingsManager = settingsManager;
			_kioskData = kioskData;
		}

		public bool IsBusy => false;
		public IETicketCardReader Device { get; }
		public DeviceType DeviceType => DeviceType.ETicketReader;
		public EventSource EventSource => EventSource.BARCODE;
		/// <summary>
		/// Disabled unless the card reader setting names exactly this device type, so Open then
		/// returns false without reading any property.
		/// </summary>
		public bool IsEnabled => _settingsManager.Settings.DeviceSettings.CardReaderType == DeviceType.ToString();

		public bool Open()
		{
			if (!IsEnabled)
				return false;

			var url = _settingsManager.Settings.DeviceSettings.CardReaderUrl;
			// int.Parse throws when the ticket_timeout property is not a whole number.
			// AutoSearchDeviceManager.Open catches that exception, logs it and reports false.
			var timeout = int.Parse(_kioskData.GetKioskProperty(KioskPropertyKeys.ticket_timeout));
			var serviceProviderToken = _kioskData.GetKioskProperty(KioskPropertyKeys.serviceproviderkeyfrom);  
			return Device.Open(url,timeout, serviceProviderToken);
		}

		public void Close()
		{
			// Close disposes the reader, and unlike Dispose it does not allow a null device.
			Device.Dispose();
		}

		public void Dispose()
		{
			Device?.Dispose();
		}
	}
}
