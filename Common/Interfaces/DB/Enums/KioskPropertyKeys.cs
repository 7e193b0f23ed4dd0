/*
 * Keys of the kiosk's properties.
 */
namespace Interfaces.DB.Enums
{
    public enum KioskPropertyKeys
    {
        ticket_timeout,
        serviceproviderkeyfrom
    }
}
