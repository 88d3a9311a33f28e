/*
 * A plain holder for a folder's name and path.
 */
namespace Launcher.Models
{
    public class FolderModel
    {
        public string Name { get; set; }
        public string Path { get; set; }
    }
}
