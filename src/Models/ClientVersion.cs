namespace Launcher.Models
{
    /// <summary>
    /// A client version as the launcher database records it.
    /// </summary>
    public class ClientVersion
    {
        public string Original { get; set; }
    }
}
