/*
 * The NFC reader, found without a port.
 */
namespace Interfaces.Device.Readers.Nfc
{
    public interface INfcReader : IDevice
    {
        bool Open();
        void Close();
    }
}
