/*
 * Takes a card-terminal payment for every client service in the basket. Initialize subscribes to
 * terminal state events and, on a background thread, registers the payment through StartNcp; only
 * if that succeeds does StartPay run. StartPay opens the receiver items, charges the total with
 * commission, stores the terminal's data against each service, confirms, and closes the items. Its
 * finally block always calls Exit, which runs only once: on success it loads the final page,
 * otherwise it rebuilds the basket and returns to the service page with an error. Uninitialize
 * disposes the terminal, unsubscribes and returns the receiver to Idle.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using System.Windows.Threading;
using Dispatcher.Context;
using Dispatcher.Controls;
using Dispatcher.Controls.Commands;
using Dispatcher.Helpers;
using Interfaces.ClientService;
using Interfaces.DB;
using Interfaces.PaymentReceiver;
using Interfaces.PosTerminal;
using Interfaces.PosTerminal.Enums;
using Interfaces.PosTerminal.Events;
using Interfaces.PosTerminal.Models;
using Garvifen.BusinessObjects;
using Garvifen.BusinessObjects.DataKeys;
using Garvifen.BusinessObjects.NonCashPayments;
using Garvifen.BusinessObjects.PR;
using Utilities;
using Utilities.ExtensionHelpers;

namespace Dispatcher.Xaml.NCP.ViewModels
{
    public class PosPayViewModel : NcpBase, IInitializableModel, IUninitializableModel
    {
        /// <summary>
        /// Both locks are static and shared across instances: Locker serialises state-change
        /// handling, and OperationLocker keeps StartPay's terminal work and ClearContext's rebuild
        /// from overlapping.
        /// </summary>
        private static readonly object Locker = new object();
        private static readonly object OperationLocker = new object();
        private IDBPaymentContext _paymentContextManager;
        /// <summary>
        /// Resolved on first use and then cached for the life of this view model.
        /// </summary>
        private IDBPaymentContext PaymentContextManager =>
            _paymentContextManager ?? (_paymentContextManager = DependencyManager.Resolve<IDBPaymentContext>());

        private readonly IPosPaymentManager _posManager;
        private readonly IPaymentsReceiver _paymentsReceiver;
        /// <summary>
        /// States that do not count as the payment having begun; the first state seen outside this
        /// list sets _paymentStarted.
        /// </summary>
        private readonly List<PosOperationStatus> _notPaymentStartedStatuses = new List<PosOperationStatus>
        {
            PosOperationStatus.Aborting,
            PosOperationStatus.Idle
        };

        /// <summary>
        /// Volatile because the handler reads it outside the lock for its quick duplicate check.
        /// </summary>
        private volatile PosOperationStatus _currentState;
        /// <summary>
        /// Set once in the state handler and never cleared here; while true, GoBackCommand cannot
        /// run.
        /// </summary>
        private bool _paymentStarted;
        /// <summary>
        /// Set only by Exit, so Exit's body runs once, and StartPay checks it between steps to skip
        /// any step after Exit has run.
        /// </summary>
        private bool _canceled;
        public PosPayViewModel()
        {
            _posManager = DependencyManager.Resolve<IPosPaymentManager>();
            _paymentsReceiver = DependencyManager.Resolve<IPaymentsReceiver>();
            // The receiver stays in Hold while this page is open; Uninitialize puts it back to
            // Idle.
            _paymentsReceiver.SetState(PrState.Hold);

            // Back aborts the terminal and is allowed only until the payment has started;
            // CanExecute is re-checked when UpdateButtonsState invalidates the commands.
            GoBackCommand = new RelayCommand(
                o =>
                {
                    _posManager?.Abort();
                },
                o => !_paymentStarted);
        }

        public RelayCommand GoBackCommand { get; }

        public void Initialize()
        {
            // The handler is attached before the payment starts, so status changes during StartPay
            // are not missed.
            _posManager.PaymentStateChanged += PosManagerOnPaymentStateChanged;
            Run.OnBackgroundThread(() =>
            {
                StartNcp(CreateStartNcpArgs(), StartPay);
            });
        }

        /// <summary>
        /// Repeated events with the same status are dropped: a quick check outside the lock, then a
        /// second check inside it so two threads cannot both handle one change.
        /// </summary>
        private void PosManagerOnPaymentStateChanged(object sender, PaymentStateEventArgs e)
        {
            if (_currentState == e.OperationStatus) return;
            lock (Locker)
            {
                if (_currentState == e.OperationStatus)
                {
                    return;
                }

                Logger.InfoFormat($@"Pos status changed to <{e.OperationStatus}>");
                _currentState = e.OperationStatus;
                UpdateButtonsState();

                if (!_paymentStarted && !_notPaymentStartedStatuses.Contains(_currentState))
                {
                    _paymentStarted = true;
                }

                UIDispatcher.StartTimer();

                // After the card is removed the timer is stopped again and a wait window is shown.
                if (e.OperationStatus == PosOperationStatus.CardRemoved)
                {
                    UIDispatcher.StopTimer();
                    UIDispatcher.ShowWaitWindow(2123);
                }
            }
        }

        private void UpdateButtonsState()
        {
            // Command re-querying is marshalled to the UI thread, because this handler can run on
            // the terminal's thread.
            Run.OnUiThread(this, CommandManager.InvalidateRequerySuggested);
        }

        private void StartPay()
        {
            // These stay null and false unless the steps succeed; the finally block passes
            // whatever they hold to Exit, so an exception still ends in the failure branch.
            PaymentOperationResult lastOperation = null;
            var result = false;

            try
            {
                ModuleContext.PaymentsReceiver.OpenAllCurrentItems();

                Logger.Info($"PayId = {ClientService.KioskLockId}. Начинаем оплату через POS терминал.");

                if (_canceled)
                {
                    return;
                }

                lock (OperationLocker)
                {
                    _posManager.Open();

                    if (_canceled)
                    {
                        return;
                    }

                    // The amount is sent in hundredths: 150.25 becomes 15025, and any fraction
                    // below that is cut off. An amount outside the uint range makes the decimal
                    // cast throw, which the catch below logs.
                    lastOperation = _posManager.Purchase(
                        (uint)ClientServiceManager.ClientServices.Sum(x =>
                            x.PaySumWithCommission * 100));

                    Logger.Info($"PayId = {ClientService.KioskLockId}. Purchase через POS терминал. Результат = {lastOperation.Result}.");

                    if (lastOperation.Result)
                    {
                        ModuleContext.PaymentsReceiver.PayAllCurrentItems(lastOperation.Result);
                    }

                    // Terminal data is saved even when the purchase failed, one row per
                    // PaymentInfoKeys entry for each service under its KioskLockId.
                    if (lastOperation.Data != null)
                    {
                        foreach (var clientService in ClientServiceManager.ClientServices)
                        {
                            foreach (var key in PosDataKeys.PaymentInfoKeys)
                            {
                                PaymentContextManager.InsertPaymentParam(clientService.KioskLockId, key,
                                    lastOperation.Data.Value(key));
                            }
                        }
                    }

                    // Confirm runs only after a successful purchase, and its result alone decides
                    // success; it is saved for every service as the text True or False.
                    if (lastOperation.Result && !_canceled)
                    {
                        lastOperation = _posManager.Confirm(lastOperation.Data);

                        Logger.Info($"PayId = {ClientService.KioskLockId}. Confirm через POS терминал. Результат = {lastOperation.Result}.");

                        result = lastOperation.Result;

                        foreach (var clientService in ClientServiceManager.ClientServices)
                        {
                            PaymentContextManager.InsertPaymentParam(clientService.KioskLockId,
                                "OperationResult", result.ToString());
                        }
                    }

                    ModuleContext.PaymentsReceiver.CloseAllCurrentItems(false, result);
                }
            }
            catch (Exception e)
            {
                Logger.Error(e.Message, e);
                try
                {
                    // The items opened above are closed with the result so far, so a failed step
                    // leaves none of them open.
                    ModuleContext.PaymentsReceiver.CloseAllCurrentItems(false, result);
                }
                catch (Exception closeError)
                {
                    Logger.Error(closeError.Message, closeError);
                }
            }

            finally
            {
                Exit(lastOperation, result);
            }
        }

        /// <summary>
        /// The abort is sent on both outcomes, after the flag is set, so a second call returns at
        /// once.
        /// </summary>
        private void Exit(PaymentOperationResult lastOperation, bool result)
        {
            if (_canceled)
            {
                return;
            }

            _canceled = true;

            _posManager?.Abort();

            if (result)
            {
                Logger.Info($" PayId = {ClientService.KioskLockId}. Оплата через POS терминал прошла успешно.");
                UIDispatcher.LoadFinalPage(ClientServiceManager.ClientServices);
            }
            else
            {
                // ErrorDescription may be missing, and lastOperation is null if the failure came
                // before Purchase.
                Logger.Info($@"PayId = {ClientService.KioskLockId} POS ошибка: {lastOperation?.Data?.ErrorDescription}");

                // Read before ClearContext resets the context, which would change this value.
                var multiple = ClientServiceContext.IsMultiService;
                ClearContext(ClientServiceManager.ClientServices.ToList());
                Uninitialize();
                if (multiple)
                {
                    UIDispatcher.LoadMultipleServicesPage();
                }
                else
                {
                    // ClientService now returns the manager's current item, which is the last
                    // service ClearContext added back.
                    ClientServiceContext.LoadService(ClientService.Service, true);
                }
                
                // A fixed code is used when there was no terminal response or it had no response
                // code.
                UIDispatcher.ShowTextMessageBox(lastOperation?.ResponseCodeUid ?? 2008, 30);
            }
        }

        /// <summary>
        /// Rebuilds the basket after a failed payment: the services are copied out, the context is
        /// cleared, and each one is added back with its properties as string variables, its entered
        /// amount, display data, description and entry page. Every rebuilt service is marked valid,
        /// so RemoveInvalidServices keeps them and drops anything else. Exceptions are only logged,
        /// which can leave the basket partly rebuilt.
        /// </summary>
        private static void ClearContext(List<IClientService> clientServices)
        {
            try
            {
                lock (OperationLocker)
                {
                    var savedServices = new IClientService[clientServices.Count];
                    clientServices.CopyTo(savedServices);

                    ModuleContext.ClientServiceContext.ClearContext();

                    foreach (var savedService in savedServices)
                    {
                        ClientServiceManager.AddService(savedService.Service);
                        savedService.Properties.Foreach(v =>
                            ClientServiceManager.CurrentItem[v.Key, VariableType.String] = v.Value);

                        ClientServiceManager.CurrentItem["ClientService.UserMoneyInput"] =
                            savedService.UserMoneyInput;
                        ClientServiceManager.CurrentItem.IsValid = true;
                        ClientServiceManager.CurrentItem.DisplayData = savedService.DisplayData;
                        ClientServiceManager.CurrentItem.PayDesc = savedService.PayDesc;
                        ClientServiceManager.CurrentItem.EntryPage = savedService.EntryPage;
                    }

                    ModuleContext.ClientServiceContext.RemoveInvalidServices();
                }
            }
            catch (Exception e)
            {
                Logger.Error(e.Message, e);
            }
        }
        
        /// <summary>
        /// Also called from Exit on failure; the receiver returns to Idle after the Hold set in the
        /// constructor.
        /// </summary>
        public void Uninitialize()
        {
            _posManager?.Dispose();
            if (_posManager != null)
            {
                _posManager.PaymentStateChanged -= PosManagerOnPaymentStateChanged;
            }
            _paymentsReceiver.SetState(PrState.Idle);
        }
    }

    internal class PosPaymentResult
    {
        public bool Result { get; set; }

        public int ErrorUid { get; set; }

        public PaymentInfo PaymentInfo { get; set; }
    }
}
