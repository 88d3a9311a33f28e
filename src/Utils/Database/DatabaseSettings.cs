/*
 * Owns the launcher's SQLite connection and the queries on its tables. Connection opens
 * launcher.db in FolderLauncher, creates the schema and the default config rows when the file does
 * not exist yet, and reopens when FolderLauncher changes; Query builds every command on it. The
 * other methods read and write config values, fill the RFS buffer of archive entries that
 * CompareHash checks against the client table, and read and activate sound, interface and proxy
 * rows, keeping one active row per type.
 */
using System;
using System.Collections.ObjectModel;
using System.Data.SQLite;
using System.IO;
using Launcher.Models;
using Launcher.Models.Common;

namespace Launcher.Utils.Database
{
    /// <summary>
    /// The launcher database, launcher.db in FolderLauncher, created with its schema on first use.
    /// </summary>
    public static class DatabaseSettings
    {
        /// <summary>
        /// Runs once, and only when launcher.db is new; an existing file keeps its tables as they
        /// are. The config rows give each client type, main and pts, its folder, its channel and an
        /// empty version.
        /// </summary>
        private const string Schema = @"
            CREATE TABLE `client` (`id` INTEGER PRIMARY KEY AUTOINCREMENT, `attempt` INTEGER NOT NULL DEFAULT 0,
                `setId` INTEGER NOT NULL DEFAULT 0, `file` TEXT NOT NULL, `parent` TEXT NOT NULL DEFAULT '',
                `inRFS` TEXT NOT NULL DEFAULT 'N', `size` INTEGER NOT NULL DEFAULT 0, `originalSize` INTEGER NOT NULL DEFAULT 0,
                `downloadSize` INTEGER NOT NULL DEFAULT 0, `hash` TEXT NOT NULL DEFAULT '', `status` TEXT NOT NULL DEFAULT '',
                `needUpdate` TEXT NOT NULL DEFAULT 'Y', `needExtract` TEXT NOT NULL DEFAULT 'N');
            CREATE TABLE `config` (`name` TEXT NOT NULL, `type` TEXT NOT NULL, `value` TEXT NOT NULL DEFAULT '');
            CREATE TABLE `rfsBuffer` (`path` TEXT NOT NULL, `file` TEXT NOT NULL, `filePath` TEXT NOT NULL,
                `hash` TEXT NOT NULL, `size` INTEGER NOT NULL, `lastModified` INTEGER NOT NULL);
            CREATE TABLE `log` (`id` INTEGER PRIMARY KEY AUTOINCREMENT, `type` TEXT NOT NULL, `message` TEXT NOT NULL,
                `date` TEXT NOT NULL DEFAULT CURRENT_TIMESTAMP);
            CREATE TABLE `sets` (`id` INTEGER PRIMARY KEY, `type` TEXT NOT NULL, `name` TEXT NOT NULL, `active` TEXT NOT NULL DEFAULT 'N');
            CREATE TABLE `proxies` (`id` INTEGER PRIMARY KEY, `title` TEXT NOT NULL, `host` TEXT NOT NULL,
                `lang` TEXT NOT NULL DEFAULT '', `active` TEXT NOT NULL DEFAULT 'N');
            INSERT INTO `config` (`name`, `type`, `value`) VALUES
                ('folder', 'main', 'Client'), ('folder', 'pts', 'ClientPTS'),
                ('channel', 'main', 'game.example'), ('channel', 'pts', 'game.example'),
                ('version', 'main', ''), ('version', 'pts', '');";

        /// <summary>
        /// Together these two fields record which file is open; Connection compares _path with the
        /// current folder on each access.
        /// </summary>
        private static SQLiteConnection _connection;
        private static string _path;

        /// <summary>
        /// The open connection to launcher.db in the current FolderLauncher.
        /// </summary>
        internal static SQLiteConnection Connection
        {
            get
            {
                // The path is rebuilt on every access, so setting FolderLauncher to another folder
                // switches the database at the next query.
                string path = Path.Combine(LauncherSettings.FolderLauncher, "launcher.db");
                if (_connection == null || _path != path)
                {
                    // The previous file's connection is closed before the new one opens.
                    _connection?.Dispose();
                    // Checked before the open, because opening creates the file.
                    bool created = !File.Exists(path);
                    _connection = new SQLiteConnection($"Data Source={path}");
                    _connection.Open();
                    _path = path;
                    if (created)
                        new SQLiteCommand(Schema, _connection).ExecuteNonQuery();
                }
                return _connection;
            }
        }

        /// <summary>
        /// A command on the open connection; with read false it is run at once.
        /// </summary>
        public static SQLiteCommand Query(string sql, bool read = true)
        {
            // Each command uses Connection, so building it may open or switch the file.
            var command = new SQLiteCommand(sql, Connection);
            // With read false the statement has already run when the command is returned, so no
            // parameters can be added first; this suits only fixed SQL such as CompareHash.
            if (!read)
                command.ExecuteNonQuery();
            return command;
        }

        public static int Count(SQLiteCommand command)
        {
            return Convert.ToInt32(command.ExecuteScalar());
        }

