/*
 * Where a payment goes after its amount page, by pay method: a card payment to the POS payment
 * page; an SMS-confirmed one to the NCP start, which opens the SMS code page on success.
 */
using System;
using System.Windows.Controls;
using Dispatcher.Xaml.NCP;
using Dispatcher.Xaml.NCP.ViewModels;
using Garvifen.BusinessObjects.Payments;

namespace Dispatcher.Helpers.Router
{
    public class Router
    {
        private readonly Action<Page> _loadNextPage;

        public Router(Action<Page> loadNextPage)
        {
            _loadNextPage = loadNextPage;
        }

        public void LoadNextPage(Page page) => _loadNextPage(page);
    }

    public static class RouterFactory
    {
        public static Router GetRouter(PaymentMethod payMethod)
        {
            switch (payMethod)
            {
                case PaymentMethod.Card:
                    return new Router(page => UIDispatcher.LoadPage(() => new PosPay()));
                case PaymentMethod.SmsConfirmed:
                    return new Router(page => new NcpStartViewModel().Start());
                default:
                    throw new NotSupportedException($"Способ оплаты {payMethod} не поддерживается");
            }
        }
    }
}
