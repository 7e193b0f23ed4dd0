/*
 * The payments receiver: its state, the bill validator and printers it is given, the error flags,
 * each change of which is logged, and the basket's payments in the database.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Garvifen.BusinessObjects.PR;
using Interfaces.CashValidator;
using Interfaces.ClientService;
using Interfaces.DB;
using Interfaces.Device.Printer;
using Interfaces.PaymentReceiver;
using Interfaces.Printers.Enum;
using log4net;
using Utilities.ExtensionHelpers;

namespace PaymentModules
{
    /// <summary>
    /// Receives a basket's payments: each basket item is written to the payment database under the
    /// lock id it gets on opening. It also keeps the receiver state and a set of error flags, and
    /// logs each change to either.
    /// </summary>
    internal class PaymentsReceiver : IPaymentsReceiver
    {
        private static readonly ILog Logger = LogManager.GetLogger("PaymentsReceiver");
        /// <summary>
        /// Keyed by Enum so values of PR_ERROR_TYPE and PR_DEVICE_ERROR_TYPE share one set. Enum
        /// equality also compares the enum type, so two flags with the same number but different
        /// types stay distinct. Access is guarded by locking the set itself in SetError.
        /// </summary>
        private readonly HashSet<Enum> _errors = new HashSet<Enum>();

        private readonly IClientServiceContext _basket;
        private readonly IDBPaymentContext _paymentContext;

        public PaymentsReceiver(ICashValidator validator, IEnumerable<IPrinter> printers, IClientServiceContext basket, IDBPaymentContext paymentContext)
        {
            Validator = validator;
            // ToList enumerates the given sequence once, so a lazily built enumerable is not
            // re-run on every read of Printers or PrinterState.
            Printers = printers.ToList();
            _basket = basket;
            _paymentContext = paymentContext;
        }

        /// <summary>
        /// A new receiver starts ReadyToWork. SetState is the only writer.
        /// </summary>
        public PrState State { get; private set; } = PrState.ReadyToWork;
        public ICashValidator Validator { get; }
        public IEnumerable<IPrinter> Printers { get; }

        /// <summary>Ready when any printer is ready, else the first printer's state.</summary>
        public PrinterState PrinterState => Printers.Any(p => p.State == PrinterState.Ready)
            ? PrinterState.Ready
            : Printers.Select(p => p.State).FirstOrDefault(PrinterState.NotFound);

        public void SetState(PrState state)
        {
            // The old state is read for the log before it is overwritten. Setting the same state
            // again still logs a line.
            Logger.InfoFormat("Состояние {0} -> {1}", State, state);
            State = state;
        }

        public void SetErrorType(PR_ERROR_TYPE errorType, bool isSet) => SetError(errorType, isSet);

        public void SetErrorType(PR_DEVICE_ERROR_TYPE errorType, bool isSet) => SetError(errorType, isSet);

        public void OpenAllCurrentItems()
        {
            // Only items whose KioskLockId is still 0 are opened, so a second call adds no second
            // payment for an item already opened. The test
            // CardItems_OpenOncePerLock_PayAndCloseWithResult relies on this.
            foreach (var item in _basket.ClientServices.Where(s => s.KioskLockId == 0))
            {
                // The id returned by AddPayment becomes the item's lock id. A missing entered
                // amount is recorded as 0.
                item.KioskLockId = _paymentContext.AddPayment(item.ServiceId, item.UserMoneyInput ?? 0, item.CommissionByPaySum);
                // Parameters are inserted under the lock id just assigned, so this line must
                // follow the assignment above.
                item.Properties.Foreach(p => _paymentContext.InsertPaymentParam(item.KioskLockId, p.Key, p.Value));
                Logger.InfoFormat("Открыт платеж #{0} по услуге {1}", item.KioskLockId, item.ServiceId);
            }
        }

        /// <summary>
        /// Writes the paid flag to each basket item's payment but leaves it open (closed = false).
        /// </summary>
        public void PayAllCurrentItems(bool paid) => SetItemsState(paid, false);

        public void CloseAllCurrentItems(bool clearBasket, bool paid)
        {
            // The close is written before the basket is cleared, because SetItemsState walks the
            // basket's items; clearing first would leave nothing to close.
            SetItemsState(paid, true);
            if (clearBasket)
                _basket.ClearContext();
        }

        public void PayClientServices()
        {
            // Opens any unopened items first, then closes all of them as paid and keeps the
            // basket's contents.
            OpenAllCurrentItems();
            CloseAllCurrentItems(false, true);
        }

        private void SetItemsState(bool paid, bool closed)
        {
            // Every basket item is updated by its KioskLockId, with the same paid and closed flags
            // for all.
            _basket.ClientServices.Foreach(s => _paymentContext.SetPaymentState(s.KioskLockId, paid, closed));
        }

        private void SetError(Enum error, bool isSet)
        {
            lock (_errors)
            {
                // HashSet.Add returns false when the flag is already set, and Remove returns false
                // when it is absent. Only a real change reaches the log: setting an error twice
                // logs once. The log call runs outside the lock.
                if (!(isSet ? _errors.Add(error) : _errors.Remove(error)))
                    return;
            }
            Logger.InfoFormat(isSet ? "Установлена ошибка {0}" : "Снята ошибка {0}", error);
        }
    }
}
