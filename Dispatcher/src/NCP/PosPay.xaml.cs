/*
 * Code-behind of the card payment page: a new PosPayViewModel is its model, initialized when the
 * page loads.
 */
using Dispatcher.Xaml.NCP.ViewModels;

namespace Dispatcher.Xaml.NCP
{
    public partial class PosPay
    {
        public PosPay()
        {
            InitializeOnLoad = new PosPayViewModel();
            DataContext = InitializeOnLoad;
            InitializeComponent();
        }
    }
}
