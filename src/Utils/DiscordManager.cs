/*
 * Drives the Discord Rich Presence client for the launcher, tracking whether it last showed the
 * launcher or the game. Each switch between those states disposes and recreates the client before
 * publishing the new presence. ClearStatusActive only resets the tracked state, so the next switch
 * republishes even when the state is the same.
 */
using DiscordRPC;
using DiscordRPC.Logging;

namespace Launcher.Utils
{
    public static class DiscordManager
    {
        public static long APP_ID = 0;
        public static string PUBLIC_KEY = "YOUR_DISCORD_PUBLIC_KEY";
        private static string Secret = "";

        /// <summary>
        /// Null until Init runs and again after Close; SetPresence quietly does nothing while it is
        /// null.
        /// </summary>
        private static DiscordRpcClient Client = null;

        private enum DiscordStatus { NonActive, InLauncher, InGame }

        private static DiscordStatus Status = DiscordStatus.NonActive;

        /// <summary>
        /// Creates and starts a client only when none exists, logging warnings and above to the
        /// console.
        /// </summary>
        public static void Init()
        {
            if (Client == null)
            {
                Client = new DiscordRpcClient(APP_ID.ToString());

                Client.Logger = new ConsoleLogger
                {
                    Level = LogLevel.Warning
                };

                Client.OnReady += (sender, e) => {
                };

                Client.OnPresenceUpdate += (sender, e) => {
                };

                Client.Initialize();
            }
        }

        /// <summary>
        /// Skips all work while already in this state; otherwise Close then Init gives a fresh
        /// client, and Timestamps.Now in SetPresence restarts the elapsed time.
        /// </summary>
        public static void SetInLauncher()
        {
            if (Status != DiscordStatus.InLauncher)
            {
                Close();
                Init();
                SetPresence("В лаунчере");
                Status = DiscordStatus.InLauncher;
            }
        }

        public static void SetInGame()
        {
            if (Status != DiscordStatus.InGame)
            {
                Close();
                Init();
                SetPresence("В игре");
                Status = DiscordStatus.InGame;
            }
        }

        /// <summary>
        /// Each call replaces the whole presence, including its start timestamp and both link
        /// buttons.
        /// </summary>
        public static void SetPresence(string state = "")
        {
            Client?.SetPresence(new RichPresence()
            {
                Details = "Популярный сервер R2 Online",
                State = state,
                Assets = new Assets
                {
                    LargeImageKey = "logo",
                    LargeImageText = "R2 Online"
                },
                Timestamps = Timestamps.Now,
                Buttons = new Button[] {
                    new Button() { Label = "Официальный сайт", Url = $"https://site.example/" },
                    new Button() { Label = "Перейти в Discord", Url = "https://discord.gg/example" }
                }
            });
        }

        /// <summary>
        /// The client is left running; only the next SetInLauncher or SetInGame call recreates it.
        /// </summary>
        public static void ClearStatusActive()
        {
            Status = DiscordStatus.NonActive;
        }

        public static void Close()
        {
            Client?.Dispose();
            Client = null;
        }
    }
}
