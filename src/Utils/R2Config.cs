using Launcher.Utils.Database;

namespace Launcher.Utils
{
    public static class R2Config
    {
        /// <summary>
        /// Records the version of the client installed for the client type.
        /// </summary>
        public static void SetVersion(string version, string clientType)
        {
            var command = DatabaseSettings.Query("UPDATE `config` SET `value`=@value WHERE `name`='version' AND `type`=@type");
            command.Parameters.AddWithValue("@value", version);
            command.Parameters.AddWithValue("@type", clientType);
            command.ExecuteNonQuery();
        }
    }
}
