/*
 * The Syncotek dispenser on a COM port.
 */
namespace Interfaces.Device.Dispenser.Syncotek
{
    public interface ISyncotekDispenser : IDevice
    {
        bool Open(byte comPort);
        bool StartPoll();
        void Close();
    }
}
