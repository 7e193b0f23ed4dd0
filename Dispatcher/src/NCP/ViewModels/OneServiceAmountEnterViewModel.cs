/*
 * View model for the page where the customer enters a single amount. The amount lives on the
 * current client service, and CanValidate checks it against the service's minimum and maximum.
 * Next shows the validation window and, on a background thread, moves to the next page through the
 * router for the chosen pay method. Uninitialize clears the amount unless Next was used.
 */
using Dispatcher.Controls;
using Dispatcher.Controls.Commands;
using Dispatcher.Helpers;
using Dispatcher.Helpers.Router;
using Utilities;

namespace Dispatcher.Xaml.NCP.ViewModels
{
    public class OneServiceAmountEnterViewModel : NcpBase, IUninitializableModel
    {
        public RelayCommand NextCommand { get; }

        public OneServiceAmountEnterViewModel()
        {
            // Going through the setter copies the stored value into UserMoneyInput and raises the
            // change events; a missing or non-decimal value becomes 0.
            PayAmount = ClientService["ClientService.UserMoneyInput"] as decimal? ?? 0;
            NextCommand = new RelayCommand(o =>
            {
                UIDispatcher.ShowValidationWindow();
                ExecuteNextCommand();
            });
        }
        
        /// <summary>
        /// Both bounds are inclusive and a missing bound counts as 0: with PayMin 10 and PayMax
        /// 500, an amount of 100 passes and 501 fails.
        /// </summary>
        public bool CanValidate
        {
            get
            {
                var payAmount = PayAmount;
                return (ClientService.Service.Service.PayMin ?? 0) <= payAmount &&
                       (ClientService.Service.Service.PayMax ?? 0) >= payAmount;
            }
        }

        public decimal PayAmount
        {
            get => ClientService.UserMoneyInput ?? 0;
            set
            {
                ClientService.UserMoneyInput = value;
                // The commission sum and cash total are raised by name too, since the bound values
                // depend on the amount.
                NotifyPropertyChanged(nameof(PayAmount));
                NotifyPropertyChanged(nameof(CanValidate));
                NotifyPropertyChanged("PaySumWithCommission");
                NotifyPropertyChanged("TotalCashSum");
            }
        }
        
        public decimal PaySumWithCommission => ClientService.PaySumWithCommission;

        /// <summary>
        /// Set before navigation, so when the page is torn down Uninitialize keeps the entered
        /// amount for the next page.
        /// </summary>
        private bool _success;
        private void ExecuteNextCommand()
        {
            Run.OnBackgroundThread(() =>
            {
                _success = true;
                RouterFactory.GetRouter(ClientServiceContext.PayMethod)
                    .LoadNextPage(UIDispatcher.CurrentPage);
            });
        }

        public void Uninitialize()
        {
            if (_success)
            {
                return;
            }

            // Leaving the page any other way discards the amount.
            ClientService.UserMoneyInput = null;
        }
    }
}
