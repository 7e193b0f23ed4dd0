/*
 * The Mindeo barcode reader on a COM port.
 */
using Interfaces.Device;

namespace BarcodeReader
{
    public interface IMindeoBarcodeReader : IDevice
    {
        bool Open(byte comPort);
        void Close();
    }
}
