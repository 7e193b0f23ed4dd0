/*
 * Code-behind of the amount page: binds it to a new OneServiceAmountEnterViewModel.
 */
using Dispatcher.Xaml.NCP.ViewModels;

namespace Dispatcher.Xaml.NCP
{
    public partial class OneServiceAmountEnter
    {
        public OneServiceAmountEnter()
        {
            InitializeComponent();
            DataContext = new OneServiceAmountEnterViewModel();
        }
    }
}
