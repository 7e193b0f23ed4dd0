/*
 * The customer's basket: each client service is one service being paid, with its amount, its
 * variables and properties, and the pay id (KioskLockId) that holds its payment. The basket's
 * context also keeps the non-cash payment (NCP) in progress.
 */
using System.Collections.Generic;
using Garvifen.BusinessObjects;
using Garvifen.BusinessObjects.Payments;

namespace Interfaces.ClientService
{
    public interface IClientService
    {
        /// <summary>A variable by name; "ClientService.UserMoneyInput" is the entered amount.</summary>
        object this[string name] { get; set; }
        /// <summary>Sets a property of the given type.</summary>
        object this[string name, VariableType type] { set; }
        decimal? UserMoneyInput { get; set; }
        decimal UserMoneyCash { get; set; }
        decimal TotalCashSum { get; set; }
        decimal CommissionByPaySum { get; }
        decimal PaySumWithCommission { get; }
        long ServiceId { get; }
        /// <summary>The id of the payment held for this service, 0 when none.</summary>
        long KioskLockId { get; set; }
        IDictionary<string, string> Properties { get; }
        KioskService Service { get; }
        bool IsValid { get; set; }
        string DisplayData { get; set; }
        string PayDesc { get; set; }
        string EntryPage { get; set; }
    }

    public interface IClientServiceManager
    {
        IClientService CurrentItem { get; }
        IReadOnlyList<IClientService> ClientServices { get; }
        /// <summary>Adds a new, not yet valid, client service of the service; it becomes the current item.</summary>
        void AddService(KioskService service);
    }

    public interface IClientServiceContext : IClientServiceManager
    {
        INCPContext NCPContext { get; }
        /// <summary>Empties the basket and starts a new NCP context.</summary>
        void ClearContext();
        void RemoveInvalidServices();
    }

    public interface INCPContext
    {
        long? NCPId { get; set; }
        string ClientMessage { get; set; }
        string DataResult { get; set; }
        PaymentMethod PayMethod { get; set; }
    }
}
