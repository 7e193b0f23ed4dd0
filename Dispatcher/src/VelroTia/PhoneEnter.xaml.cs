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
    /// Interaction logic for PhoneEnter.xaml
    /// </summary>
    public partial class PhoneEnter : Controls.Page
    {
        public PhoneEnter()
        {
            InitializeComponent();
        }
        
        /// <summary>
        /// Same setup as the e-mail page, but with PhoneEnterViewModel and the Sms type; the model
        /// is assigned before InitializeComponent, so bindings see it at once.
        /// </summary>
        public PhoneEnter(long? payId)
        {
            InitializeOnLoad = new PhoneEnterViewModel(payId, NotificationType.Sms);
            DataContext = InitializeOnLoad;
            InitializeComponent();
        }

        /// <summary>
        /// The kiosk lock is closed from the base class's initialization hook, which runs for both
        /// constructors.
        /// </summary>
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            RequisitesValidator.CloseKioskLock();
        }
    }
}
