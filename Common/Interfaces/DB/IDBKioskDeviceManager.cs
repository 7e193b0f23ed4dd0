/*
 * The kiosk database as the device manager sees it: the devices found, the kiosk's config
 * settings (such as each device's COM port) and its properties.
 */
using Interfaces.DB.Enums;
using Interfaces.Device;

namespace Interfaces.DB
{
    public interface IDBKioskDeviceManager
    {
        void AddToKioskDevices(DeviceType deviceType, string model, string serial, string name);
    }

    public interface IDBSettingsConfig
    {
        /// <summary>The setting's value, or null when it is not set.</summary>
        string GetConfigValue(string key);
        void AddToKioskConfigSettings(string key, string value, string description);
    }

    public interface IDBKioskData
    {
        /// <summary>The property's value, or null when it is not set.</summary>
        string GetKioskProperty(KioskPropertyKeys key);
    }
}
