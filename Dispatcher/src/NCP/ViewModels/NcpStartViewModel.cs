/*
 * The NCP start of an SMS-confirmed payment: registers the basket's payment on the server and, on
 * success, opens the SMS code page. It runs on the router's background thread.
 */
using Dispatcher.Helpers;

namespace Dispatcher.Xaml.NCP.ViewModels
{
    public class NcpStartViewModel : NcpBase
    {
        public void Start()
        {
            StartNcp(CreateStartNcpArgs(), () => UIDispatcher.LoadPage(() => new SMSConfirm()));
        }
    }
}
