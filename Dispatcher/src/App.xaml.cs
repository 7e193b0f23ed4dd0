/*
 * The program's start: the log, the registrations with the device and server stand-ins, the start-up
 * probe of every IInitializable, the UI context for Run, then the main window on the entry page of
 * the kiosk's service.
 */
using System.Linq;
using System.Threading;
using System.Windows;
using BarcodeReader;
using DeviceManager;
using Dispatcher.Helpers;
using Interfaces;
using Interfaces.CashValidator;
using Interfaces.Device.CoinAcceptor;
using Interfaces.Device.Dispenser.Syncotek;
using Interfaces.Device.Printer;
using Interfaces.Device.Readers.ETicket;
using Interfaces.Device.Readers.Nfc;
using Interfaces.PosTerminal;
using log4net;
using log4net.Config;
using PaymentModules;
using Stubs;
using Utilities;

namespace Dispatcher
{
    public partial class App
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            BasicConfigurator.Configure(LogManager.GetRepository(typeof(App).Assembly));
            // These registrations only store factories, and each class is built on its first
            // Resolve, so their order against the stubs below does not change what they receive.
            CommonRegistration.Register();
            PaymentModulesRegistration.Register();
            DeviceManagerRegistration.Register();

            DependencyManager.Register<IConnectionManager>(new TerminalServerStub());
            // This one is not shared: every Resolve makes a new PosPaymentStub, while the
            // instances registered around it stay single.
            DependencyManager.Register<IPosPaymentManager>(() => new PosPaymentStub(), false);
            DependencyManager.Register<ICashValidator>(new BillValidatorStub());
            DependencyManager.Register<IPrinter>(new PrinterStub("Принтер чеков"));
            DependencyManager.Register<ICoinAcceptor>(new CoinAcceptorStub(3));
            DependencyManager.Register<IPosTerminal>(new PosTerminalStub(4));
            DependencyManager.Register<IMindeoBarcodeReader>(new MindeoReaderStub(5));
            DependencyManager.Register<ISyncotekDispenser>(new DispenserStub("Syncotek", 6));
            DependencyManager.Register<INfcReader>(new NfcReaderStub());
            DependencyManager.Register<IETicketCardReader>(new ETicketReaderStub());
            // Fixes the port list, so SerialPortManager does not read the machine's ports.
            SerialPortManager.PortList = new[] { "COM3", "COM4", "COM5", "COM6" };

            // This loop must follow the stub registrations, because resolving each search manager
            // builds its builder, which resolves the devices at that moment. Managers run in
            // ascending InitPriority, and OrderBy keeps registration order on ties.
            foreach (var part in DependencyManager.ResolveAll<IInitializable>().OrderBy(p => p.InitPriority))
                part.Initialize();

            // Set after the loop, so Run.OnUiThread calls made during Initialize run inline on the
            // calling thread.
            Utilities.Run.UiContext = SynchronizationContext.Current;
            MainWindow = new MainWindow();
            MainWindow.Show();
            // Comes after Show because UIDispatcher reaches the window through
            // Application.Current.MainWindow. With UiContext set, the load is posted to the UI
            // thread rather than run at once.
            UIDispatcher.LoadStartPage();
        }
    }
}
