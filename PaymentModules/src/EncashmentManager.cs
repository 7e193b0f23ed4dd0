/*
 * Runs a cash collection at the terminal and prints or renders its receipts. PerformEncash checks,
 * in order, the receiver state, the cassette hardware, the open cassette record, its bill count
 * and whether it is already closed. It then closes any open payments, sends every unsent payment
 * and the stamped cassette to the server through one service connection, and closes the cassette
 * locally only after the server accepts it. Receipt output goes through the private
 * PrintEncashCheck helper, which both the printer path and the HTML e-mail path call. Services are
 * fetched from DependencyManager on first use and cached in fields.
 */
using System;
using System.Linq;
using Interfaces;
using Interfaces.DB;
using Interfaces.Event;
using Interfaces.Modules;
using Interfaces.PaymentReceiver;
using log4net;
using Garvifen.BusinessObjects;
using Garvifen.BusinessObjects.Archiver;
using Garvifen.BusinessObjects.Exceptions;
using Garvifen.BusinessObjects.Payments;
using Garvifen.BusinessObjects.PR;
using Garvifen.TerminalServer.PaymentsService;
using SettingsConfig;
using Utilities;
using System.Collections.Specialized;
using PaymentModules.Encashment.Factory;
using Interfaces.Printers;
using Interfaces.Printers.Enum;
using Interfaces.CashValidator;
using Interfaces.CashValidator.Enums;
using PaymentModules.Encashment;
using Garvifen.BusinessObjects.Encashment;
using Garvifen.BusinessObjects.Enums;

namespace PaymentModules
{
    /// <summary>
    /// Менеджер инкассации
    /// </summary>
    internal class EncashmentManager : IEncashmentManager
    {
        /// <summary>
        /// Backing fields for the lazy properties below; each stays null until its property is
        /// first read.
        /// </summary>
        private IPaymentsReceiver _paymentsReceiver;
        private IDBPaymentContext _paymentContextManager;
        private IConnectionManager _connectionManager;
        private IDBEventManager _eventManager;

        protected readonly ILog Logger = LogManager.GetLogger("EncashmentManager");

        protected IPaymentsReceiver PaymentsReceiver
        {
            // The first read resolves the service and stores it, so later reads reuse that same
            // instance.
            get { return _paymentsReceiver ?? (_paymentsReceiver = DependencyManager.Resolve<IPaymentsReceiver>()); }
        }

        public IDBPaymentContext PaymentContextManager
        {
            get { return _paymentContextManager ?? (_paymentContextManager = DependencyManager.Resolve<IDBPaymentContext>()); }
        }

        public IConnectionManager ConnectionManager
        {
            get { return _connectionManager ?? (_connectionManager = DependencyManager.Resolve<IConnectionManager>()); }
        }

        public IDBEventManager EventManager
        {
            get { return _eventManager ?? (_eventManager = DependencyManager.Resolve<IDBEventManager>()); }
        }

        private Settings Settings
        {
            // Unlike the services above, this is not cached: each read resolves SettingsManager
            // again.
            get { return DependencyManager.Resolve<SettingsManager>().Settings; }
        }

        public EncashResult PerformRemoteEncash(int userId)
        {
            // Uses a fixed label as both name and login. Passing encashWithoutCassette as true
            // means a cassette still in place only logs a warning. No receipt is printed.
            return PerformEncash(userId, "Удаленная инкассация", "Удаленная инкассация", true, false);
        }

