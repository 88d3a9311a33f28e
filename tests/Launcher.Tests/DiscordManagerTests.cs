/*
 * Checks that DiscordManager's launcher and in-game activities, and its Close, reach a Discord IPC
 * endpoint served by a Python stub. The stub echoes each activity as a SET_ACTIVITY line carrying
 * JSON and prints closed when the connection ends.
 */
using System;
using System.Diagnostics;
using System.Linq;
using Launcher.Utils;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Launcher.Tests
{
    public class DiscordManagerTests
    {
        private static JObject NextActivity(Process stub)
        {
            string line;
            // Skips any other lines the stub prints; each read still fails the test after 20
            // seconds of silence.
            while (!(line = TestSupport.ReadLine(stub)).StartsWith("SET_ACTIVITY "))
            {
            }
            return JObject.Parse(line.Substring("SET_ACTIVITY ".Length));
        }

        [Fact]
        public void LauncherAndGameStatesReachDiscord()
        {
            string runtimeDir = TestSupport.NewLauncherFolder();
            // This is set in the test process as well, so DiscordManager looks for the IPC socket
            // in the folder where the stub listens.
            Environment.SetEnvironmentVariable("XDG_RUNTIME_DIR", runtimeDir);
            Process stub = TestSupport.StartStub("discord_ipc.py", "", runtimeDir);
            try
            {
                DiscordManager.SetInLauncher();
                JObject activity = NextActivity(stub);
                Assert.Equal("В лаунчере", (string)activity["state"]);
                Assert.Equal("Популярный сервер R2 Online", (string)activity["details"]);
                Assert.Equal("logo", (string)activity["assets"]["large_image"]);
                Assert.Equal(new[] { "Официальный сайт", "Перейти в Discord" }, activity["buttons"].Select(button => (string)button["label"]));

                DiscordManager.SetInGame();
                Assert.Equal("В игре", (string)NextActivity(stub)["state"]);

                DiscordManager.Close();
                Assert.Equal("closed", TestSupport.ReadLine(stub));
            }
            finally
            {
                // This repeats Close so the connection is also closed when an assertion fails
                // earlier.
                DiscordManager.Close();
                TestSupport.Stop(stub);
            }
        }
    }
}
