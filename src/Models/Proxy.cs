/*
 * A proxy entry with a title, a host and an optional language. The constructor starts it inactive,
 * not marked as game, and with Id 0. Use sets only this entry's Active flag and touches no other
 * entry.
 */
namespace Launcher.Models
{
    public class Proxy
    {        public Proxy(string title, string host, string lang = "")
        {
            this.Title = title;
            this.Host = host;
            this.Lang = lang;
            this.Active = false;
            this.Game = false;
            this.Id = 0;
        }

        public void Use()
        {
            this.Active = true;
        }

        public int Id { get; set; }
        public string Title { get; set; }
        public string Host { get; set; }
        public string Lang { get; set; }
        public bool Active { get; set; }
        public bool Game { get; set; }
    }
}
