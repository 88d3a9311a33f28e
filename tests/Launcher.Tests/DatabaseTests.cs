/*
 * Tests the launcher's database layer against the launcher folder that the constructor creates for
 * each test. It covers config defaults, per-channel versions, hash comparison over buffered
 * archive entries, a memory copy that is written back on Save, row mapping, exclusive activation
 * and error logging. Rows are inserted and read back through DatabaseSettings.Query with bound
 * parameters, so the assertions check the stored state itself.
 */
using System.IO;
using System.Linq;
using Ionic.Zip;
using Launcher.Models;
using Launcher.Models.Common;
using Launcher.Utils;
using Launcher.Utils.Database;
using Launcher.ZIPLib;
using Xunit;

namespace Launcher.Tests
{
    public class DatabaseTests
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so this runs before each one and points the
        /// static LauncherSettings.FolderLauncher at a new, empty temporary folder.
        /// </summary>
        public DatabaseTests()
        {
            TestSupport.NewLauncherFolder();
        }

        private static void AddClientRow(string file, string parent, string inRFS, string hash, string needUpdate)
        {
            // Size is always 42, which ClientRowReadsIntoDBClientFile asserts; the inRFS and
            // needUpdate flags are the strings "Y" or "N".
            var command = DatabaseSettings.Query("INSERT INTO `client` (`file`, `parent`, `inRFS`, `hash`, `needUpdate`, `size`) VALUES (@file, @parent, @inRFS, @hash, @needUpdate, 42)");
            command.Parameters.AddWithValue("@file", file);
            command.Parameters.AddWithValue("@parent", parent);
            command.Parameters.AddWithValue("@inRFS", inRFS);
            command.Parameters.AddWithValue("@hash", hash);
            command.Parameters.AddWithValue("@needUpdate", needUpdate);
            command.ExecuteNonQuery();
        }

        private static string NeedUpdate(string file)
        {
            var command = DatabaseSettings.Query("SELECT `needUpdate` FROM `client` WHERE `file`=@file");
            command.Parameters.AddWithValue("@file", file);
            // ExecuteScalar yields null when no row matches, so asking for a file that was never
            // inserted throws on ToString.
            return command.ExecuteScalar().ToString();
        }

        [Fact]
        public void NewDatabaseHoldsTheClientFoldersAndRecordsVersions()
        {
            Assert.Equal("Client", DatabaseSettings.GetConfig("folder", "main"));
            Assert.Equal("ClientPTS", DatabaseSettings.GetConfig("folder", "pts"));
            Assert.Equal("", DatabaseSettings.GetConfig("folder", "beta"));

            // The version is stored per channel, so setting pts leaves the main entry empty.
            R2Config.SetVersion("2.1", "pts");
            Assert.Equal("2.1", DatabaseSettings.GetClientVersionSource().Original);
            Assert.Equal("", DatabaseSettings.GetConfig("version", "main"));
        }

        [Fact]
        public void CompareHashMarksOnlyTheEntriesOfBufferedArchives()
        {
            // The archive row itself has inRFS N and starts at Y; CompareHash leaves it at Y.
            AddClientRow("data.rfs", "", "N", "", "Y");
            AddClientRow("data.rfs/same.txt", "data.rfs", "Y", "aa", "Y");
            AddClientRow("data.rfs/changed.txt", "data.rfs", "Y", "bb", "N");
            AddClientRow("data.rfs/missing.txt", "data.rfs", "Y", "cc", "N");
            AddClientRow("other.rfs/kept.txt", "other.rfs", "Y", "dd", "N");
            // other.rfs is buffered and then cleared, so its entry keeps N even though its hash
            // would match.
            DatabaseSettings.AddInRFSBuffer("other.rfs", new FileBuffer { File = "kept.txt", FilePath = "other.rfs/kept.txt", Hash = "dd" });
            DatabaseSettings.ClearRFSBuffer("other.rfs");
            DatabaseSettings.AddInRFSBuffer("data.rfs", new FileBuffer { File = "same.txt", FilePath = "data.rfs/same.txt", Hash = "aa" });
            DatabaseSettings.AddInRFSBuffer("data.rfs", new FileBuffer { File = "changed.txt", FilePath = "data.rfs/changed.txt", Hash = "b0" });

            // Worked case for data.rfs: same.txt is buffered with aa, matching the stored aa, and
            // becomes N. changed.txt is buffered with b0 against bb and becomes Y. missing.txt has
            // no buffered entry under a buffered parent and becomes Y.
            DatabaseSettings.CompareHash();

            Assert.Equal("N", NeedUpdate("data.rfs/same.txt"));
            Assert.Equal("Y", NeedUpdate("data.rfs/changed.txt"));
            Assert.Equal("Y", NeedUpdate("data.rfs/missing.txt"));
            Assert.Equal("N", NeedUpdate("other.rfs/kept.txt"));
            Assert.Equal("Y", NeedUpdate("data.rfs"));
        }

