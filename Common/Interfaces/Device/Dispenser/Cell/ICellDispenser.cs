/*
 * The Cell dispenser on a COM port.
 */
namespace Interfaces.Device.Dispenser.Cell
{
    public interface ICellDispenser : IDevice
    {
        bool Open(byte comPort);
        void Close();
    }
}