        /// <summary>
        /// Every early exit returns Result false with a Comment equal to the logged text. Nothing
        /// is changed before the CloseAllPayments step.
        /// </summary>
        public EncashResult PerformEncash(int userId, string userName, string userLogin, bool encashWithoutCassette, bool printEncashmentCheck = true)
        {
            Logger.InfoFormat("Инкассация. Инкассатор {0}({1})", userName, userLogin);

            var prState = PaymentsReceiver.State;
            // Only Active and ReadyToWork allow collection; any other receiver state stops here.
            if (prState != PrState.Active && prState != PrState.ReadyToWork)
            {
                Logger.Info("Текущее состояние модуля не позволяет произвести инкассацию");
                return new EncashResult
                {
                    Result = false,
                    Comment = "Текущее состояние модуля не позволяет произвести инкассацию"
                };
            }

            var validator = DependencyManager.Resolve<IPaymentsReceiver>().Validator;
            // A null validator skips the cassette check entirely. Any state other than Removed
            // counts as a cassette still in place.
            if (validator != null && validator.CurrentState != ValidatorState.Removed)
            {
                if (encashWithoutCassette)
                    Logger.Warn("Кассета не снята");
                else
                {
                    Logger.Info("Кассета не снята, инкассация не может быть произведена");
                    return new EncashResult
                    {
                        Result = false,
                        Comment = "Кассета не снята, инкассация не может быть произведена"
                    };
                }
            }

            // Zero is the value that means no open cassette exists in the database.
            long cassetteId = PaymentContextManager.LastOpenCassetteId;
            if (cassetteId == 0)
            {
                Logger.Info("В БД не найдена открытая кассета. Инкассация не может быть произведена");
                return new EncashResult
                {
                    Result = false,
                    Comment = "В БД не найдена открытая кассета. Инкассация не может быть произведена"
                };
            }

            // Both values are read before either is tested. An empty cassette is therefore
            // reported as having no bills even if it is also closed.
            int cassetteBillsCount = PaymentContextManager.GetCassetteBillsInfo(cassetteId).Count;
            bool cassetteIsClosed = PaymentContextManager.GetCassetteRemovedTime(cassetteId) != null;
            if (cassetteBillsCount == 0)
            {
                Logger.Info("Нет купюр для инкассации. Инкассация не может быть произведена");
                return new EncashResult
                {
                    Result = false,
                    Comment = "Нет купюр для инкассации. Инкассация не может быть произведена"
                };
            }
            if (cassetteIsClosed)
            {
                Logger.Info("Кассета закрыта. Инкассация не может быть произведена");
                return new EncashResult
                {
                    Result = false,
                    Comment = "Кассета закрыта. Инкассация не может быть произведена"
                };
            }

            // First change to local data. The count is only logged, and a failure later on does
            // not reopen these payments.
            int closedPaymentsCount = PaymentContextManager.CloseAllPayments();
            if (closedPaymentsCount > 0)
            {
                Logger.InfoFormat("Закрыто {0} ранее открытых платежей", closedPaymentsCount);
            }

            // One timestamp serves both the server's cassette record and the local close, so the
            // two removal times match.
            var nowUtc = DateTime.UtcNow;
            try // синхронизируем кассету с сервером
            {
                using (var paymentService = ConnectionManager.PaymentsService)
                {
                    // синхронизация платежей
                    Payment payment;
                    // Drains the unsent queue one payment at a time until CashPaymentToSend
                    // returns null. A payment is marked sent only after DeliveryPaymentZip
                    // returns, so if delivery throws, that payment stays unsent and the whole
                    // collection aborts through the catch blocks below.
                    do
                    {
                        payment = PaymentContextManager.CashPaymentToSend(Enumerable.Empty<string>().ToArray());
                        if (payment != null)
                        {
                            Logger.InfoFormat("Отправка платежа #{0} на сервер...", payment.PayID);
                            paymentService.DeliveryPaymentZip(payment.ArchiveObject());
                            PaymentContextManager.MarkPaymentAsSent(payment.PayID);
                            Logger.InfoFormat("Платеж #{0} успешно отправлен на сервер", payment.PayID);
                        }
                    } while (payment != null);

                    // синхронизация кассеты с сервером
                    var cassette = PaymentContextManager.LastOpenCassette;
                    // Only the server's copy is stamped here; the local record is closed later by
                    // CloseCassette(userId, nowUtc).
                    cassette.RemovedBy = userId;
                    cassette.TimeRemoved = nowUtc;

                    Logger.DebugFormat("Сверка кассеты №{0} c сервером...", cassetteId);
                    paymentService.CloseCassette(cassette);
                }
                Logger.DebugFormat("Сверка кассеты №{0} успешна. Проведение инкассации", cassetteId);
            }
            catch (StatusCodeException ex)
            {
                // Both catch blocks return the same failure. This one logs only the message, while
                // the general one also logs the exception. In either case the cassette stays open
                // locally, so the collection can be retried.
                Logger.DebugFormat("Сверка кассеты №{0} неуспешна.", cassetteId);
                Logger.Error(ex.Message);
                return new EncashResult
                {
                    Result = false,
                    Comment = "Сверка кассеты неуспешна. Инкассация не произведена. Обратитесь к менеджеру"
                };
            }
            catch (Exception ex)
            {
                Logger.DebugFormat("Сверка кассеты №{0} неуспешна.", cassetteId);
                Logger.Error(ex.Message, ex);
                return new EncashResult
                {
                    Result = false,
                    Comment = "Сверка кассеты неуспешна. Инкассация не произведена. Обратитесь к менеджеру"
                };
            }

            // Runs only after the server sync succeeds. The returned id replaces cassetteId and
            // selects the receipt to print.
            cassetteId = PaymentContextManager.CloseCassette(userId, nowUtc);
            Logger.InfoFormat("Кассета #{0} закрыта", cassetteId);

            // The bool from PrintEncashCheck is not checked, so the result stays successful
            // whatever printing returns.
            if (printEncashmentCheck)
            {
                PrintEncashCheck(userId, userName, userLogin, cassetteId);
            }

            // Clears the request-for-encashment error flag once the cassette is closed.
            PaymentsReceiver.SetErrorType(PR_ERROR_TYPE.REQUEST_FOR_ENCASHMENT, false);

            Logger.Info("Инкассация выполнена успешно");

            return new EncashResult { Result = true };
        }

