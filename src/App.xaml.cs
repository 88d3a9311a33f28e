/*
 * Starts the launcher. It fills the shared LauncherManager state, shows the main window, reports
 * the launcher state to Discord and then checks for an active account. On exit it closes the
 * Discord connection before the application shuts down.
 */
using System.Windows;
using Launcher.Utils;
using Launcher.Utils.Database;

namespace Launcher
{
    public partial class App : Application
    {
        /// <summary>
        /// The text for a key of the language dictionary that App.xaml merges.
        /// </summary>
        public static string GetLangString(string key)
        {
            // FindResource throws when the key is absent, and the cast throws when the resource is
            // not a string.
            return (string)Current.FindResource(key);
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            LauncherManager.AccountManager = new AccountManager();
            LauncherManager.HWID = new HWID();
            // With the default ClientType "main", a new database gives "Client".
            LauncherManager.GameFolder = DatabaseSettings.GetConfig("folder", LauncherSettings.ClientType);

            var window = new MainWindow();
            MainWindow = window;
            window.Show();
            DiscordManager.SetInLauncher();
            // Runs only after the window is shown, so the account check works against a visible
            // window.
            window.ViewModel.CheckActiveAccount();
        }

        protected override void OnExit(ExitEventArgs e)
        {
            DiscordManager.Close();
            base.OnExit(e);
        }
    }
}
