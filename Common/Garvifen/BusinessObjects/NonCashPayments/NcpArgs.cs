/*
 * A non-cash payment (NCP) on the terminal server: the start registers it and gives its id, the
 * confirmation completes it with the customer's SMS code.
 */
using System.Collections.Generic;

namespace Garvifen.BusinessObjects.NonCashPayments
{
    public record InStartNcpArgs
    {
        public decimal PayAmount { get; set; }
        public decimal CommAmount { get; set; }
        public int PayMethodId { get; set; }
        public long ServiceId { get; set; }
        public long? PayId { get; set; }
        public Dictionary<string, object> Props { get; set; }
    }

    public record StartNcpResult
    {
        public bool Result { get; set; }
        public long? NcpId { get; set; }
        public string ClientDisplayMessage { get; set; }
        public string DataResult { get; set; }
        public int PaymentMethod { get; set; }
    }

    public record InConfirmNcpArgs
    {
        public long NcpId { get; set; }
        public string SmsCode { get; set; }
    }

    public record ConfirmNcpResult
    {
        public bool Result { get; set; }
        public string ClientDisplayMessage { get; set; }
    }
}
