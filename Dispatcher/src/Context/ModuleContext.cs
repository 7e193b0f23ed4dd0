/*
 * The program's modules as its pages reach them, from the registry.
 */
using Interfaces;
using Interfaces.ClientService;
using Interfaces.PaymentReceiver;
using Utilities;

namespace Dispatcher.Context
{
    public static class ModuleContext
    {
        public static IConnectionManager ConnectionManager => DependencyManager.Resolve<IConnectionManager>();
        public static IPaymentsReceiver PaymentsReceiver => DependencyManager.Resolve<IPaymentsReceiver>();
        public static IClientServiceContext ClientServiceContext => DependencyManager.Resolve<IClientServiceContext>();
    }
}
