using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Reflection;
using Newtonsoft.Json;

namespace Launcher.Utils
{
    public static class LauncherSettings
    {
        /// <summary>
        /// The folder of Launcher.exe, which holds the launcher database and the client folders.
        /// </summary>
        public static string FolderLauncher { get; set; } = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

        /// <summary>
        /// "main" or "pts".
        /// </summary>
        public static string ClientType { get; set; } = "main";

        /// <summary>
        /// The game's web API, from the ApiUrl setting of App.config.
        /// </summary>
        public static string ApiUrl { get; set; } = ConfigurationManager.AppSettings["ApiUrl"] ?? "https://site.example/api/";

        /// <summary>
        /// The API answers with a JSON object of strings: type and message.
        /// </summary>
        public static Dictionary<string, string> ReadServerAnswer(string content)
        {
            return JsonConvert.DeserializeObject<Dictionary<string, string>>(content);
        }
    }
}
