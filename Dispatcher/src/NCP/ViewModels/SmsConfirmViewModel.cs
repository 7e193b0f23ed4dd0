/*
 * View model for the SMS code page. Next shows the validation window and, on a background thread,
 * sends the stored NCP id and the entered code to ConfirmNcp. On success the whole amount with
 * commission is recorded as paid, the receiver pays the services and the final page loads; on
 * failure ConfirmNcp shows a message and the page stays.
 */
using Dispatcher.Context;
using Dispatcher.Controls;
using Dispatcher.Controls.Commands;
using Dispatcher.Helpers;
using Garvifen.BusinessObjects.NonCashPayments;
using Utilities;

namespace Dispatcher.Xaml.NCP.ViewModels
{
    public class SmsConfirmViewModel : NcpBase
    {
        public RelayCommand NextCommand { get; }

        public SmsConfirmViewModel()
        {
            NextCommand = new RelayCommand(o =>
            {
                UIDispatcher.ShowValidationWindow();
                // The code is read when the command runs, so it is whatever the user typed last.
                ConfirmNCP(SmsCode);
            });
        }

        private string _smsCode;

        public string SmsCode
        {
            get => _smsCode;
            set
            {
                _smsCode = value;
                NotifyPropertyChanged(nameof(SmsCode));
            }
        }
        
        private void ConfirmNCP(string code)
        {
            Run.OnBackgroundThread(() =>
            {
                var input = new InConfirmNcpArgs
                {
                    NcpId = NcpContext.NCPId ?? 0,
                    SmsCode = code
                };
                ConfirmNcp(input, () =>
                {
                    // The chained assignment sets both the paid cash and the cash total to the
                    // amount with commission.
                    ClientService.UserMoneyCash = ClientService.TotalCashSum = ClientService.PaySumWithCommission;
                    ModuleContext.PaymentsReceiver.PayClientServices();
                    UIDispatcher.LoadFinalPage(Controls.PageVM.ClientServiceManager.ClientServices);
                });
            });
        }
    }
}
