/*
 * The CVD dispenser on a COM port.
 */
namespace Interfaces.Device.Dispenser.CVD
{
    public interface ICVDDispenser : IDevice
    {
        bool Open(byte comPort);
        bool StartPoll();
        void Close();
    }
}