        [Fact]
        public void MemoryCopyIsWrittenBackOnlyWhenSaved()
        {
            AddClientRow("game.exe", "", "N", "aa", "Y");
            using (var memory = new DatabaseMemory())
            {
                // The update touches only the memory copy: the count inside it sees one N row
                // while the database still reports Y.
                memory.Query("UPDATE `client` SET `needUpdate`='N' WHERE `file`='game.exe'", false);
                Assert.Equal(1, memory.Count(memory.Query("SELECT COUNT(*) FROM `client` WHERE `needUpdate`='N'")));
                Assert.Equal("Y", NeedUpdate("game.exe"));
                // Only Save writes the copy back, as the check after the using block shows.
                memory.Save();
            }
            Assert.Equal("N", NeedUpdate("game.exe"));
        }

        [Fact]
        public void ClientRowReadsIntoDBClientFile()
        {
            AddClientRow("data.rfs/a.txt", "data.rfs", "Y", "abc", "N");
            using (var reader = DatabaseSettings.Query("SELECT * FROM `client`").ExecuteReader())
            {
                Assert.True(reader.Read());
                var file = new DBClientFile(reader);
                Assert.Equal("data.rfs/a.txt", file.File);
                Assert.Equal("data.rfs", file.Parent);
                Assert.True(file.InRFS);
                Assert.False(file.NeedUpdate);
                Assert.Equal(42, file.Size);
                Assert.Equal("abc", file.Hash);
            }

            // A null reader gives a default object instead of throwing.
            var empty = new DBClientFile(null);
            Assert.Equal(0, empty.Id);
            Assert.Equal("", empty.File);
            Assert.False(empty.InRFS);
        }

        [Fact]
        public void ActivatingASetOrProxyLeavesOnlyItActive()
        {
            DatabaseSettings.Query("INSERT INTO `sets` (`id`, `type`, `name`, `active`) VALUES (1, 'sound', 'Classic', 'Y'), (2, 'sound', 'Modern', 'N'), (3, 'ui', 'Dark', 'Y')", false);
            DatabaseSettings.Query("INSERT INTO `proxies` (`id`, `title`, `host`, `active`) VALUES (1, 'Direct', '', 'Y'), (2, 'Europe', 'eu.example', 'N')", false);

            // The assertions expect index 1 to be the second inserted row: Modern for sound and
            // Europe for proxies.
            DatabaseSettings.ActivateSet(DatabaseSettings.GetSets("sound")[1]);
            DatabaseSettings.ActivateProxy(DatabaseSettings.GetProxies()[1]);

            // Activation clears only the other entries of the same type: Classic turns off, Modern
            // turns on, and the ui set Dark stays active.
            Assert.Equal(new[] { false, true }, DatabaseSettings.GetSets("sound").Select(set => set.Active));
            Assert.True(Assert.Single(DatabaseSettings.GetSets("ui")).Active);
            Assert.Equal(new[] { false, true }, DatabaseSettings.GetProxies().Select(proxy => proxy.Active));
        }

        [Fact]
        public void LoggedErrorsCarryModuleAndCode()
        {
            // The module 200 and code 010 appear joined as 200-010, together with the exception
            // text and the file name.
            DatabaseLogger.Set("exception", DatabaseLogger.ExceptionMessage(200, "010", new IOException("disk full"), "game.exe"));

            string logged = DatabaseSettings.Query("SELECT `message` FROM `log` WHERE `type`='exception'").ExecuteScalar().ToString();
            Assert.Contains("200-010", logged);
            Assert.Contains("disk full", logged);
            Assert.Contains("game.exe", logged);
            Assert.Contains("300-004", DatabaseLogger.GetMessageError(300, "004", true));
        }

        [Fact]
        public void Crc32MatchesTheZipEntryCrc()
        {
            string file = Path.Combine(LauncherSettings.FolderLauncher, "a.txt");
            System.IO.File.WriteAllText(file, "R2 client file");
            string archive = Path.Combine(LauncherSettings.FolderLauncher, "a.zip");
            using (var zip = new ZipFile())
            {
                zip.AddFile(file, "");
                zip.Save(archive);
            }

            using (var zip = ZipFile.Read(archive))
                Assert.Equal($"{zip["a.txt"].Crc:x}", new CRC32().Get(file));
        }
    }
}
