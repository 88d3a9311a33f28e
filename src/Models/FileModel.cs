/*
 * A plain holder for a file's name, path, hash, packed and unpacked sizes, and a database action
 * string.
 */
namespace Launcher.Models
{
    public class FileModel
    {
        public string Name { get; set; }
        public string Path { get; set; }
        public string Hash { get; set; }
        public long Size { get; set; }
        public long UnpackSize { get; set; }
        public string DBActionType { get; set; }
    }
}
