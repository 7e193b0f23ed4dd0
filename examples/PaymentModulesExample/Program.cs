/*
 * Example caller of the payments module: registers it with the stand-ins, fills a fresh kiosk
 * database with a cassette of bills and two closed unsent payments, then collects the cash,
 * prints and renders the receipt, shows a refusal and a remote collection.
 */
using System;
using System.IO;
using Interfaces;
using Interfaces.CashValidator;
using Interfaces.CashValidator.Enums;
using Interfaces.Device.Printer;
using Interfaces.Modules;
using log4net;
using log4net.Config;
using Microsoft.Data.Sqlite;
using PaymentModules;
using SettingsConfig;
using Stubs;
using Utilities;

BasicConfigurator.Configure(LogManager.GetRepository(typeof(Program).Assembly));
CommonRegistration.Register();
PaymentModulesRegistration.Register();
// Kept as the concrete type so the example can set CurrentState, the validator state the
// encashment reads.
var validator = new BillValidatorStub();
DependencyManager.Register<ICashValidator>(validator);
DependencyManager.Register<IPrinter>(new PrinterStub("Принтер чеков"));
// Kept as the concrete type so the payments and closed cassettes it received can be counted after
// each call.
var server = new TerminalServerStub();
DependencyManager.Register<IConnectionManager>(server);

var dbPath = Path.Combine(Path.GetTempPath(), "kiosk-example.db");
File.Delete(dbPath);
DependencyManager.Resolve<SettingsManager>().Settings.DatabasePath = dbPath;
DependencyManager.Resolve<Database.KioskDatabase>();
// Arguments come in nominal and count pairs: 3 bills of 1000 and 5 bills of 100 in one cassette.
AddCassette(1000, 3, 100, 5);
// Both rows share one UTC timestamp bound to $p0 and are inserted already closed, ready for the
// collection to send.
Sql("INSERT INTO payments (service_id, amount, commission, created, closed) VALUES (12, 3000, 30, $p0, 1), (15, 500, 0, $p0, 1)", DateTime.UtcNow);
// pay_id 1 attaches the account parameter to the payment row with id 1.
Sql("INSERT INTO payment_params (pay_id, name, value) VALUES (1, 'account', '4401-220')");

var encashment = DependencyManager.Resolve<IEncashmentManager>();
// Removed marks the validator's cassette as taken out before the collection runs.
validator.CurrentState = ValidatorState.Removed;
var result = encashment.PerformEncash(7, "Петров П.П.", "petrov", false);
Console.WriteLine($"PerformEncash: {result.Result} {result.Comment}; на сервере платежей: {server.Payments.Count}, кассет: {server.ClosedCassettes.Count}");
Console.WriteLine($"PrintEncashCheck: {encashment.PrintEncashCheck(7, "Петров П.П.", "petrov")}");
Console.WriteLine($"GetEncashCheckForEmail:\n{encashment.GetEncashCheckForEmail(1, 7, "Петров П.П.", "petrov")}");
// Runs the same collection a second time to show its result and comment with no new cassette or
// payments added.
result = encashment.PerformEncash(7, "Петров П.П.", "petrov", false);
Console.WriteLine($"PerformEncash again: {result.Result} {result.Comment}");

validator.CurrentState = ValidatorState.Ready;
// The validator reports Ready again, and a new cassette holds 10 bills of 50 for the remote
// collection.
AddCassette(50, 10);
result = encashment.PerformRemoteEncash(9);
Console.WriteLine($"PerformRemoteEncash: {result.Result} {result.Comment}; кассет на сервере: {server.ClosedCassettes.Count}");

void AddCassette(params int[] nominalsAndCounts)
{
    // The bills reference this cassette through MAX(id) below, so the cassette row has to be
    // inserted first.
    Sql("INSERT INTO cassettes (time_inserted) VALUES ($p0)", DateTime.UtcNow);
    // Steps through the pairs two at a time. An odd number of arguments makes the last nominal's
    // count index fall outside the array.
    for (var i = 0; i < nominalsAndCounts.Length; i += 2)
        Sql("INSERT INTO cassette_bills (cassette_id, nominal, count) VALUES ((SELECT MAX(id) FROM cassettes), $p0, $p1)", nominalsAndCounts[i], nominalsAndCounts[i + 1]);
}

void Sql(string sql, params object[] args)
{
    // Each statement opens and disposes its own connection, so no connection stays open between
    // the example's calls.
    using var connection = new SqliteConnection("Data Source=" + dbPath);
    connection.Open();
    using var command = new SqliteCommand(sql, connection);
    for (var i = 0; i < args.Length; i++)
        command.Parameters.AddWithValue("$p" + i, args[i]);
    command.ExecuteNonQuery();
}
