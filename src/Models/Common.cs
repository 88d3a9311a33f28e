/*
 * Plain data classes for video cards, file paths, screen resolutions, news links, client sets and
 * devices.
 */
using System.IO;

namespace Launcher.Models.Common
{
    public class Videocard
    {
        public string Name { get; set; }
        public string Code { get; set; }
    }

    public class FileData
    {
        public FileData(FileInfo file)
        {
            // Keeps only the full path, read once when the object is built.
            Path = file.FullName;
        }

        public string Path { get; }
    }

    public class Resolution
    {
        public int Width { get; set; }
        public int Height { get; set; }

        /// <summary>
        /// For example Width 1920 and Height 1080 give "1920x1080".
        /// </summary>
        public override string ToString() => $"{Width}x{Height}";
    }

    public class NewsList
    {
        public string Title { get; set; }
        public string Link { get; set; }
    }

    /// <summary>
    /// A sound or interface set of the client (type "sound" or "ui").
    /// </summary>
    public class Set
    {
        public int Id { get; set; }
        public string Type { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// GetSets sets this to true only when the row's active column is "Y".
        /// </summary>
        public bool Active { get; set; }
    }

    public class Devices
    {
        public string Name { get; set; }
    }
}
