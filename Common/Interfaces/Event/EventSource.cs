/*
 * Sources and codes of the kiosk's event log.
 */
namespace Interfaces.Event
{
    public enum EventSource
    {
        PrinterModule
    }

    public enum EventCode
    {
        PrinterError
    }
}
