/*
 * Reads and writes the game client's key = value config file R2.cfg, creating it from defaults on
 * first use. GetSettings parses the file into a dictionary and SetSettings rewrites the whole file
 * from one. IsValidSettings checks the stored videocard against the adapters reported by WMI and,
 * as a side effect, rewrites the file when the stored channel server differs from the database
 * config. The file's folder comes from DatabaseSettings for the current client type, so that
 * config must be readable before any of these calls.
 */
using Launcher.Models.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.IO;
using Launcher.Utils.Database;

namespace Launcher.Utils
{
    public static class ClientSettings
    {
        /// <summary>
        /// Lines that are empty or have no "=" are skipped. Only the text between the first and
        /// second "=" becomes the value, and a repeated key makes Add throw.
        /// </summary>
        public static Dictionary<string, string> GetSettings()
        {
            var dictSettings = new Dictionary<string, string>();

            if (!SettingExist())
            {
                CreateDefaultSetting();
            }

            string Path = GetPathSettingFile();
            using (var reader = new StreamReader(Path))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    if (line.Length == 0)
                        continue;

                    string[] split = line.Split(new string[] { "=" }, StringSplitOptions.None);
                    if (split.Length < 2)
                        continue;
                    string Key = split[0].Trim(' ');
                    string Value = split[1].Trim(' ');

                    dictSettings.Add(Key, Value);
                }
                return dictSettings;
            }
        }

        /// <summary>
        /// Overwrites the file rather than merging, so keys missing from the dictionary are lost.
        /// Trim drops the last newline before WriteLine adds one back.
        /// </summary>
        public static void SetSettings(Dictionary<string, string> properties)
        {
            string Path = GetPathSettingFile();

            string strProperties = "";

            foreach (var item in properties)
            {
                strProperties += String.Join(" = ", new string[] { item.Key, item.Value }) + Environment.NewLine;
            }

            using (var writer = new StreamWriter(Path))
            {
                writer.WriteLine(strProperties.Trim());
            }
        }

        /// <summary>
        /// Throws when the file has no "videocard" or "channelserverip" key, since both are read by
        /// indexer.
        /// </summary>
        public static bool IsValidSettings()
        {
            Dictionary<string, string> settings = GetSettings();

            bool isValidVideocard = false;
            foreach (var videoname in GetVideocards())
            {
                if (videoname.Code == settings["videocard"])
                {
                    isValidVideocard = true;
                }
            }
            SetChannel(settings);
            return isValidVideocard;
        }

        /// <summary>
        /// Compares against a fresh GetConfig lookup and saves the whole dictionary only when the
        /// channel value changed.
        /// </summary>
        private static void SetChannel(Dictionary<string, string> settings)
        {
            if (settings["channelserverip"] != DatabaseSettings.GetConfig("channel", LauncherSettings.ClientType))
            {
                settings["channelserverip"] = DatabaseSettings.GetConfig("channel", LauncherSettings.ClientType);
                SetSettings(settings);
            }
        }

        private static bool SettingExist()
        {
            return File.Exists(GetPathSettingFile());
        }

        /// <summary>
        /// Resolves the folder on each call, so every read or write reflects the current client
        /// type.
        /// </summary>
        private static string GetPathSettingFile()
        {
            string FolderClient = DatabaseSettings.GetConfig("folder", LauncherSettings.ClientType);
            return Path.Combine(LauncherSettings.FolderLauncher, FolderClient, "R2.cfg");
        }

        /// <summary>
        /// Writes one line per default entry in the same key = value form that GetSettings parses.
        /// </summary>
        private static void CreateDefaultSetting()
        {
            Dictionary<string, string> settings = GetDefaultSettings();
            string Path = GetPathSettingFile();

            using (var writer = new StreamWriter(Path))
            {
                foreach (var item in settings)
                {
                    string line = item.Key + " = " + item.Value;
                    writer.WriteLine(line);
                }
                writer.Close();
            }
        }

        private static Dictionary<string, string> GetDefaultSettings()
        {
            Dictionary<string, string> settings = new Dictionary<string, string>()
            {
                { "cdnserverip", "game.example" },
                { "cdnserverport", "81" },
                { "channelserverip", DatabaseSettings.GetConfig("channel", LauncherSettings.ClientType) },
                { "channelserverport", "11004" },
                { "bit", "32" },
                { "height", "768" },
                { "width", "1024" },
                { "glarerender", "0" },
                { "grassrenderrange", "0" },
                { "lakewater", "0" },
                { "objectload", "1" },
                { "ocean", "1" },
                { "sectorrendersize", "3" },
                { "shaderversion", "0" },
                { "shadowmap", "1" },
                { "texture", "2" },
                { "volumecloud", "0" },
                { "waterreflection", "0" },
                { "videocard", GetVideocardCode() },
				{ "id", "Rainbow" },
                { "windowmode", "1" },
                { "nation", "2" },
                { "sehserverip1", "game.example:81" },
                { "sehserverip2", "game.example:81" },
                { "secsysparam", "R2CN.ini" },
                { "supportshader", "3" },
                { "character", "0" },
                { "heightfield", "1" },
                { "object", "1" },
                { "sky", "0" },
                { "tree", "0" },
                { "treenormalmap", "0" },
                { "audio", "1" },
                { "gpuskinning", "0" }
            };
            return settings;
        }

        /// <summary>
        /// First throws when WMI reports no video controller, which makes creating the default file
        /// fail.
        /// </summary>
        private static Videocard GetFirstVideocard()
        {
            List<Videocard> videocards = GetVideocards();
            return videocards.First();
        }
        /// <summary>
        /// Code is the adapter Name with spaces turned into underscores, "Example GPU 1" becoming
        /// "Example_GPU_1", which is the form stored under "videocard".
        /// </summary>
        public static List<Videocard> GetVideocards()
        {
            List<Videocard> videocards = new List<Videocard>();
		
            using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT * FROM Win32_VideoController"))
            using (ManagementObjectCollection collection = searcher.Get())
            {
                foreach (ManagementObject obj in collection)
                {
                    string value = obj["Name"].ToString();
                    obj.Dispose();

                    videocards.Add(new Videocard 
                    {
                        Name = value, 
                        Code = value.Replace(" ", "_")
                    });
                }
            }
            return videocards;
        }
        private static string GetVideocardCode()
        {
            string value = GetFirstVideocard().Name;
            return value.Replace(" ", "_");
        }
    }
}
