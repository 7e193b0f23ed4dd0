/*
 * Error flags of the payments receiver: its own and those of its devices.
 */
namespace Garvifen.BusinessObjects.PR
{
    public enum PR_ERROR_TYPE
    {
        REQUEST_FOR_ENCASHMENT,
        PRINTER_FAILED
    }

    public enum PR_DEVICE_ERROR_TYPE
    {
        SALE_BILL_ACCEPTOR,
        SALE_CARD_TERMINAL
    }
}
