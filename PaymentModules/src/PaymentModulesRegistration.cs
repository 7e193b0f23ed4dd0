/*
 * Registers the payments module's classes. The receiver takes the bill validator and the printers
 * registered by the program.
 */
using Interfaces.CashValidator;
using Interfaces.ClientService;
using Interfaces.DB;
using Interfaces.Device.Printer;
using Interfaces.Modules;
using Interfaces.PaymentReceiver;
using Interfaces.Printers;
using PaymentModules.Encashment.Factory;
using PaymentModules.Printers;
using Utilities;

namespace PaymentModules
{
    public static class PaymentModulesRegistration
    {
        public static void Register()
        {
            DependencyManager.Register<IEncashmentManager>(() => new EncashmentManager());
            // The factory runs on the first Resolve, so the one shared receiver is built with the
            // printers registered by that moment.
            DependencyManager.Register<IPaymentsReceiver>(() => new PaymentsReceiver(
                DependencyManager.Resolve<ICashValidator>(), DependencyManager.ResolveAll<IPrinter>(),
                DependencyManager.Resolve<IClientServiceContext>(), DependencyManager.Resolve<IDBPaymentContext>()));
            DependencyManager.Register<ICheckPrint>(() => new CheckPrint());
            // This one is not shared: each Resolve makes a new XmlCheckPrint, while the other four
            // registrations give one object each.
            DependencyManager.Register<IXmlCheckPrint>(() => new XmlCheckPrint(), false);
            // The factory gets the payment context that CommonRegistration maps to its single
            // KioskDatabase.
            DependencyManager.Register<IEncashmentCheckFactory>(() => new EncashmentCheckFactory(DependencyManager.Resolve<IDBPaymentContext>()));
        }
    }
}
