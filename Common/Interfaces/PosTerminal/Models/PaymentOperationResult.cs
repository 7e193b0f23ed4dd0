/*
 * The POS terminal's answer to an operation and its payment data.
 */
namespace Interfaces.PosTerminal.Models
{
    public class PaymentOperationResult
    {
        public bool Result { get; set; }
        public PaymentInfo Data { get; set; }
        /// <summary>The terminal's response code, a number of the text table; null without one.</summary>
        public int? ResponseCodeUid { get; set; }
    }

    public class PaymentInfo
    {
        public uint Amount { get; set; }
        public string Rrn { get; set; }
        public string AuthCode { get; set; }
        public string CardNumber { get; set; }
        public string ErrorDescription { get; set; }
    }
}
