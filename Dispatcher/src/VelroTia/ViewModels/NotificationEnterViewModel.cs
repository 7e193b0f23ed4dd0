/*
 * The address of a payment's notification: checked, then saved as a parameter of that payment
 * under the notification's type, after which the kiosk goes back to the start. The e-mail and
 * phone models differ only in the check.
 */
using System.Linq;
using Dispatcher.Controls;
using Dispatcher.Controls.Commands;
using Dispatcher.Helpers;
using Garvifen.BusinessObjects.Payments;
using Interfaces.DB;
using Utilities;

namespace Dispatcher.Xaml.VelroTia.ViewModels
{
    public abstract class NotificationEnterViewModel : PageVM
    {
        private readonly long? _payId;
        private readonly NotificationType _type;

        protected NotificationEnterViewModel(long? payId, NotificationType type)
        {
            _payId = payId;
            _type = type;
            SaveCommand = new RelayCommand(o => Save(), o => _payId > 0 && IsValid(Value ?? string.Empty));
        }

        public string Value { get; set; }

        public RelayCommand SaveCommand { get; }

        protected abstract bool IsValid(string value);

        private void Save()
        {
            DependencyManager.Resolve<IDBPaymentContext>().InsertPaymentParam(_payId.Value, _type.ToString(), Value);
            Logger.InfoFormat("Уведомление {0} по платежу #{1}: {2}", _type, _payId, Value);
            UIDispatcher.LoadStartPage();
        }
    }

    public class EmailEnterViewModel : NotificationEnterViewModel
    {
        public EmailEnterViewModel(long? payId, NotificationType type) : base(payId, type) { }

        /// <summary>Something before and after a single @.</summary>
        protected override bool IsValid(string value)
        {
            var parts = value.Split('@');
            return parts.Length == 2 && parts.All(part => part.Length > 0);
        }
    }

    public class PhoneEnterViewModel : NotificationEnterViewModel
    {
        public PhoneEnterViewModel(long? payId, NotificationType type) : base(payId, type) { }

        /// <summary>Ten to fifteen digits.</summary>
        protected override bool IsValid(string value) => value.Length >= 10 && value.Length <= 15 && value.All(char.IsDigit);
    }
}
