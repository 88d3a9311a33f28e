/*
 * Sends sign-in and token checks to the web API. Both public methods go through Post, which builds
 * a form from the parameters and posts it to ApiUrl plus the method name.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Launcher.Utils.Database;

namespace Launcher.Utils.API
{
    public class ResponseContent
    {
        public string Content { get; set; }
    }

    /// <summary>
    /// The game's web API. Each method posts a form to ApiUrl and gives the answer's text, or null
    /// when the request fails.
    /// </summary>
    public static class Methods
    {
        public static Task<ResponseContent> UserVerify(string login, string token, bool saveToken)
        {
            // saveToken travels as "Y" or "N".
            return Post("user/verify", new Dictionary<string, string>
            {
                { "login", login },
                { "token", token },
                { "saveToken", saveToken ? "Y" : "N" }
            });
        }

        /// <summary>
        /// Signs in with the form that AccountManager.GetAuthParams builds.
        /// </summary>
        public static Task<ResponseContent> UserAuth(Dictionary<string, string> parameters)
        {
            return Post("user/auth", parameters);
        }

        private static async Task<ResponseContent> Post(string method, Dictionary<string, string> parameters)
        {
            try
            {
                // A new client is made for each call, and both client and response are disposed
                // before Post returns.
                using (HttpClient client = Connection.RequestHandler())
                using (HttpResponseMessage response = await client.PostAsync(LauncherSettings.ApiUrl + method, new FormUrlEncodedContent(parameters)))
                {
                    // A status outside 2xx throws here, so the answer's body is dropped and the
                    // caller gets null, the same as for a network failure.
                    response.EnsureSuccessStatusCode();
                    return new ResponseContent { Content = await response.Content.ReadAsStringAsync() };
                }
            }
            catch (Exception e)
            {
                // Logged with module 400, code "001" and the API method name; the exception is not
                // passed on to the caller.
                DatabaseLogger.Set("exception", DatabaseLogger.ExceptionMessage(400, "001", e, method));
                return null;
            }
        }
    }
}
