using System;
using System.Data.SQLite;

namespace Launcher.Utils.Database
{
    /// <summary>
    /// An in-memory copy of the launcher database. Save writes the copy back.
    /// </summary>
    public class DatabaseMemory : IDisposable
    {
        private readonly SQLiteConnection _connection = new SQLiteConnection("Data Source=:memory:");

        public DatabaseMemory()
        {
            _connection.Open();
            DatabaseSettings.Connection.BackupDatabase(_connection, "main", "main", -1, null, 0);
        }

        /// <summary>
        /// A command on the copy; with read false it is run at once.
        /// </summary>
        public SQLiteCommand Query(string sql, bool read = true)
        {
            var command = new SQLiteCommand(sql, _connection);
            if (!read)
                command.ExecuteNonQuery();
            return command;
        }

        public int Count(SQLiteCommand command)
        {
            return Convert.ToInt32(command.ExecuteScalar());
        }

        public void Save()
        {
            _connection.BackupDatabase(DatabaseSettings.Connection, "main", "main", -1, null, 0);
        }

        public void Dispose()
        {
            _connection.Dispose();
        }
    }
}
