/*
 * A folder path paired with a mask string, both set once through the constructor.
 */
namespace Launcher.Models
{
    public class AccessRuleFolder
    {
        public string Path { get; set; }

        public string Mask { get; set; }
        public AccessRuleFolder(string path, string mask)
        {
            Path = path;
            Mask = mask;
        }
    }
}
