namespace Launcher.Models
{
    /// <summary>
    /// One saved account. Default is "Y" for the account that the launcher signs in with, "N"
    /// for the others.
    /// </summary>
    public class AccountList
    {
        public string Login { get; set; }
        public string Token { get; set; }
        public string Default { get; set; }
    }
}
