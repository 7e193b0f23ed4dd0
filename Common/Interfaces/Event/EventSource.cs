/*
 * Sources and codes of the kiosk's event log.
 */
namespace Interfaces.Event
{
    public enum EventSource
    {
        PrinterModule,
        PRCELLDISPENSER,
        PRCOINACCEPTOR,
        BARCODE,
        POSTERMINAL
    }

    public enum EventCode
    {
        PrinterError,
        DeviceConnectionLost,
        DeviceConnected,
        DeviceDisconnected,
        PortChanged
    }
}
