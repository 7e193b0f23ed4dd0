/*
 * A kiosk device and the kinds of devices.
 */
namespace Interfaces.Device
{
    public interface IDevice
    {
        bool IsInitialized { get; }
        string GetModel();
        string GetSerial();
    }

    public enum DeviceType
    {
        CVD,
        Cell,
        Syncotek,
        CoinAcceptor,
        Pos,
        Barcode,
        NfcReader,
        ETicketReader
    }
}
