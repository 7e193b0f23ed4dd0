/*
 * Stand-ins for the kiosk's devices, which are not rebuilt here. A COM device opens only on the port
 * it is given, and its serial comes from that port; any device opens only while Connected, so a
 * caller can unplug it. Ping answers whether the open device is still connected.
 */
using System;
using BarcodeReader;
using Interfaces.Device;
using Interfaces.Device.CoinAcceptor;
using Interfaces.Device.Dispenser.Cell;
using Interfaces.Device.Dispenser.CVD;
using Interfaces.Device.Dispenser.Syncotek;
using Interfaces.Device.Readers.ETicket;
using Interfaces.Device.Readers.Nfc;
using Interfaces.PosTerminal;

namespace Stubs
{
    public abstract class DeviceStub : IDevice, IDisposable
    {
        private readonly string _model;

        protected DeviceStub(string model)
        {
            _model = model;
        }

        public bool Connected { get; set; } = true;
        public bool IsInitialized { get; protected set; }
        public string Serial { get; protected set; }
        public string GetModel() => _model;
        public string GetSerial() => Serial;
        public void Close() => IsInitialized = false;
        public void Dispose() => Close();
    }

    public abstract class ComDeviceStub : DeviceStub
    {
        private readonly byte _port;

        protected ComDeviceStub(string model, byte port) : base(model)
        {
            _port = port;
            Serial = $"{model}-COM{port}";
        }

        public bool Open(byte comPort) => IsInitialized = Connected && comPort == _port;
    }

    public class CoinAcceptorStub : ComDeviceStub, ICoinAcceptor
    {
        public CoinAcceptorStub(byte port) : base("CoinAcceptor", port) { }
        public bool IsInhibiting => true;
        public bool Ping() => IsInitialized && Connected;
    }

    public class PosTerminalStub : ComDeviceStub, IPosTerminal
    {
        public PosTerminalStub(byte port) : base("PosTerminal", port) { }
        public bool IsBusy => false;
    }

    /// <summary>Any of the three dispensers; it polls only once open.</summary>
    public class DispenserStub : ComDeviceStub, ICVDDispenser, ICellDispenser, ISyncotekDispenser
    {
        public DispenserStub(string model, byte port) : base(model, port) { }
        public bool StartPoll() => IsInitialized;
    }

    public class MindeoReaderStub : ComDeviceStub, IMindeoBarcodeReader
    {
        public MindeoReaderStub(byte port) : base("Mindeo", port) { }
    }

    public class NfcReaderStub : DeviceStub, INfcReader
    {
        public NfcReaderStub() : base("NfcReader")
        {
            Serial = "NFC-1";
        }

        public bool Open() => IsInitialized = Connected;
    }

    /// <summary>Opens on an absolute URL with a positive timeout and a token; its serial is the URL's host and port.</summary>
    public class ETicketReaderStub : DeviceStub, IETicketCardReader
    {
        public ETicketReaderStub() : base("ETicketReader") { }

        public bool Open(string url, int timeout, string serviceProviderToken)
        {
            var valid = Uri.TryCreate(url, UriKind.Absolute, out var uri) && timeout > 0 && !string.IsNullOrEmpty(serviceProviderToken);
            Serial = valid ? uri.Authority : null;
            return IsInitialized = Connected && valid;
        }
    }
}
