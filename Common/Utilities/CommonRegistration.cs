/*
 * Registers the shared classes: the settings, the one database under each of its interfaces, made
 * on first use from the settings' path, and the basket.
 */
using Database;
using Interfaces.ClientService;
using Interfaces.DB;
using SettingsConfig;

namespace Utilities
{
    public static class CommonRegistration
    {
        public static void Register()
        {
            DependencyManager.Register(() => new SettingsManager());
            DependencyManager.Register(() => new KioskDatabase(DependencyManager.Resolve<SettingsManager>().Settings.DatabasePath));
            DependencyManager.Register<IDBPaymentContext>(DependencyManager.Resolve<KioskDatabase>);
            DependencyManager.Register<IDBEventManager>(DependencyManager.Resolve<KioskDatabase>);
            DependencyManager.Register<IDBKioskDeviceManager>(DependencyManager.Resolve<KioskDatabase>);
            DependencyManager.Register<IDBSettingsConfig>(DependencyManager.Resolve<KioskDatabase>);
            DependencyManager.Register<IDBKioskData>(DependencyManager.Resolve<KioskDatabase>);
            DependencyManager.Register<IClientServiceContext>(() => new ClientServiceBasket());
            DependencyManager.Register<IClientServiceManager>(DependencyManager.Resolve<IClientServiceContext>);
        }
    }
}
