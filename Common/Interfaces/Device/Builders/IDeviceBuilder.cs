/*
 * Device builders open and close one device by its own rules; search managers find a device
 * through its builder and open it again later.
 */
using System;
using Interfaces.Event;

namespace Interfaces.Device.Builders
{
    public interface IDeviceBuilder<T> : IDisposable
    {
        T Device { get; }
        bool IsEnabled { get; }
        bool IsBusy { get; }
        DeviceType DeviceType { get; }
        EventSource EventSource { get; }
        void Close();
    }

    public interface IComPortDeviceBuilder<T> : IDeviceBuilder<T>
    {
        bool Open(byte comPort);
    }

    public interface IAutoSearchDeviceBuilder<T> : IDeviceBuilder<T>
    {
        bool Open();
    }

    public interface IDeviceSearchManager<T> : IDisposable
    {
        T Device { get; }
        bool IsBusy { get; }
        bool IsInitialized { get; }
        bool Open();
        bool Search();
        void Close();
    }

    public interface IComDeviceSearchManager<T> : IDeviceSearchManager<T>
    {
        bool GetLastPort(out byte port);
    }
}
