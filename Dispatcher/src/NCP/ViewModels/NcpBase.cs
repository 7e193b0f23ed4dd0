/*
 * Shared base for the non-cash payment view models. It wraps the two server calls of a payment,
 * start and confirm, with logging, result handling and error screens. StartNcp sends the payment
 * details, copies the returned id, message and data into the shared NCP context, and on success
 * records the payment method and invokes the caller's callback; otherwise it returns to the
 * previous page and shows a message. ConfirmNcp sends the id and code and invokes its callback
 * only on success, leaving the user on the page otherwise. Each call opens its own payments
 * service connection and disposes it, and the derived classes call them from a background thread.
 */
using System;
using System.Linq;
using Dispatcher.Commands;
using Dispatcher.Context;
using Dispatcher.Controls;
using Dispatcher.Helpers;
using Dispatcher.Helpers.Router;
using Interfaces.ClientService;
using Garvifen.BusinessObjects.Exceptions;
using Garvifen.BusinessObjects.NonCashPayments;
using Garvifen.BusinessObjects.Payments;
using Utilities;

namespace Dispatcher.Xaml.NCP.ViewModels
{
    public class NcpBase : PageVM
    {
        /// <summary>
        /// Both properties are static, so every view model reads the same NCP context and the
        /// manager's current client service, not a per-instance copy.
        /// </summary>
        protected static INCPContext NcpContext => ClientServiceContext.NCPContext;
        public static IClientService ClientService => ClientServiceManager.CurrentItem;

        /// <summary>
        /// The start of the basket's payment, for the card and the SMS-confirmed payment alike.
        /// </summary>
        protected static InStartNcpArgs CreateStartNcpArgs()
        {
            // Amounts are summed over all services: entries of 100 and 50 give PayAmount 150.
            // A KioskLockId of 0 is sent as a null PayId.
            var input = new InStartNcpArgs
            {
                PayAmount = ClientServiceManager.ClientServices.Sum(x => (x.UserMoneyInput ?? 0)),
                CommAmount = ClientServiceManager.ClientServices.Sum(x => x.CommissionByPaySum),
                PayMethodId = (int)ClientServiceContext.PayMethod,
                ServiceId = ClientService.ServiceId,
                PayId = ClientService.KioskLockId == 0 ? null : (long?)ClientService.KioskLockId,
                Props = ClientService.Properties.ToDictionary(pair => pair.Key, pair => (object)pair.Value),
            };

            return input;
        }

        protected void StartNcp(InStartNcpArgs args, Action onSuccessCallback)
        {
            try
            {
                Logger.InfoFormat("Валидация рекзизитов {0}...", args);

                using (var ncp = ModuleContext.ConnectionManager.PaymentsService)
                {
                    var ncpResult = ncp.StartNcp(args);

                    Logger.InfoFormat("Результат валидации: {0}", ncpResult);

                    // These values are stored before Result is checked, so a rejected start still
                    // leaves its id, message and data in the context.
                    NcpContext.NCPId = ncpResult.NcpId;
                    NcpContext.ClientMessage = ncpResult.ClientDisplayMessage;
                    NcpContext.DataResult = ncpResult.DataResult;

                    if (ncpResult.Result)
                    {
                        // The server returns the method as a number; it is cast to PaymentMethod
                        // here and read later by other pages.
                        NcpContext.PayMethod =
                            (PaymentMethod)ncpResult.PaymentMethod;

                        // The dialog is closed before the callback runs, and the callback runs on
                        // the calling thread, so long work such as PosPayViewModel.StartPay keeps
                        // that thread busy.
                        UIDispatcher.CloseDialogWindow();
                        onSuccessCallback.Invoke();
                    }
                    else if (!string.IsNullOrEmpty(ncpResult.ClientDisplayMessage))
                    {
                        // A message from the server is preferred; the fixed fallback below is used
                        // only when it is null or empty.
                        WindowCommands.LoadPreviousPage.Execute(null);
                        UIDispatcher.ShowTextMessageBox(ncpResult.ClientDisplayMessage,
                            20);
                    }
                    else
                    {
                        WindowCommands.LoadPreviousPage.Execute(null);
                        UIDispatcher.ShowTextMessageBox(1755, 20);
                    }
                }
            }
            catch (Exception e)
            {
                // Any failure, including a connection error, is logged with its stack trace and
                // sends the user back to the previous page.
                Logger.Error(e.Message, e);
                WindowCommands.LoadPreviousPage.Execute(null);
                UIDispatcher.ShowValidationErrorMessage();
            }
        }

        /// <summary>
        /// Unlike StartNcp, this neither changes the NCP context nor navigates back on failure, so
        /// the user stays on the page and can try another code.
        /// </summary>
        protected void ConfirmNcp(InConfirmNcpArgs args, Action onSuccessCallback)
        {
            try
            {
                using (var ncp = ModuleContext.ConnectionManager.PaymentsService)
                {
                    var ncpResult = ncp.ConfirmNcp(args);
                    if (ncpResult.Result)
                    {
                        onSuccessCallback.Invoke();
                    }
                    else if (!string.IsNullOrEmpty(ncpResult.ClientDisplayMessage))
                    {
                        UIDispatcher.ShowTextMessageBox(ncpResult.ClientDisplayMessage, 20);
                    }
                    else
                    {
                        UIDispatcher.ShowTextMessageBox(1756, 20);
                    }
                }
            }
            catch (StatusCodeException e)
            {
                // Status code exceptions are logged by message only; any other exception is also
                // logged with the exception object.
                Logger.Error(e.Message);
                UIDispatcher.ShowValidationErrorMessage();
            }
            catch (Exception e)
            {
                Logger.Error(e.Message, e);
                UIDispatcher.ShowValidationErrorMessage();
            }
        }
    }
}
