/*
 * Base builder for payment devices that are watched after they open. StartPolling runs one
 * background loop that calls a ping delegate once per period and skips any round in which the
 * device is busy. It reports changes in state to the payments receiver: a ping that turns true
 * clears the given device error, and a fall from alive sets the error and logs a connection-lost
 * event. StopPolling signals the loop to end and waits for it.
 */
using Interfaces.Device;
using Interfaces.Device.Builders;
using Interfaces.Device.CoinAcceptor;
using Interfaces.Event;
using log4net;
using Garvifen.BusinessObjects.PR;
using System;
using System.Threading;
using System.Threading.Tasks;
using Interfaces.DB;
using Interfaces.PaymentReceiver;
using Utilities;

namespace DeviceManager.Builders
{
	public abstract class BasePollingDevice<TDevice> : IComPortDeviceBuilder<TDevice> where TDevice : IDevice
	{
		private static readonly  ILog Logger = LogManager.GetLogger(typeof(TDevice)); 
		
		private readonly ManualResetEvent _mExitEvent;
		private readonly ManualResetEvent _pollingLocker;
		private readonly IDBEventManager _eventManager;
		protected readonly IPaymentsReceiver PaymentsReceiver;
		protected bool IsActive { get; private set; }

		private Task _pollThread;

		protected BasePollingDevice(IDBEventManager eventManager,IPaymentsReceiver paymentsReceiver)
		{
			_eventManager = eventManager;
			PaymentsReceiver = paymentsReceiver;
			_mExitEvent = new ManualResetEvent(false);
			_pollingLocker = new ManualResetEvent(true);
		}

		public void StartPolling(EventSource eventSource, PR_DEVICE_ERROR_TYPE deviceError, TimeSpan period, Func<bool> ping)
		{
			// A second StartPolling call while a loop is running is ignored, so the first call's
			// ping and period stay in effect.
			if (IsActive)
				return;

			IsActive = true;

			Logger.Info($"Запуск потока опрашивания {eventSource}");

			_pollThread = Run.OnBackgroundTask(() =>
			{
				var pingState = false;
				var isAlive = false;

				// Waiting on the exit event with the period both paces the loop and wakes it as
				// soon as StopPolling signals. The first ping comes only after one full period.
				while (!_mExitEvent.WaitOne(period))
				{
					try
					{
						// A busy round changes neither pingState nor the error flag.
						if (IsBusy)
						{
							Logger.Info($"Device {DeviceType} {EventSource} is busy...");
							continue;
						}
						
						isAlive = ping.Invoke();

						// Only a change from false to true clears the error. The continue skips
						// the check below, so the same round cannot also set the error.
						if (pingState != isAlive && isAlive)
						{
							PaymentsReceiver.SetErrorType(deviceError, false);
							pingState = isAlive;
							continue;
						}
					}
					catch (Exception ex)
					{
						// A ping that throws counts as a dead device.
						isAlive = false;
						Logger.Error($"Отсуствует соединение с {eventSource}");
						Logger.Error(ex.Message, ex);
					}

					// The error is set and the event logged only when the state moves away from
					// the last recorded one, so a run of failed pings logs only once.
					if (pingState != isAlive)
					{
						PaymentsReceiver.SetErrorType(deviceError, true);
						_eventManager.AddToEventLog(eventSource, EventCode.DeviceConnectionLost);
					}

					pingState = isAlive;
				}

				IsActive = false;
				_pollingLocker.WaitOne();

			});
		}

		public void StopPolling()
		{
			// Wait blocks until the loop ends, which includes any ping already running. The Reset
			// afterwards lets a later StartPolling start a new loop.
			_mExitEvent?.Set();
			_pollThread?.Wait();
			_mExitEvent?.Reset();
		}

		public abstract bool Open(byte comPort);
		public abstract void Dispose();
		public abstract void Close();
		public abstract DeviceType DeviceType { get; }
		public abstract EventSource EventSource { get; }
		public abstract TDevice Device { get; }
		public abstract bool IsEnabled { get; }
		public abstract bool IsBusy { get; }
	}
}
