/*
 * The basket's payment as the pages see it: its NCP context and pay method, and the load of a
 * service's entry page.
 */
using System;
using Dispatcher.Context;
using Dispatcher.Controls;
using Garvifen.BusinessObjects;
using Garvifen.BusinessObjects.Payments;
using Interfaces.ClientService;

namespace Dispatcher.Helpers
{
    public static class ClientServiceContext
    {
        public static INCPContext NCPContext => ModuleContext.ClientServiceContext.NCPContext;

        public static PaymentMethod PayMethod => NCPContext.PayMethod;

        public static bool IsMultiService => PageVM.ClientServiceManager.ClientServices.Count > 1;

        /// <summary>
        /// Adds the service to the basket unless it is the current item already, takes its pay
        /// method and opens its entry page.
        /// </summary>
        public static void LoadService(KioskService service, bool isCurrentItem)
        {
            if (!isCurrentItem)
                PageVM.ClientServiceManager.AddService(service);
            NCPContext.PayMethod = service.PayMethod;
            var entryPage = Type.GetType(PageVM.ClientServiceManager.CurrentItem.EntryPage);
            UIDispatcher.LoadPage(() => (System.Windows.Controls.Page)Activator.CreateInstance(entryPage));
        }
    }
}
