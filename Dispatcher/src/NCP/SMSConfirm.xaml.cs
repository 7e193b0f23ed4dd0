/*
 * Code-behind for the SMS confirmation page: it builds the page and binds it to a new
 * SmsConfirmViewModel, which handles entering and checking the code.
 */
using System.Windows;
using System.Windows.Controls;
using Dispatcher.Context;
using Dispatcher.Controls;
using Dispatcher.Xaml.NCP.ViewModels;

namespace Dispatcher.Xaml.NCP
{
    /// <summary>
    /// Interaction logic for SMSConfirm.xaml
    /// </summary>
    public partial class SMSConfirm
    {
        public SMSConfirm()
        {
            InitializeComponent();
            DataContext = new SmsConfirmViewModel();
        }
    }
}
