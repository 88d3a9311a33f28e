using System.IO;

namespace Launcher.ZIPLib
{
    /// <summary>
    /// CRC-32 of a file in the form that the launcher database keeps: lowercase hex without
    /// padding, as a zip entry's Crc is formatted.
    /// </summary>
    public class CRC32
    {
        public string Get(string path)
        {
            using (var stream = File.OpenRead(path))
            {
                return $"{new Ionic.Crc.CRC32().GetCrc32(stream):x}";
            }
        }
    }
}