        public static string GetConfig(string name, string type)
        {
            var command = Query("SELECT `value` FROM `config` WHERE `name`=@name AND `type`=@type");
            command.Parameters.AddWithValue("@name", name);
            command.Parameters.AddWithValue("@type", type);
            // With no matching row, ExecuteScalar gives null and Convert.ToString turns that into
            // an empty string, so a missing setting reads as "". For example, ("folder", "pts") on
            // a new database gives "ClientPTS".
            return Convert.ToString(command.ExecuteScalar());
        }

        /// <summary>
        /// The version of the pts client, which CopyClient installs as main.
        /// </summary>
        public static ClientVersion GetClientVersionSource()
        {
            // Reads the pts version, which is empty on a new database.
            return new ClientVersion { Original = GetConfig("version", "pts") };
        }

        public static void ClearRFSBuffer(string path)
        {
            // Removes the buffered entries of one archive path, so rereading that archive does not
            // leave its old entries beside the new ones.
            var command = Query("DELETE FROM `rfsBuffer` WHERE `path`=@path");
            command.Parameters.AddWithValue("@path", path);
            command.ExecuteNonQuery();
        }

        public static void AddInRFSBuffer(string path, FileBuffer buffer)
        {
            var command = Query("INSERT INTO `rfsBuffer` (`path`, `file`, `filePath`, `hash`, `size`, `lastModified`) VALUES (@path, @file, @filePath, @hash, @size, @lastModified)");
            command.Parameters.AddWithValue("@path", path);
            command.Parameters.AddWithValue("@file", buffer.File);
            command.Parameters.AddWithValue("@filePath", buffer.FilePath);
            command.Parameters.AddWithValue("@hash", buffer.Hash);
            command.Parameters.AddWithValue("@size", buffer.Size);
            command.Parameters.AddWithValue("@lastModified", buffer.LastModified);
            command.ExecuteNonQuery();
        }

        /// <summary>
        /// Each entry of a buffered archive whose hash matches the buffer no longer needs update;
        /// the other entries of those archives do.
        /// </summary>
        public static void CompareHash()
        {
            // Only client rows inside an archive (inRFS 'Y') whose parent has rows in the buffer
            // change; all other rows keep their needUpdate. For example, a row with file "a.dat",
            // hash "1f" and a buffered parent becomes 'N' if the buffer holds filePath "a.dat"
            // with hash "1f". It becomes 'Y' if the buffer holds "a.dat" only with another hash,
            // or not at all.
            Query(@"UPDATE `client` SET `needUpdate` = CASE WHEN EXISTS (
                        SELECT 1 FROM `rfsBuffer` B WHERE B.`filePath` = `client`.`file` AND B.`hash` = `client`.`hash`
                    ) THEN 'N' ELSE 'Y' END
                    WHERE `inRFS`='Y' AND `parent` IN (SELECT `path` FROM `rfsBuffer`)", false);
        }

        /// <summary>
        /// The client's sound ("sound") or interface ("ui") sets.
        /// </summary>
        public static ObservableCollection<Set> GetSets(string type)
        {
            var sets = new ObservableCollection<Set>();
            var command = Query("SELECT * FROM `sets` WHERE `type`=@type ORDER BY `id`");
            command.Parameters.AddWithValue("@type", type);
            using (var reader = command.ExecuteReader())
            {
                // Type comes from the argument, and only "Y" in the active column counts as
                // active.
                while (reader.Read())
                    sets.Add(new Set { Id = Convert.ToInt32(reader["id"]), Type = type, Name = reader["name"].ToString(), Active = reader["active"].ToString() == "Y" });
            }
            return sets;
        }

        /// <summary>
        /// Makes the set the only active one of its type.
        /// </summary>
        public static void ActivateSet(Set set)
        {
            // One statement sets every row of the type, so at most one row stays 'Y'; an id that
            // is not in that type leaves all of them 'N'.
            var command = Query("UPDATE `sets` SET `active` = CASE WHEN `id`=@id THEN 'Y' ELSE 'N' END WHERE `type`=@type");
            command.Parameters.AddWithValue("@id", set.Id);
            command.Parameters.AddWithValue("@type", set.Type);
            command.ExecuteNonQuery();
        }

        public static ObservableCollection<Proxy> GetProxies()
        {
            var proxies = new ObservableCollection<Proxy>();
            using (var reader = Query("SELECT * FROM `proxies` ORDER BY `id`").ExecuteReader())
            {
                while (reader.Read())
                    proxies.Add(new Proxy(reader["title"].ToString(), reader["host"].ToString(), reader["lang"].ToString()) { Id = Convert.ToInt32(reader["id"]), Active = reader["active"].ToString() == "Y" });
            }
            return proxies;
        }

        /// <summary>
        /// Makes the proxy the only active one.
        /// </summary>
        public static void ActivateProxy(Proxy proxy)
        {
            // Works like ActivateSet but over the whole proxies table: the given id becomes 'Y'
            // and every other row 'N'.
            var command = Query("UPDATE `proxies` SET `active` = CASE WHEN `id`=@id THEN 'Y' ELSE 'N' END");
            command.Parameters.AddWithValue("@id", proxy.Id);
            command.ExecuteNonQuery();
        }
    }
}
