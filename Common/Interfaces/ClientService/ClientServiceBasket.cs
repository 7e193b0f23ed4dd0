/*
 * The basket and its client services. The commission is the service's percent of the entered
 * amount, rounded to kopecks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Garvifen.BusinessObjects;
using Garvifen.BusinessObjects.Payments;

namespace Interfaces.ClientService
{
    /// <summary>
    /// Items are kept in the order they were added, and the last one is the current item.
    /// </summary>
    public class ClientServiceBasket : IClientServiceContext
    {
        private readonly List<IClientService> _services = new List<IClientService>();

        /// <summary>
        /// Null when the basket is empty.
        /// </summary>
        public IClientService CurrentItem => _services.LastOrDefault();
        /// <summary>
        /// Returns a copy, so later adds and removals do not show up in a list already obtained.
        /// </summary>
        public IReadOnlyList<IClientService> ClientServices => _services.ToList();
        public INCPContext NCPContext { get; private set; } = new NCPContext();

        public void AddService(KioskService service) => _services.Add(new ClientService(service));

        public void ClearContext()
        {
            _services.Clear();
            // A fresh object replaces the old NCP context, so a reference held elsewhere keeps the
            // old values.
            NCPContext = new NCPContext();
        }

        /// <summary>
        /// An item added by AddService stays invalid (false) until someone sets IsValid, so this
        /// call removes it.
        /// </summary>
        public void RemoveInvalidServices() => _services.RemoveAll(s => !s.IsValid);
    }

    public class ClientService : IClientService
    {
        private readonly Dictionary<string, object> _variables = new Dictionary<string, object>();

        public ClientService(KioskService service)
        {
            Service = service;
            DisplayData = service.Service.Name;
            EntryPage = service.EntryPage;
        }

        public object this[string name]
        {
            // An unknown name gives null.
            get => _variables.GetValueOrDefault(name);
            set => _variables[name] = value;
        }

        public object this[string name, VariableType type]
        {
            // Writes to Properties as text, not to the variables; a null value is stored as null.
            set => Properties[name] = value?.ToString();
        }

        public decimal? UserMoneyInput
        {
            // The amount is kept as a boxed decimal; if it is unset or holds another type, the
            // result is null.
            get => this["ClientService.UserMoneyInput"] as decimal?;
            set => this["ClientService.UserMoneyInput"] = value;
        }

        public decimal UserMoneyCash { get; set; }
        public decimal TotalCashSum { get; set; }
        /// <summary>
        /// Rounds to banker's rounding, the Math.Round default: an input of 150 at 2.5% gives 3.75,
        /// while 5 at 2.5% gives 0.125, which rounds to 0.12.
        /// </summary>
        public decimal CommissionByPaySum => Math.Round((UserMoneyInput ?? 0) * Service.Service.Commission / 100, 2);
        /// <summary>
        /// No amount counts as 0, so the total is then 0.
        /// </summary>
        public decimal PaySumWithCommission => (UserMoneyInput ?? 0) + CommissionByPaySum;
        public long ServiceId => Service.Service.Id;
        public long KioskLockId { get; set; }
        public IDictionary<string, string> Properties { get; } = new Dictionary<string, string>();
        public KioskService Service { get; }
        public bool IsValid { get; set; }
        public string DisplayData { get; set; }
        public string PayDesc { get; set; }
        public string EntryPage { get; set; }
    }

    public class NCPContext : INCPContext
    {
        public long? NCPId { get; set; }
        public string ClientMessage { get; set; }
        public string DataResult { get; set; }
        public PaymentMethod PayMethod { get; set; }
    }
}
