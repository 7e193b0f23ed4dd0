/*
 * Example host of the device manager: registers it with the device stand-ins on ports of its own,
 * probes every device, searches and opens COM devices and the port-less readers, then prints the
 * stored ports and the event log. The POS terminal sits on a port outside the list, so its search fails.
 */
using System;
using System.IO;
using System.Linq;
using BarcodeReader;
using DeviceManager;
using Interfaces;
using Interfaces.Device.Builders;
using Interfaces.Device.CoinAcceptor;
using Interfaces.Device.Dispenser.Syncotek;
using Interfaces.Device.Readers.ETicket;
using Interfaces.Device.Readers.Nfc;
using Interfaces.PosTerminal;
using log4net;
using log4net.Config;
using Microsoft.Data.Sqlite;
using PaymentModules;
using SettingsConfig;
using Stubs;
using Utilities;

// Configures log4net's basic console output for this assembly's repository, so the modules' log
// lines are shown.
BasicConfigurator.Configure(LogManager.GetRepository(typeof(Program).Assembly));
CommonRegistration.Register();
PaymentModulesRegistration.Register();
DeviceManagerRegistration.Register();
// The COM devices answer only on their own ports: coin acceptor 3, Mindeo reader 4, Syncotek
// dispenser 5, POS terminal 9. The NFC and e-ticket readers take no port.
DependencyManager.Register<ICoinAcceptor>(new CoinAcceptorStub(3));
DependencyManager.Register<IMindeoBarcodeReader>(new MindeoReaderStub(4));
DependencyManager.Register<ISyncotekDispenser>(new DispenserStub("Syncotek", 5));
DependencyManager.Register<IPosTerminal>(new PosTerminalStub(9));
DependencyManager.Register<INfcReader>(new NfcReaderStub());
DependencyManager.Register<IETicketCardReader>(new ETicketReaderStub());
// Searches try only these four ports, so the POS terminal on port 9 is never found.
SerialPortManager.PortList = new[] { "COM3", "COM4", "COM5", "COM6" };

var dbPath = Path.Combine(Path.GetTempPath(), "kiosk-devices-example.db");
// File.Delete does not throw when the file is absent, so every run starts from a fresh database.
File.Delete(dbPath);
// The path is set before KioskDatabase is resolved, so the database works on the fresh file named
// above.
DependencyManager.Resolve<SettingsManager>().Settings.DatabasePath = dbPath;
DependencyManager.Resolve<Database.KioskDatabase>();
// The e-ticket reader search opens the reader only when these kiosk properties exist. The
// DeviceTests search test shows the same without them.
Sql("INSERT INTO kiosk_properties (key, value) VALUES ('ticket_timeout', '30'), ('serviceproviderkeyfrom', 'provider-7')");

// Every initializable part runs in ascending InitPriority order.
var parts = DependencyManager.ResolveAll<IInitializable>().OrderBy(p => p.InitPriority).ToList();
foreach (var part in parts)
    Console.WriteLine($"Probe {part.GetType().Name.Split('`')[0]} of {part.GetType().GetGenericArguments()[0].Name}: {part.Initialize()}");

var coinAcceptor = DependencyManager.Resolve<IComDeviceSearchManager<ICoinAcceptor>>();
// Search runs before GetLastPort, so the port printed is the one the search stored.
Console.WriteLine($"Coin acceptor search: {coinAcceptor.Search()}, stored port: {(coinAcceptor.GetLastPort(out var port) ? port : "none")}");
// Open takes no port; it uses the stored one, here port 3 from the search above.
Console.WriteLine($"Coin acceptor open on the stored port: {coinAcceptor.Open()}, initialized: {coinAcceptor.Device.IsInitialized}");
// Closes the device and frees its port before the other searches run.
coinAcceptor.Close();
Console.WriteLine($"Mindeo search: {DependencyManager.Resolve<IDeviceSearchManager<IMindeoBarcodeReader>>().Search()}");
// Opening the Syncotek dispenser also opens the Mindeo reader. Without the reader the dispenser is
// closed again, as SyncotekOpen_ClosesDispenserWhenReaderDoesNotOpen shows.
Console.WriteLine($"Syncotek search (opens the Mindeo reader): {DependencyManager.Resolve<IDeviceSearchManager<ISyncotekDispenser>>().Search()}");
Console.WriteLine($"POS terminal search (port 9 is not listed): {DependencyManager.Resolve<IDeviceSearchManager<IPosTerminal>>().Search()}");
Console.WriteLine($"NFC reader search: {DependencyManager.Resolve<IDeviceSearchManager<INfcReader>>().Search()}");
Console.WriteLine($"E-ticket reader search: {DependencyManager.Resolve<IDeviceSearchManager<IETicketCardReader>>().Search()}");
// Uninitialize is called on every part, which ends the polling the probe or the opens started.
parts.ForEach(p => p.Uninitialize());

Console.WriteLine("Stored ports and found devices:");
// UNION ALL stacks the two tables into one pair of columns: config key with value, then device
// type with serial.
Print("SELECT key, value FROM kiosk_config UNION ALL SELECT device_type, serial FROM kiosk_devices");
Console.WriteLine("Event log:");
// IFNULL turns a missing data value into an empty string, because GetString on a NULL column would
// throw.
Print("SELECT source, code, IFNULL(data, '') FROM event_log ORDER BY id");

void Print(string sql)
{
    // Disposing the reader also closes its connection, because of CommandBehavior.CloseConnection
    // in Sql.
    using var reader = Sql(sql);
    while (reader.Read())
        Console.WriteLine("  " + string.Join(" ", Enumerable.Range(0, reader.FieldCount).Select(reader.GetString)));
}

SqliteDataReader Sql(string sql)
{
    var connection = new SqliteConnection("Data Source=" + dbPath);
    connection.Open();
    // The connection is opened per query and lives as long as the returned reader. A caller must
    // dispose the reader, as Print does, to close it.
    return new SqliteCommand(sql, connection).ExecuteReader(System.Data.CommandBehavior.CloseConnection);
}
