/*
 * The kiosk's SQLite database behind the Interfaces.DB interfaces. Its tables are made on open
 * from schema.sql; every call opens its own connection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Garvifen.BusinessObjects;
using Garvifen.BusinessObjects.Payments;
using Interfaces.DB;
using Interfaces.DB.Enums;
using Interfaces.Device;
using Interfaces.Event;
using Microsoft.Data.Sqlite;

namespace Database
{
    /// <summary>
    /// Serves all five database interfaces from one SQLite file, with no connection or state kept
    /// between calls apart from the connection string.
    /// </summary>
    public class KioskDatabase : IDBPaymentContext, IDBEventManager, IDBKioskDeviceManager, IDBSettingsConfig, IDBKioskData
    {
        /// <summary>
        /// Built once here; Run opens a new connection from it for every statement.
        /// </summary>
        private readonly string _connectionString;

        public KioskDatabase(string path)
        {
            // The path is combined with the program's folder, so a relative path such as
            // "kiosk.db" lands beside the executable, while a rooted path replaces the folder
            // entirely.
            _connectionString = new SqliteConnectionStringBuilder { DataSource = Path.Combine(AppContext.BaseDirectory, path) }.ToString();
            // The script is read from an embedded resource; if no resource has that name, the
            // stream is null and the StreamReader constructor throws.
            using var schema = new StreamReader(typeof(KioskDatabase).Assembly.GetManifestResourceStream("schema.sql"));
            // The whole script runs on every construction, so each of its statements must succeed
            // against an existing file too.
            Execute(schema.ReadToEnd());
        }

        /// <summary>
        /// Takes the highest id whether or not that cassette was removed; IFNULL makes an empty
        /// table give 0, and SQLite integers come back as Int64, hence the cast.
        /// </summary>
        public long LastOpenCassetteId => (long)Scalar("SELECT IFNULL(MAX(id), 0) FROM cassettes");

        /// <summary>
        /// Counts only removed cassettes: with ids 1 and 2 removed and 3 still in,
        /// LastOpenCassetteId is 3 and this is 2.
        /// </summary>
        public long LastCassetteId => (long)Scalar("SELECT IFNULL(MAX(id), 0) FROM cassettes WHERE time_removed IS NOT NULL");

        /// <summary>
        /// Reads the same highest-id row as LastOpenCassetteId; it is null on an empty table, and
        /// TimeRemoved and RemovedBy are left unset.
        /// </summary>
        public Cassette LastOpenCassette => Query("SELECT id, time_inserted FROM cassettes ORDER BY id DESC LIMIT 1",
            r => new Cassette { Id = r.GetInt64(0), TimeInserted = r.GetDateTime(1) }).FirstOrDefault();

        public List<CassetteBillInfo> GetCassetteBillsInfo(long cassetteId)
        {
            // Bills are summed per nominal in ascending order, so rows (100,2) and (100,3) give
            // one entry 100→5; an unknown cassette gives an empty list.
            return Query("SELECT nominal, SUM(count) FROM cassette_bills WHERE cassette_id = $p0 GROUP BY nominal ORDER BY nominal",
                r => new CassetteBillInfo { Nominal = r.GetInt32(0), Count = r.GetInt32(1) }, cassetteId);
        }

        public DateTime? GetCassetteRemovedTime(long cassetteId)
        {
            // Gives null both when the cassette is not removed and when no such id exists, since
            // FirstOrDefault of an empty list is null.
            return Query("SELECT time_removed FROM cassettes WHERE id = $p0",
                r => r.IsDBNull(0) ? (DateTime?)null : r.GetDateTime(0), cassetteId).FirstOrDefault();
        }

        /// <summary>
        /// The result is the number of rows changed.
        /// </summary>
        public int CloseAllPayments() => Execute("UPDATE payments SET closed = 1 WHERE closed = 0");

        public Payment CashPaymentToSend(string[] exceptPayIds)
        {
            // Every closed, unsent payment is loaded in id order, and the exclusion is applied in
            // memory on the id's text: with rows 5 and 7 and exceptPayIds {"5"}, payment 7 is
            // returned.
            var payment = Query("SELECT id, service_id, amount, commission, created, paid FROM payments WHERE closed = 1 AND sent = 0 ORDER BY id",
                    r => new Payment { PayID = r.GetInt64(0), ServiceId = r.GetInt64(1), Amount = r.GetDecimal(2), Commission = r.GetDecimal(3), Created = r.GetDateTime(4), Paid = r.GetBoolean(5) })
                .FirstOrDefault(p => !exceptPayIds.Contains(p.PayID.ToString()));
            // Query runs here only for its side effect: the lambda fills Params, and a repeated
            // name keeps the last row's value.
            if (payment != null)
                Query("SELECT name, value FROM payment_params WHERE pay_id = $p0",
                    r => payment.Params[r.GetString(0)] = r.IsDBNull(1) ? null : r.GetString(1), payment.PayID);
            return payment;
        }

        public void MarkPaymentAsSent(long payId) => Execute("UPDATE payments SET sent = 1 WHERE id = $p0", payId);

        public long AddPayment(long serviceId, decimal amount, decimal commission)
        {
            // RETURNING makes the new row's id the scalar result; Created is stored in UTC.
            return (long)Scalar("INSERT INTO payments (service_id, amount, commission, created) VALUES ($p0, $p1, $p2, $p3) RETURNING id",
                serviceId, amount, commission, DateTime.UtcNow);
        }

        public void SetPaymentState(long payId, bool paid, bool closed)
        {
            Execute("UPDATE payments SET paid = $p0, closed = $p1 WHERE id = $p2", paid, closed, payId);
        }

        public void InsertPaymentParam(long payId, string name, string value)
        {
            Execute("INSERT INTO payment_params (pay_id, name, value) VALUES ($p0, $p1, $p2)", payId, name, value);
        }

        public long CloseCassette(int userId, DateTime timeRemoved)
        {
            var cassetteId = LastOpenCassetteId;
            // The guard on time_removed leaves an already closed cassette unchanged; the id is
            // returned either way, and it is 0 when the table is empty.
            Execute("UPDATE cassettes SET time_removed = $p0, removed_by = $p1 WHERE id = $p2 AND time_removed IS NULL", timeRemoved, userId, cassetteId);
            return cassetteId;
        }

        public void AddToEventLog(EventSource source, EventCode code, string data = null)
        {
            // The enum names are stored as text, with the time in UTC.
            Execute("INSERT INTO event_log (time, source, code, data) VALUES ($p0, $p1, $p2, $p3)",
                DateTime.UtcNow, source.ToString(), code.ToString(), data);
        }

        public void AddToKioskDevices(DeviceType deviceType, string model, string serial, string name)
        {
            // OR REPLACE swaps out any existing row that would break a unique constraint, rather
            // than failing.
            Execute("INSERT OR REPLACE INTO kiosk_devices (device_type, model, serial, name, time_found) VALUES ($p0, $p1, $p2, $p3, $p4)",
                deviceType.ToString(), model, serial, name, DateTime.UtcNow);
        }

        /// <summary>
        /// ExecuteScalar gives null for a missing row and DBNull for a NULL value; "as string"
        /// turns both into null.
        /// </summary>
        public string GetConfigValue(string key) => Scalar("SELECT value FROM kiosk_config WHERE key = $p0", key) as string;

        public void AddToKioskConfigSettings(string key, string value, string description)
        {
            Execute("INSERT OR REPLACE INTO kiosk_config (key, value, description) VALUES ($p0, $p1, $p2)", key, value, description);
        }

        /// <summary>
        /// The key is looked up by the enum member's name, for example "ticket_timeout".
        /// </summary>
        public string GetKioskProperty(KioskPropertyKeys key) => Scalar("SELECT value FROM kiosk_properties WHERE key = $p0", key.ToString()) as string;

        private T Run<T>(string sql, Func<SqliteCommand, T> action, object[] args)
        {
            using var connection = new SqliteConnection(_connectionString);
            connection.Open();
            using var command = connection.CreateCommand();
            command.CommandText = sql;
            for (var i = 0; i < args.Length; i++)
                command.Parameters.AddWithValue("$p" + i, args[i] ?? DBNull.Value);
            // The action runs while the connection is still open, so anything it returns must
            // already be fully read.
            return action(command);
        }

        private int Execute(string sql, params object[] args) => Run(sql, c => c.ExecuteNonQuery(), args);

        private object Scalar(string sql, params object[] args) => Run(sql, c => c.ExecuteScalar(), args);

        private List<T> Query<T>(string sql, Func<SqliteDataReader, T> read, params object[] args)
        {
            return Run(sql, c =>
            {
                // All rows are copied into the list before Run disposes the connection.
                using var reader = c.ExecuteReader();
                var rows = new List<T>();
                while (reader.Read())
                    rows.Add(read(reader));
                return rows;
            }, args);
        }
    }
}
