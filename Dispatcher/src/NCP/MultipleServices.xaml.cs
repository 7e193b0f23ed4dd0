/*
 * Code-behind of the multiple services page: lists the basket, and Pay goes on through the router
 * of the pay method.
 */
using System.Windows;
using Dispatcher.Controls;
using Dispatcher.Helpers;
using Dispatcher.Helpers.Router;
using Utilities;

namespace Dispatcher.Xaml.NCP
{
    public partial class MultipleServices
    {
        public MultipleServices()
        {
            InitializeComponent();
            DataContext = PageVM.ClientServiceManager.ClientServices;
        }

        private void Pay_Click(object sender, RoutedEventArgs e)
        {
            Run.OnBackgroundThread(() => RouterFactory.GetRouter(ClientServiceContext.PayMethod).LoadNextPage(this));
        }
    }
}
