/*
 * A payment made at the kiosk, with its parameters, as it is sent to the terminal server.
 */
using System;
using System.Collections.Generic;

namespace Garvifen.BusinessObjects.Payments
{
    public class Payment
    {
        public long PayID { get; set; }
        public long ServiceId { get; set; }
        public decimal Amount { get; set; }
        public decimal Commission { get; set; }
        public DateTime Created { get; set; }
        public bool Paid { get; set; }
        public Dictionary<string, string> Params { get; set; } = new Dictionary<string, string>();
    }
}
