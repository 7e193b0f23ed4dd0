/*
 * The payments receiver: its state, the bill validator and printers it is given, and the error
 * flags, each change of which is logged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Garvifen.BusinessObjects.PR;
using Interfaces.CashValidator;
using Interfaces.Device.Printer;
using Interfaces.PaymentReceiver;
using Interfaces.Printers.Enum;
using log4net;

namespace PaymentModules
{
    internal class PaymentsReceiver : IPaymentsReceiver
    {
        private static readonly ILog Logger = LogManager.GetLogger("PaymentsReceiver");
        private readonly HashSet<Enum> _errors = new HashSet<Enum>();

        public PaymentsReceiver(ICashValidator validator, IEnumerable<IPrinter> printers)
        {
            Validator = validator;
            Printers = printers.ToList();
        }

        public PrState State { get; private set; } = PrState.ReadyToWork;
        public ICashValidator Validator { get; }
        public IEnumerable<IPrinter> Printers { get; }

        /// <summary>Ready when any printer is ready, else the first printer's state.</summary>
        public PrinterState PrinterState => Printers.Any(p => p.State == PrinterState.Ready)
            ? PrinterState.Ready
            : Printers.Select(p => p.State).FirstOrDefault(PrinterState.NotFound);

        public void SetState(PrState state)
        {
            Logger.InfoFormat("Состояние {0} -> {1}", State, state);
            State = state;
        }

        public void SetErrorType(PR_ERROR_TYPE errorType, bool isSet) => SetError(errorType, isSet);

        public void SetErrorType(PR_DEVICE_ERROR_TYPE errorType, bool isSet) => SetError(errorType, isSet);

        private void SetError(Enum error, bool isSet)
        {
            lock (_errors)
            {
                if (!(isSet ? _errors.Add(error) : _errors.Remove(error)))
                    return;
            }
            Logger.InfoFormat(isSet ? "Установлена ошибка {0}" : "Снята ошибка {0}", error);
        }
    }
}
