/*
 * The card payment terminal as a device on a COM port.
 */
using Interfaces.Device;

namespace Interfaces.PosTerminal
{
    public interface IPosTerminal : IDevice
    {
        bool IsBusy { get; }
        bool Open(byte comPort);
        void Close();
    }
}
