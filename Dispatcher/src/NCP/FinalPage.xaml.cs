/*
 * Code-behind of the final page: lists the paid services and opens the notification pages for the
 * first service's payment, or the start.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Dispatcher.Helpers;
using Dispatcher.Xaml.VelroTia;
using Interfaces.ClientService;

namespace Dispatcher.Xaml.NCP
{
    public partial class FinalPage
    {
        private readonly long? _payId;

        public FinalPage(List<IClientService> paidServices)
        {
            InitializeComponent();
            DataContext = paidServices;
            _payId = paidServices.FirstOrDefault()?.KioskLockId;
        }

        private void Email_Click(object sender, RoutedEventArgs e) => UIDispatcher.LoadPage(() => new EmailEnter(_payId));

        private void Phone_Click(object sender, RoutedEventArgs e) => UIDispatcher.LoadPage(() => new PhoneEnter(_payId));

        private void Start_Click(object sender, RoutedEventArgs e) => UIDispatcher.LoadStartPage();
    }
}
