/*
 * Checks reading and writing the client's R2.cfg, and copying the pts client over main. Each test
 * works on files written into a fresh launcher folder.
 */
using System.Collections.Generic;
using System.IO;
using Launcher.Utils;
using Launcher.Utils.Database;
using Launcher.Utils.FileManager;
using Xunit;

namespace Launcher.Tests
{
    public class ClientFilesTests
    {
        /// <summary>
        /// Field initializers run for each test's own instance, so every test gets its own folder.
        /// </summary>
        private readonly string _folder = TestSupport.NewLauncherFolder();

        private string Write(string relative, string text)
        {
            string path = Path.Combine(_folder, relative);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
            return path;
        }

        [Fact]
        public void SettingsAreReadFromAndWrittenToTheClientR2Cfg()
        {
            // Lines have the form "key = value", and the blank line is part of the input.
            string config = Write(Path.Combine("Client", "R2.cfg"), "width = 1024\nheight = 768\n\nwindowmode = 1\n");

            Dictionary<string, string> settings = ClientSettings.GetSettings();
            Assert.Equal("1024", settings["width"]);
            Assert.Equal("1", settings["windowmode"]);

            settings["width"] = "1920";
            ClientSettings.SetSettings(settings);
            // Writing back keeps the order and the unchanged values, and drops the blank line.
            Assert.Equal(new[] { "width = 1920", "height = 768", "windowmode = 1" }, File.ReadAllLines(config));
        }

        [Fact]
        public void CopyClientCopiesPtsOverMainSkippingPlayerFiles()
        {
            Write(Path.Combine("ClientPTS", "R2Client.exe"), "pts");
            Write(Path.Combine("ClientPTS", "data", "map.dat"), "pts map");
            Write(Path.Combine("ClientPTS", "R2.cfg"), "width = 800");
            Write(Path.Combine("ClientPTS", "screenshot", "shot.png"), "pts shot");
            Write(Path.Combine("Client", "R2Client.exe"), "main");
            Write(Path.Combine("Client", "R2.cfg"), "width = 1920");
            // CopyClient is expected to carry this pts version over to main.
            R2Config.SetVersion("7.2", "pts");
            var actions = new List<string>();
            var fileLocal = new FileLocal();
            // Collects the action of each Communication event, in order.
            fileLocal.Communication += (sender, e) => actions.Add(e.Value.Action);

            fileLocal.CopyClient();

            Assert.Equal("pts", File.ReadAllText(Path.Combine(_folder, "Client", "R2Client.exe")));
            Assert.Equal("pts map", File.ReadAllText(Path.Combine(_folder, "Client", "data", "map.dat")));
            // The player's R2.cfg in Client survives the copy, and the pts screenshot folder is
            // not copied.
            Assert.Equal("width = 1920", File.ReadAllText(Path.Combine(_folder, "Client", "R2.cfg")));
            Assert.False(File.Exists(Path.Combine(_folder, "Client", "screenshot", "shot.png")));
            Assert.Equal("7.2", DatabaseSettings.GetConfig("version", "main"));
            // Only the last Communication action is checked: installSuccess ends the copy.
            Assert.Equal("installSuccess", actions[actions.Count - 1]);
        }
    }
}
