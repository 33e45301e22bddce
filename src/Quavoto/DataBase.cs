/*
 * Keeps recorded events in a local SQLite file until they are uploaded. Each public call takes the
 * shared lock and opens a fresh connection, making sure the events table exists. It then runs one
 * statement and disposes the connection, so no connection outlives a call. InsertEvents writes
 * rows one at a time, GetSavedEvents reads them in id order as JSON objects, and DeleteData
 * removes them all together.
 */
using Microsoft.Data.Sqlite;
using Newtonsoft.Json.Linq;
using System;
using System.IO;
using System.Windows.Forms;

namespace Quavoto
{
    /// <summary>
    /// Events waiting for upload, in a SQLite file under %APPDATA%\&lt;ProductName&gt;\. Timers call it
    /// from pool threads, so each call holds the lock.
    /// </summary>
    public static class DataBase
    {
        static readonly object dbLock = new object();

        /// <summary>
        /// Creates the folder and table on demand, so the first call on a new machine needs no
        /// setup; the caller owns and disposes the returned connection.
        /// </summary>
        static SqliteConnection Open()
        {
            string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), Application.ProductName);
            Directory.CreateDirectory(folder);
            var connection = new SqliteConnection("Data Source=" + Path.Combine(folder, "events.db"));
            connection.Open();
            // AUTOINCREMENT ids only grow, so ordering by id gives insertion order.
            Command(connection, "CREATE TABLE IF NOT EXISTS events (id INTEGER PRIMARY KEY AUTOINCREMENT, " +
                "event_name TEXT, app_name TEXT, url TEXT, event_time TEXT)").ExecuteNonQuery();
            return connection;
        }

        static SqliteCommand Command(SqliteConnection connection, string sql)
        {
            var command = connection.CreateCommand();
            command.CommandText = sql;
            return command;
        }

        public static void InsertEvents(LogEventModel logEvent)
        {
            lock (dbLock)
            using (var connection = Open())
            {
                var command = Command(connection, "INSERT INTO events (event_name, app_name, url, event_time) " +
                    "VALUES (@event_name, @app_name, @url, @event_time)");
                command.Parameters.AddWithValue("@event_name", logEvent.event_name);
                command.Parameters.AddWithValue("@app_name", logEvent.app_name);
                // A null url is passed as DBNull, so the column holds SQL NULL.
                command.Parameters.AddWithValue("@url", (object)logEvent.url ?? DBNull.Value);
                command.Parameters.AddWithValue("@event_time", logEvent.event_time);
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// The saved events, oldest first, shaped as the web API takes them.
        /// </summary>
        public static JArray GetSavedEvents()
        {
            var events = new JArray();
            lock (dbLock)
            using (var connection = Open())
            using (var reader = Command(connection, "SELECT event_name, app_name, url, event_time FROM events ORDER BY id").ExecuteReader())
            {
                while (reader.Read())
                {
                    var logEvent = new JObject();
                    // Column names become the JSON keys, so each object carries event_name,
                    // app_name, url and event_time as the model does.
                    for (int i = 0; i < reader.FieldCount; i++)
                    {
                        // GetString cannot read a NULL column, so NULL becomes a JSON null
                        // instead.
                        logEvent[reader.GetName(i)] = reader.IsDBNull(i) ? null : reader.GetString(i);
                    }
                    events.Add(logEvent);
                }
            }
            return events;
        }

        public static void DeleteData()
        {
            lock (dbLock)
            using (var connection = Open())
            {
                // Removes every row, whenever it was inserted.
                Command(connection, "DELETE FROM events").ExecuteNonQuery();
            }
        }
    }
}
