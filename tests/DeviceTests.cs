/*
 * Device probe, search, open and polling through the registered search managers and the device
 * stand-ins, then the rules they rest on.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using BarcodeReader;
using DeviceManager;
using DeviceManager.Builders;
using Garvifen.BusinessObjects.PR;
using Interfaces;
using Interfaces.DB;
using Interfaces.Device.Builders;
using Interfaces.Device.CoinAcceptor;
using Interfaces.Device.Dispenser.Cell;
using Interfaces.Device.Dispenser.Syncotek;
using Interfaces.Device.Readers.ETicket;
using Interfaces.Device.Readers.Nfc;
using Interfaces.Event;
using Interfaces.PaymentReceiver;
using Interfaces.PosTerminal;
using SettingsConfig;
using Stubs;
using Utilities;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Drives the device search managers and polling builders against device objects held in
    /// fields, so tests can inspect IsInitialized.
    /// </summary>
    public class DeviceTests : KioskTestBase
    {
        /// <summary>
        /// Each device answers on one port within the port list: 3, 4, 5 and 6.
        /// </summary>
        private readonly CoinAcceptorStub _coinAcceptor = new CoinAcceptorStub(3);
        private readonly MindeoReaderStub _mindeo = new MindeoReaderStub(4);
        private readonly DispenserStub _syncotek = new DispenserStub("Syncotek", 5);
        private readonly DispenserStub _cell = new DispenserStub("Cell", 6);

        public DeviceTests()
        {
            DeviceManagerRegistration.Register();
            DependencyManager.Register<ICoinAcceptor>(_coinAcceptor);
            DependencyManager.Register<IMindeoBarcodeReader>(_mindeo);
            DependencyManager.Register<ISyncotekDispenser>(_syncotek);
            DependencyManager.Register<ICellDispenser>(_cell);
            DependencyManager.Register<IPosTerminal>(new PosTerminalStub(9));
            DependencyManager.Register<INfcReader>(new NfcReaderStub());
            DependencyManager.Register<IETicketCardReader>(new ETicketReaderStub());
            // The port list and reservations are static, so every port is released here to keep
            // one test's reservations from reaching the next.
            SerialPortManager.PortList = new[] { "COM3", "COM4", "COM5", "COM6" };
            foreach (var port in SerialPortManager.PortList)
                SerialPortManager.ReleasePort(port);
        }

        /// <summary>
        /// The COM search manager registered for device type T.
        /// </summary>
        private static IComDeviceSearchManager<T> Manager<T>() => DependencyManager.Resolve<IComDeviceSearchManager<T>>();
        private static IDBSettingsConfig Config => DependencyManager.Resolve<IDBSettingsConfig>();
        /// <summary>
        /// Counts the event_log rows that carry the given code.
        /// </summary>
        private int Events(string code) => Sql("SELECT 1 FROM event_log WHERE code = $p0", code).Count;

        /// <summary>
        /// A port can be reserved only when it is free. Each reservation is released again, so the
        /// check leaves every port free.
        /// </summary>
        private static void AssertPortsFree()
        {
            foreach (var port in SerialPortManager.PortList)
            {
                Assert.True(SerialPortManager.ReservePort(port), port);
                SerialPortManager.ReleasePort(port);
            }
        }

        /// <summary>
        /// Retries up to 500 times at 10 ms, about 5 seconds, then asserts once more so a timeout
        /// fails the test.
        /// </summary>
        private static void WaitFor(Func<bool> condition)
        {
            for (var i = 0; i < 500 && !condition(); i++)
                Thread.Sleep(10);
            Assert.True(condition());
        }

        /// <summary>
        /// The kiosk properties the e-ticket reader needs to open. Without them its search fails.
        /// </summary>
        private void AddTicketProperties() =>
            Sql("INSERT INTO kiosk_properties (key, value) VALUES ('ticket_timeout', '30'), ('serviceproviderkeyfrom', 'p-7')");

        [Fact]
        public void StartupProbe_OpensAndClosesEveryEnabledDeviceOnItsStoredPort()
        {
            // Stores the correct ports for the coin acceptor, the barcode reader and the cell
            // dispenser. No port is stored for the Syncotek dispenser.
            Config.AddToKioskConfigSettings("CoinAcceptorComPort", "3", null);
            Config.AddToKioskConfigSettings("BarcodeComPort", "4", null);
            Config.AddToKioskConfigSettings("CellComPort", "6", null);
            AddTicketProperties();
            var parts = DependencyManager.ResolveAll<IInitializable>().OrderBy(p => p.InitPriority).ToList();

            var results = parts.Select(p => p.Initialize()).ToList();

            // One result per registered part in InitPriority order. The four true results match
            // the four DeviceConnected events below.
            Assert.Equal(new[] { true, false, false, false, true, false, true, true }, results);
            // The probe opens each device and closes it again, so none stays initialized.
            Assert.False(_coinAcceptor.IsInitialized || _mindeo.IsInitialized);
            Assert.Equal(4, Events("DeviceConnected"));
            parts.ForEach(p => p.Uninitialize());
        }

        [Fact]
        public void ComSearch_FindsDevice_StoresChangedPort_AndReleasesPorts()
        {
            // The stored port 5 is wrong: the coin acceptor answers only on 3.
            Config.AddToKioskConfigSettings("CoinAcceptorComPort", "5", null);
            var manager = Manager<ICoinAcceptor>();

            Assert.True(manager.Search());
            // The second search also succeeds. The single PortChanged row below shows that it
            // stored no change the second time.
            Assert.True(manager.Search());

            Assert.True(manager.GetLastPort(out var port));
            // The search replaced the stored 5 with 3, the port where the device answered.
            Assert.Equal(3, port);
            Assert.Equal("3", Assert.Single(Sql("SELECT data FROM event_log WHERE code = 'PortChanged'"))[0]);
            // The serial comes from the port the device opened on, "CoinAcceptor-COM3", and is
            // recorded once.
            Assert.Single(Sql("SELECT 1 FROM kiosk_devices WHERE device_type = 'CoinAcceptor' AND serial = 'CoinAcceptor-COM3'"));
            // A search releases every port it tried, whether it found the device or not.
            AssertPortsFree();
            // The POS terminal answers only on port 9, which is not in the list, so its search
            // fails and the ports stay free.
            Assert.False(Manager<IPosTerminal>().Search());
            AssertPortsFree();
            manager.Dispose();
        }

        [Fact]
        public void ComOpen_UsesStoredPort_ReservesItUntilClose()
        {
            var manager = Manager<IMindeoBarcodeReader>();
            // With no stored port, Open fails before any port is tried.
            Assert.False(manager.Open());
            Config.AddToKioskConfigSettings("BarcodeComPort", "4", null);

            Assert.True(manager.Open());
            Assert.True(_mindeo.IsInitialized);
            // The port stays reserved while the device is open.
            Assert.False(SerialPortManager.ReservePort("COM4"));
            // Close both closes the device and frees its port, as the next two assertions check.
            manager.Close();

            Assert.False(_mindeo.IsInitialized);
            AssertPortsFree();
        }

        [Fact]
        public void ComOpen_StoredPortNotAByte_Fails()
        {
            // 300 exceeds a byte's maximum of 255, so the stored port cannot be read and Open
            // fails.
            Config.AddToKioskConfigSettings("BarcodeComPort", "300", null);

            Assert.False(Manager<IMindeoBarcodeReader>().GetLastPort(out _));
            Assert.False(Manager<IMindeoBarcodeReader>().Open());
        }

        [Fact]
        public void AutoSearch_FindsReaders_ETicketOnlyWithKioskProperties()
        {
            var ticketReader = DependencyManager.Resolve<IDeviceSearchManager<IETicketCardReader>>();
            // The reader needs a positive timeout and a provider token, which the missing kiosk
            // properties cannot supply.
            Assert.False(ticketReader.Search());
            AddTicketProperties();

            Assert.True(ticketReader.Search());
            Assert.True(DependencyManager.Resolve<IDeviceSearchManager<INfcReader>>().Search());

            // The reader's serial is the host and port of the URL it was opened with.
            Assert.Single(Sql("SELECT 1 FROM kiosk_devices WHERE device_type = 'ETicketReader' AND serial = 'localhost:8085'"));
            Assert.Single(Sql("SELECT 1 FROM kiosk_devices WHERE device_type = 'NfcReader'"));
        }

        [Fact]
        public void SyncotekOpen_ClosesDispenserWhenReaderDoesNotOpen()
        {
            Config.AddToKioskConfigSettings("SyncotekComPort", "5", null);
            var manager = Manager<ISyncotekDispenser>();
            // Only the dispenser's port is stored. The barcode reader cannot open, so the
            // dispenser is closed again.
            Assert.False(manager.Open());
            Assert.False(_syncotek.IsInitialized);

            Config.AddToKioskConfigSettings("BarcodeComPort", "4", null);
            Assert.True(manager.Open());
            // Once the barcode port is stored, the dispenser and the reader open together.
            Assert.True(_syncotek.IsInitialized && _mindeo.IsInitialized);
        }

        [Fact]
        public void DisabledBuilder_NeverOpensItsDevice()
        {
            Config.AddToKioskConfigSettings("CellComPort", "6", null);

            // The cell dispenser has a correct stored port and answers on it, yet Open fails.
            Assert.False(Manager<ICellDispenser>().Open());
            Assert.False(_cell.IsInitialized);
        }

        [Fact]
        public async Task Polling_StartsOnOpen_AndStopsOnUninitialize()
        {
            Config.AddToKioskConfigSettings("CoinAcceptorComPort", "3", null);
            var manager = (IInitializable)Manager<ICoinAcceptor>();
            Assert.True(Manager<ICoinAcceptor>().Open());

            // Uninitialize runs in the background. WhenAny returns that task only if it finishes
            // within 5 seconds, which means the polling stopped.
            var stop = Run.OnBackgroundTask(manager.Uninitialize);

            Assert.Same(stop, await Task.WhenAny(stop, Task.Delay(TimeSpan.FromSeconds(5))));
        }

        [Fact]
        public void Polling_SetsErrorOnceOnFall_ClearsOnRecovery_SkipsBusyRounds()
        {
            var receiver = DependencyManager.Resolve<IPaymentsReceiver>();
            var builder = new CoinAcceptorBuilder(_coinAcceptor, receiver, DependencyManager.Resolve<IDBEventManager>(), DependencyManager.Resolve<SettingsManager>());
            var alive = true;
            var unplugged = false;
            var pings = 0;
            // An open device is watched too.
            _coinAcceptor.Open(3);
            // Polls every 10 ms. The callback counts pings, throws while unplugged and otherwise
            // returns alive.
            builder.StartPolling(EventSource.PRCOINACCEPTOR, PR_DEVICE_ERROR_TYPE.SALE_BILL_ACCEPTOR, TimeSpan.FromMilliseconds(10),
                () => { pings++; return unplugged ? throw new InvalidOperationException("unplugged") : alive; });

            WaitFor(() => pings > 1);
            alive = false;
            // The first failed ping records one DeviceConnectionLost event.
            WaitFor(() => Events("DeviceConnectionLost") == 1);
            var seen = pings;
            // Several more failing pings add no event; the final count of 2 confirms this.
            WaitFor(() => pings > seen + 3);
            alive = true;
            // A successful ping clears the error, and that change is logged.
            WaitFor(() => Logged("Снята ошибка SALE_BILL_ACCEPTOR"));
            unplugged = true;
            // A thrown exception counts as a lost connection again and records the second event.
            WaitFor(() => Events("DeviceConnectionLost") == 2);

            var pos = new PosBuilder(new PosTerminalStub(9), receiver, DependencyManager.Resolve<IDBEventManager>(),
                DependencyManager.Resolve<SettingsManager>(), DependencyManager.Resolve<IDBKioskDeviceManager>());
            var posPings = 0;
            pos.Device.Open(9);
            // A POS builder polls on the same receiver with its own counter. It is stopped before
            // the receiver state changes below.
            pos.StartPolling(EventSource.POSTERMINAL, PR_DEVICE_ERROR_TYPE.SALE_CARD_TERMINAL, TimeSpan.FromMilliseconds(10), () => ++posPings > 0);
            WaitFor(() => posPings > 0);
            pos.StopPolling();

            // While the receiver waits for payment, polling rounds are skipped. After 50 ms to
            // settle, the ping count must not grow over the next 100 ms.
            receiver.SetState(PrState.WaitingPayment);
            Thread.Sleep(50);
            seen = pings;
            Thread.Sleep(100);
            builder.StopPolling();

            Assert.Equal(seen, pings);
            Assert.Equal(2, Events("DeviceConnectionLost"));
            // The error was set twice, at the first fall and after the unplug. SetError logs only
            // real changes, so the repeated failures in between logged nothing.
            Assert.Equal(2, Log.GetEvents().Count(e => e.RenderedMessage == "Установлена ошибка SALE_BILL_ACCEPTOR"));
        }
    }
}
