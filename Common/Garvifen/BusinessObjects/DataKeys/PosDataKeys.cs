/*
 * The names of the terminal's payment data (PaymentInfo) kept as payment parameters.
 */
namespace Garvifen.BusinessObjects.DataKeys
{
    public static class PosDataKeys
    {
        public static readonly string[] PaymentInfoKeys = { "Rrn", "AuthCode", "CardNumber" };
    }
}
