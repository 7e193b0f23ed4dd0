/*
 * Builder that never enables or opens anything. Open always returns false, Close and Dispose do
 * nothing, and DeviceType, EventSource and Device keep their default values.
 */
using Interfaces.Device;
using Interfaces.Device.Builders;
using Interfaces.Device.Dispenser.CVD;
using Interfaces.Event;

namespace DeviceManager.Builders
{
	public class DummyDispenserBuilder:IComPortDeviceBuilder<ICVDDispenser>
	{
		public DeviceType DeviceType { get; }
		public EventSource EventSource { get; }
		public ICVDDispenser Device { get; }
		public bool IsEnabled => false;
		public bool IsBusy => false;
		public bool Open(byte comPort)=>false;
		public void Dispose()
		{
		}
		

		public void Close()
		{
		}
	}
}
