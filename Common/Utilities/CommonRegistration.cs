/*
 * Registers the shared classes: the settings, and the one database under each of its interfaces,
 * made on first use from the settings' path.
 */
using Database;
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
        }
    }
}
