using System;

namespace Launcher.Utils.Database
{
    /// <summary>
    /// Keeps the launcher's log in the database and builds the error texts, which carry the
    /// module and the code of the place that failed.
    /// </summary>
    public static class DatabaseLogger
    {
        public static void Set(string type, string message)
        {
            var command = DatabaseSettings.Query("INSERT INTO `log` (`type`, `message`) VALUES (@type, @message)");
            command.Parameters.AddWithValue("@type", type);
            command.Parameters.AddWithValue("@message", message);
            command.ExecuteNonQuery();
        }

        public static string ExceptionMessage(int module, string code, Exception exception, string extra = "")
        {
            string message = $"Ошибка {module}-{code}: {exception.GetType().Name}: {exception.Message}";
            return extra.Length > 0 ? $"{message}; {extra}" : message;
        }

        public static string GetMessageError(int module, string code, bool withText)
        {
            return withText ? $"Произошла ошибка {module}-{code}. Попробуйте еще раз или обратитесь в поддержку." : $"Ошибка {module}-{code}";
        }
    }
}