        /// <summary>
        /// Fills an IXmlCheckPrint through the same helper that paper printing uses, then converts
        /// its Text to HTML. The printer state and a zero cassette id are not checked on this path.
        /// </summary>
        public string GetEncashCheckForEmail(long cassetteId, int userId, string userName, string userLogin)
        {
            var checkPrint = DependencyManager.Resolve<IXmlCheckPrint>();

            PrintEncashCheck(checkPrint, userName, userLogin, cassetteId);

            var html = EncashmentCheckToHtmlConverter.ToHtml(checkPrint.Text);

            Logger.Info("Инкассационного чек успешно преобразован");

            return html;
        }

        public bool PrintEncashCheck(int userId, string userName, string userLogin)
        {
            // Uses LastCassetteId rather than LastOpenCassetteId, so a receipt can be reprinted for
            // a cassette that is already closed.
            var cassetteId = PaymentContextManager.LastCassetteId;
            return PrintEncashCheck(userId, userName, userLogin, cassetteId);
        }

        public bool PrintEncashCheck(int userId, string userName, string userLogin, long cassetteId)
        {
            Logger.InfoFormat("Печать инкассационного чека. Инкассатор {0}({1})", userName, userLogin);

            // A printer that is not Ready returns false before the cassette id is even checked.
            if (PaymentsReceiver.PrinterState != PrinterState.Ready)
            {
                Logger.Info("Принтер не готов к печати, инкассационной чек не может быть напечатан");
                return false;
            }

            try
            {
                // Zero means no cassette was found, matching the check in PerformEncash.
                if (cassetteId == 0)
                {
                    Logger.Info("В БД не найдена кассета. Печать инкассационного чека не может быть произведена");
                    return false;
                }

                var checkPrint = DependencyManager.Resolve<ICheckPrint>();

                PrintEncashCheck(checkPrint, userName, userLogin, cassetteId);

                Logger.Info("Печать инкассационного чека выполнена успешно");
            }
            catch (PrinterException ex)
            {
                // Logs the error and records a printer event. The receiver is put into
                // PRINTER_FAILED only when the settings forbid working without a printer.
                Logger.ErrorFormat("{0}. Статус: {1}", ex.Message, ex.StatusCode);
                EventManager.AddToEventLog(EventSource.PrinterModule, EventCode.PrinterError, null);
                if (!Settings.PrintersSettings.WorkWithoutPrinter)
                {
                    PaymentsReceiver.SetErrorType(PR_ERROR_TYPE.PRINTER_FAILED, true);
                }

                return false;
            }

            // Reached only after a successful print.
            return true;
        }

        /// <summary>
        /// Builds context parameters for the factory, which returns a template and its parameters,
        /// and prints EncashCheckCount copies. With a count of zero or less nothing prints.
        /// Parameter and other exceptions are logged and swallowed here; a printer error goes on
        /// to the caller.
        /// </summary>
        private void PrintEncashCheck(ICheckPrint checkPrint, string userName, string userLogin, long cassetteId)
        {
            IEncashmentCheckFactory encashmentCheckFactory = DependencyManager.Resolve<IEncashmentCheckFactory>();

            // The factory reads the receipt data from these keys. The cassette id is passed as
            // text, for example 42 becomes "42".
            var contextParams = new StringDictionary
                                    {
                                        { "cassette_id", cassetteId.ToString() },
                                        { "user_name", userName },
                                        { "user_login", userLogin }
                                    };

            try
            {
                var checkToPrint = encashmentCheckFactory.Create(contextParams);

                // With EncashCheckCount 2 the loop prints twice, logging copies #1 and #2. The
                // same template and parameters are reused for every copy.
                for (int i = 0; i < Settings.PrintersSettings.EncashCheckCount; i++)
                {
                    Logger.InfoFormat("Печать чека инкассации #{0}...", i + 1);
                    checkPrint.PrintCheck(PaymentsReceiver.Printers, checkToPrint.Template, checkToPrint.Parameters, true, false, true, true);
                    Logger.InfoFormat("Печать чека инкассации #{0} закончена", i + 1);
                }
            }
            catch (PrinterException)
            {
                // The printing caller logs and records the printer error.
                throw;
            }
            catch (InvalidContextParamsException ex)
            {
                // ContextParams is logged with the message so the rejected input can be seen.
                Logger.ErrorFormat("{0}. Параметры: {1}", ex.Message, ex.ContextParams);
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message);
            }
        }
    }
}
