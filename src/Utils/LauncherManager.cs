using System.Collections.ObjectModel;

namespace Launcher.Utils
{
    /// <summary>
    /// What the launcher shares between its window, pages and utilities.
    /// </summary>
    internal static class LauncherManager
    {
        public static ObservableCollection<Models.AccountList> AccountList { get; set; }
        public static AccountManager AccountManager { get; set; }
        public static Models.AccountList MasterAccount { get; set; } = new Models.AccountList();
        public static HWID HWID { get; set; }

        /// <summary>
        /// The client folder of the current client type.
        /// </summary>
        public static string GameFolder { get; set; }
    }
}
