/*
 * The payments receiver: the kiosk's payment state, its bill validator and printers, and the error
 * flags that take it out of service.
 */
using System.Collections.Generic;
using Garvifen.BusinessObjects.PR;
using Interfaces.CashValidator;
using Interfaces.Device.Printer;
using Interfaces.Printers.Enum;

namespace Interfaces.PaymentReceiver
{
    public enum PrState
    {
        Idle,
        Active,
        ReadyToWork,
        WaitingPayment,
        Hold
    }

    public interface IPaymentsReceiver
    {
        PrState State { get; }
        void SetState(PrState state);
        ICashValidator Validator { get; }
        PrinterState PrinterState { get; }
        IEnumerable<IPrinter> Printers { get; }
        void SetErrorType(PR_ERROR_TYPE errorType, bool isSet);
        void SetErrorType(PR_DEVICE_ERROR_TYPE errorType, bool isSet);

        /// <summary>Each basket item without a payment gets an open one, whose id becomes its KioskLockId.</summary>
        void OpenAllCurrentItems();
        void PayAllCurrentItems(bool paid);
        /// <summary>Closes the items' payments with the result; clearBasket empties the basket after.</summary>
        void CloseAllCurrentItems(bool clearBasket, bool paid);
        /// <summary>Records each basket item as a paid, closed payment.</summary>
        void PayClientServices();
    }
}
