/*
 * A service the kiosk offers: the provider's service with its bounds and commission, the pay
 * method and the page where its payment begins; and the types of a client service's variables.
 */
namespace Garvifen.BusinessObjects
{
    public class KioskService
    {
        public Service Service { get; set; }
        public Payments.PaymentMethod PayMethod { get; set; }
        /// <summary>The full name of the entry page's class.</summary>
        public string EntryPage { get; set; }
    }

    public class Service
    {
        public long Id { get; set; }
        public string Name { get; set; }
        public decimal? PayMin { get; set; }
        public decimal? PayMax { get; set; }
        /// <summary>Percent of the amount.</summary>
        public decimal Commission { get; set; }
    }

    public enum VariableType
    {
        String
    }
}
