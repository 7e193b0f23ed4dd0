/*
 * Base for device search managers. It wraps a device builder and exposes that builder's device and
 * busy flag. Initialize works as a probe: it opens the device only when the builder is enabled,
 * and its finally block closes the device again even after a successful open. Subclasses supply
 * Open, Search and Close, and Uninitialize also disposes the builder.
 */
using Interfaces;
using Interfaces.Device;
using Interfaces.Device.Builders;
using Garvifen.BusinessObjects.Enums;

namespace DeviceManager.SearchManagers
{
	public abstract class DeviceSearchManager<T> : IInitializable, IDeviceSearchManager<T> where T : IDevice
	{
		private readonly IDeviceBuilder<T> _deviceBuilder;

		protected DeviceSearchManager(IDeviceBuilder<T> deviceBuilder)
		{
			_deviceBuilder = deviceBuilder;
		}

		public InitializePriority InitPriority => InitializePriority.DevicesSearch;

		public bool IsInitialized { get; protected set; }
		public T Device => _deviceBuilder.Device;
		public bool IsBusy => _deviceBuilder.IsBusy;

		public virtual bool Initialize()
		{
			try
			{
				return _deviceBuilder.IsEnabled && Open();
			}
			finally
			{
				Close();
			}
		}

		public void Uninitialize()
		{
			Close();
			_deviceBuilder.Dispose();
		}

		public void Dispose()
		{
			Close();
		}

		public abstract bool Open();

		public abstract bool Search();

		public abstract void Close();
	}
}
