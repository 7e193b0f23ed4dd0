/*
 * Test base: a fresh registry with the real classes on a fresh database file, the stand-ins, and
 * the log kept in memory. Tests run one at a time, since the registry is the program's one.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Interfaces;
using Interfaces.CashValidator;
using Interfaces.Device.Printer;
using log4net;
using log4net.Appender;
using log4net.Config;
using Microsoft.Data.Sqlite;
using PaymentModules;
using SettingsConfig;
using Stubs;
using Utilities;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    public abstract class KioskTestBase : IDisposable
    {
        /// <summary>
        /// Static and shared by every test, because log4net is configured once; the constructor
        /// empties it before each test.
        /// </summary>
        protected static readonly MemoryAppender Log = new MemoryAppender();
        /// <summary>
        /// GetTempFileName creates an empty file, so each test instance gets its own database path.
        /// </summary>
        private readonly string _dbPath = Path.GetTempFileName();
        protected readonly BillValidatorStub Validator = new BillValidatorStub();
        protected readonly TerminalServerStub Server = new TerminalServerStub();

        static KioskTestBase()
        {
            BasicConfigurator.Configure(LogManager.GetRepository(typeof(KioskTestBase).Assembly), Log);
        }

        /// <summary>
        /// The steps run in order: clear the registry, register the real modules, point them at
        /// this test's file, then register the stubs after the real classes.
        /// </summary>
        protected KioskTestBase()
        {
            DependencyManager.Clear();
            CommonRegistration.Register();
            PaymentModulesRegistration.Register();
            Settings.DatabasePath = _dbPath;
            DependencyManager.Register<ICashValidator>(Validator);
            DependencyManager.Register<IConnectionManager>(Server);
            // Cleared last so that messages logged during registration don't satisfy Logged.
            Log.Clear();
        }

        protected static Settings Settings => DependencyManager.Resolve<SettingsManager>().Settings;

        protected static bool Logged(string text) => Log.GetEvents().Any(e => e.RenderedMessage.Contains(text));

        protected static void AddPrinter(int paperLines = 10000) => DependencyManager.Register<IPrinter>(new PrinterStub("P", paperLines));

        /// <summary>A cassette with the given nominal and count pairs.</summary>
        protected long AddCassette(params int[] nominalsAndCounts)
        {
            // Arguments are read in pairs, so (1000, 3, 100, 5) gives two bill rows. With no
            // arguments the cassette has no bills. RETURNING yields one row holding the new id.
            var id = (long)Sql("INSERT INTO cassettes (time_inserted) VALUES ($p0) RETURNING id", DateTime.UtcNow).Single()[0];
            for (var i = 0; i < nominalsAndCounts.Length; i += 2)
                Sql("INSERT INTO cassette_bills (cassette_id, nominal, count) VALUES ($p0, $p1, $p2)", id, nominalsAndCounts[i], nominalsAndCounts[i + 1]);
            return id;
        }

        /// <summary>
        /// closed = 1 marks the payment as finished, and the id comes back from RETURNING.
        /// </summary>
        protected long AddClosedPayment(decimal amount) =>
            (long)Sql("INSERT INTO payments (service_id, amount, created, closed) VALUES (1, $p0, $p1, 1) RETURNING id", amount, DateTime.UtcNow).Single()[0];

        protected List<object[]> Sql(string sql, params object[] args)
        {
            // Resolves the database class before opening a separate connection to the same file.
            DependencyManager.Resolve<Database.KioskDatabase>();
            using var connection = new SqliteConnection("Data Source=" + _dbPath);
            connection.Open();
            using var command = new SqliteCommand(sql, connection);
            // Arguments bind positionally to $p0, $p1 and so on.
            for (var i = 0; i < args.Length; i++)
                command.Parameters.AddWithValue("$p" + i, args[i]);
            using var reader = command.ExecuteReader();
            var rows = new List<object[]>();
            while (reader.Read())
            {
                var row = new object[reader.FieldCount];
                reader.GetValues(row);
                rows.Add(row);
            }
            return rows;
        }

        public void Dispose()
        {
            // Clears pooled connections so that none holds the file open when it is deleted.
            SqliteConnection.ClearAllPools();
            File.Delete(_dbPath);
        }
    }
}
