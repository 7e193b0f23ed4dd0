/*
 * Builder for the coin acceptor. When the device is enabled and opens on a COM port, it starts a
 * two-minute polling loop and clears the bill-acceptor sale error. When it is disabled or fails to
 * open, it sets that error instead. Dispose stops polling first and then disposes the device.
 */
using Interfaces.Device;
using Interfaces.Device.CoinAcceptor;
using Interfaces.Event;
using Garvifen.BusinessObjects.PR;
using System;
using Interfaces.DB;
using Interfaces.PaymentReceiver;
using SettingsConfig;

namespace DeviceManager.Builders
{
	public class CoinAcceptorBuilder : BasePollingDevice<ICoinAcceptor>
	{
		private readonly SettingsManager _settingsManager;
		public CoinAcceptorBuilder(ICoinAcceptor coinAcceptor, IPaymentsReceiver paymentsReceiver,
				IDBEventManager eventManager, SettingsManager settingsManager) 
			: base(eventManager,paymentsReceiver)
		{
			Device = coinAcceptor;
			_settingsManager = settingsManager;
			
		}

	    /// <summary>
	    /// Polling skips a round while a payment is awaited or while the device is not inhibiting.
	    /// With a null device, neither holds, so it is not busy.
	    /// </summary>
	    public override bool IsBusy => PaymentsReceiver.State == PrState.WaitingPayment
	                                   || Device?.IsInhibiting == false;

        public override DeviceType DeviceType => DeviceType.CoinAcceptor;

		public override EventSource EventSource => EventSource.PRCOINACCEPTOR;

		public override ICoinAcceptor Device { get; }
		public override bool IsEnabled => _settingsManager.Settings.DeviceSettings.UseCoinAcceptor;

		public override bool Open(byte comPort)
		{
			try
			{
				if (IsEnabled && Device.Open(comPort))
				{
					StartPolling(EventSource, PR_DEVICE_ERROR_TYPE.SALE_BILL_ACCEPTOR, TimeSpan.FromMinutes(2), () =>
					{
						// An initialized device is pinged directly. Otherwise the device is opened
						// on the same port for the ping, and Close disposes it again.
						if (Device.IsInitialized)
							return Device.Ping();

						Device.Open(comPort);
						var result = Device.Ping();
						Close();
						return result;
					});

					PaymentsReceiver.SetErrorType(PR_DEVICE_ERROR_TYPE.SALE_BILL_ACCEPTOR, false);

					return true;
				}
			}
			catch
			{
				// An exception from opening sets the error and is then rethrown to the caller.
				PaymentsReceiver.SetErrorType(PR_DEVICE_ERROR_TYPE.SALE_BILL_ACCEPTOR, true);
				throw;
			}

			PaymentsReceiver.SetErrorType(PR_DEVICE_ERROR_TYPE.SALE_BILL_ACCEPTOR, true);

			return false;
		}

		public override void Close()
		{
			Device?.Dispose();
		}

		public override void Dispose()
		{
			// Polling stops first, so the loop cannot ping a device that Close has just disposed.
			StopPolling();
			Close();
		}
	}
}
