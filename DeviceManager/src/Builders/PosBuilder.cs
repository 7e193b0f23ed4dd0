/*
 * Builder for the card payment terminal on a COM port. When the terminal is enabled and opens, it
 * starts a two-minute polling loop and clears the card-terminal sale error. When it is disabled,
 * fails to open or throws, it sets that error. Each poll reopens the terminal, reads its serial
 * and model, closes it again and records it as a kiosk device, so a terminal that no longer opens
 * makes the ping false.
 */
using Interfaces.Device;
using Interfaces.Device.Builders;
using Interfaces.Device.Printer;
using Interfaces.Event;
using Interfaces.PosTerminal;
using log4net;
using Garvifen.BusinessObjects.PR;
using System;
using Interfaces.DB;
using Interfaces.PaymentReceiver;
using SettingsConfig;

namespace DeviceManager.Builders
{
	public class PosBuilder : BasePollingDevice<IPosTerminal>
	{
		private static readonly ILog Logger = LogManager.GetLogger("PosBuilder");
		private readonly IPaymentsReceiver _paymentsReceiver;
		private readonly SettingsManager _settingsManager;

		private readonly IDBKioskDeviceManager _dbKioskDeviceManager;

		public PosBuilder(IPosTerminal posTerminal, IPaymentsReceiver paymentsReceiver, IDBEventManager eventManager,
			SettingsManager settingsManager, IDBKioskDeviceManager dbKioskDeviceManager)
			: base(eventManager, paymentsReceiver)
		{
			// This is the same receiver object the base class keeps as PaymentsReceiver.
			_paymentsReceiver = paymentsReceiver;
			_settingsManager = settingsManager;
			_dbKioskDeviceManager = dbKioskDeviceManager;
			Device = posTerminal;
		}

		/// <summary>
		/// A poll round is skipped while a payment is awaited or while the terminal reports itself
		/// busy; a null device is not busy.
		/// </summary>
		public override bool IsBusy => PaymentsReceiver.State == PrState.WaitingPayment
									   || Device?.IsBusy == true;

		
		public override DeviceType DeviceType => DeviceType.Pos;
		public override EventSource EventSource => EventSource.POSTERMINAL;

		public override IPosTerminal Device { get; }
		public override bool IsEnabled => _settingsManager.Settings.DeviceSettings.UsePosTerminal;

		public override bool Open(byte comPort)
		{
			try
			{
				// IsEnabled is checked first, so a disabled terminal is never opened.
				var state = IsEnabled && Device.Open(comPort);
				if (state)
				{
					StartPolling(EventSource, PR_DEVICE_ERROR_TYPE.SALE_CARD_TERMINAL, TimeSpan.FromMinutes(2), () =>
					{
						// Opening the terminal is the ping itself. A failed open returns false
						// before anything is read or recorded.
						if (!Device.Open(comPort))
							return false;

						string serial, model;
						try
						{
							serial = Device.GetSerial();
							model = Device.GetModel();
						}
						finally
						{
							// The terminal is closed before logging, even when a read throws, so it
							// stays closed between poll rounds.
							Device.Close();
						}

						Logger.Info("Устройство обнаружено. Модель: " + model + ". Серийный номер " + serial);
						// Every successful round records the device again, not only the first one.
						_dbKioskDeviceManager.AddToKioskDevices(DeviceType, model, serial, DeviceType.ToString());

						return true;
					});

					_paymentsReceiver.SetErrorType(PR_DEVICE_ERROR_TYPE.SALE_CARD_TERMINAL, false);

					return true;
				}

				_paymentsReceiver.SetErrorType(PR_DEVICE_ERROR_TYPE.SALE_CARD_TERMINAL, true);

				return false;
			}
			catch
			{
				_paymentsReceiver.SetErrorType(PR_DEVICE_ERROR_TYPE.SALE_CARD_TERMINAL, true);
				throw;
			}
		}

		public override void Close()
		{
			try
			{
				// Close errors are logged and not rethrown, so Dispose always completes after
				// polling has stopped.
				Device?.Close();
			}
			catch (Exception ex)
			{
				Logger.Error(ex.Message, ex);
			}
		}

		public override void Dispose()
		{
			StopPolling();
			Close();
		}
	}
}
