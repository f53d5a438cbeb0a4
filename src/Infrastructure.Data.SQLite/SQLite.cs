// The app's SQLite database (MelriVikMobilePos.db3 in the app's files folder) and the log table in it.
using System.Collections.Generic;
using System.IO;
using LSRetail.Omni.Domain.DataModel.Base.Log;
using LSRetail.Omni.Domain.Services.Base.Logs;
using Microsoft.Data.Sqlite;

namespace LSRetail.Omni.Infrastructure.Data.SQLite.DB
{
    public static class SqliteHelper
    {
        /// <summary>
        /// FilesDir is the app's private folder, so the database goes away when the app is
        /// uninstalled.
        /// </summary>
        public static string DatabaseFilePath => Path.Combine(Android.App.Application.Context.FilesDir.Path, "MelriVikMobilePos.db3");

        // Unpooled, so no file stays open once a connection is closed.
        internal static SqliteConnection Open(string dbPath = "")
        {
            // An empty dbPath picks the app's database; any other value is used as the file path
            // as given.
            var connection = new SqliteConnection($"Data Source={(dbPath == "" ? DatabaseFilePath : dbPath)};Pooling=False");
            connection.Open();
            return connection;
        }
    }

    public static class DB
    {
        // Runs the CREATE statements on the database at dbPath ("" for the app's database).
        public static void CreateTables(string dbPath, string sql)
        {
            // Opens its own connection and closes it once the command has run, so the sql text can
            // hold several CREATE statements and all of them run in one ExecuteNonQuery.
            using (var connection = SqliteHelper.Open(dbPath))
            using (var command = connection.CreateCommand())
            {
                command.CommandText = sql;
                command.ExecuteNonQuery();
            }
        }
    }
}

namespace LSRetail.Omni.Infrastructure.Data.SQLite.Logs
{
    /// <summary>
    /// Each call opens its own connection and closes it before returning, so no state is kept
    /// between calls and they can be made in any order.
    /// </summary>
    public class LogRepository : ILogRepository
    {
        public void Add(Log log)
        {
            using (var connection = DB.SqliteHelper.Open())
            using (var command = connection.CreateCommand())
            {
                // ID and CREATEDATE are not written, so the table must fill them itself. Get reads
                // CREATEDATE with GetDateTime, which fails on a NULL.
                command.CommandText = "INSERT INTO LOGTABLE (LOGLEVEL, LOGTYPE, MESSAGE, STACKTRACE) VALUES ($level, $type, $message, $stacktrace)";
                command.Parameters.AddWithValue("$level", (int)log.LogLevel);
                command.Parameters.AddWithValue("$type", (int)log.LogType);
                // A null message or stack trace is sent as DBNull, so it is stored as SQL NULL and
                // Get turns it back into null.
                command.Parameters.AddWithValue("$message", (object)log.Message ?? System.DBNull.Value);
                command.Parameters.AddWithValue("$stacktrace", (object)log.Stacktrace ?? System.DBNull.Value);
                command.ExecuteNonQuery();
            }
        }

        public List<Log> Get(LogLevel level, LogType type)
        {
            var logs = new List<Log>();
            using (var connection = DB.SqliteHelper.Open())
            using (var command = connection.CreateCommand())
            {
                // The level filter compares the enums' numbers. For example, asking for
                // Information (3) returns the Information (3) and Error (4) rows. Ordering by ID
                // descending puts the newest first only while IDs grow with each insert.
                command.CommandText = "SELECT ID, LOGLEVEL, LOGTYPE, MESSAGE, STACKTRACE, CREATEDATE FROM LOGTABLE WHERE LOGTYPE = $type AND LOGLEVEL >= $level ORDER BY ID DESC";
                command.Parameters.AddWithValue("$type", (int)type);
                command.Parameters.AddWithValue("$level", (int)level);
                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // Stored level or type numbers are cast without a check, so a number that
                        // no member names still becomes an enum value.
                        logs.Add(new Log
                        {
                            Id = reader.GetInt32(0),
                            LogLevel = (LogLevel)reader.GetInt32(1),
                            LogType = (LogType)reader.GetInt32(2),
                            Message = reader.IsDBNull(3) ? null : reader.GetString(3),
                            Stacktrace = reader.IsDBNull(4) ? null : reader.GetString(4),
                            TimeStamp = reader.GetDateTime(5)
                        });
                    }
                }
            }
            return logs;
        }
    }
}
