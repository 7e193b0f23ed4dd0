/*
 * Page for entering an e-mail address for notifications. The constructor that takes a pay id
 * builds an EmailEnterViewModel for the Email type and sets it as both the load-time model and
 * DataContext before InitializeComponent, so bindings find it when parsed. Once the page is
 * initialized the kiosk lock is closed.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Dispatcher.Controls;
using Dispatcher.Controls.Commands;
using Dispatcher.Xaml.VelroTia.ViewModels;
using Garvifen.BusinessObjects.Payments;

namespace Dispatcher.Xaml.VelroTia
{
    /// <summary>
    /// Interaction logic for EmailEnter.xaml
    /// </summary>
    public partial class EmailEnter : Controls.Page
    {
        /// <summary>
        /// No view model or DataContext is set on this path.
        /// </summary>
        public EmailEnter()
        {
            InitializeComponent();
        }
        
        public EmailEnter(long? payId)
        {
            InitializeOnLoad =
                new EmailEnterViewModel(payId, NotificationType.Email);
            DataContext = InitializeOnLoad;
            InitializeComponent();
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            RequisitesValidator.CloseKioskLock();
        }

    }
}
