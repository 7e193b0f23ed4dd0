/*
 * Code-behind of the main window: OK closes the dialog; the frame keeps no journal, since
 * UIDispatcher keeps the page history.
 */
using System.Windows;

namespace Dispatcher
{
    public partial class MainWindow
    {
        public MainWindow()
        {
            InitializeComponent();
            MainFrame.Navigated += (s, e) => MainFrame.RemoveBackEntry();
        }

        private void DialogOk_Click(object sender, RoutedEventArgs e) => Dialog.Visibility = Visibility.Collapsed;
    }
}
