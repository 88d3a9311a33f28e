/*
 * Exercises the API methods against a local Python stub that reads its accounts from a JSON file.
 * It also checks that a failed request gives null and how the proxy code is kept. ApiUrl is
 * static, so each test points it at its own port.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using Launcher.Utils;
using Launcher.Utils.API;
using Xunit;

namespace Launcher.Tests
{
    public class ApiTests
    {
        private static Dictionary<string, string> Answer(ResponseContent response)
        {
            Assert.NotNull(response);
            return LauncherSettings.ReadServerAnswer(response.Content);
        }

        private static async Task<Dictionary<string, string>> SignIn(string login, string password, string code = "")
        {
            return Answer(await Methods.UserAuth(new Dictionary<string, string> { { "userid", login }, { "passwd", password }, { "code", code } }));
        }

        [Fact]
        public async Task SignedInAccountVerifiesWithItsToken()
        {
            string folder = TestSupport.NewLauncherFolder();
            string accounts = Path.Combine(folder, "accounts.json");
            // Player signs in with a password only, while guarded also needs code 1234; Player's
            // stored token "old" is the one the sign-in is expected to replace.
            File.WriteAllText(accounts, "[{\"login\": \"Player\", \"password\": \"secret\", \"token\": \"old\"}, {\"login\": \"guarded\", \"password\": \"pw\", \"token\": \"t\", \"code\": \"1234\"}]");
            int port = TestSupport.FreePort();
            Process stub = TestSupport.StartStub("api_server.py", $"{port} \"{accounts}\"");
            try
            {
                LauncherSettings.ApiUrl = $"http://127.0.0.1:{port}/";

                // A wrong password yields exactly type "error" and message "failed"; guarded
                // without its code yields FAIL-TWO-AUTH.
                Assert.Equal(new Dictionary<string, string> { { "type", "error" }, { "message", "failed" } }, await SignIn("Player", "wrong"));
                Assert.Equal("FAIL-TWO-AUTH", (await SignIn("guarded", "pw"))["message"]);
                Dictionary<string, string> signedIn = await SignIn("Player", "secret");
                Assert.Equal("success", signedIn["type"]);
                Assert.StartsWith("TOKEN=", signedIn["message"]);
                // The new token follows the "TOKEN=" prefix of the success message.
                string token = signedIn["message"].Substring("TOKEN=".Length);

                // Verify is expected to accept the lower-cased login. With saveToken false the
                // answer is a TOKEN= message, and the replaced "old" token fails.
                Assert.Equal("success", Answer(await Methods.UserVerify("player", token, true))["message"]);
                Assert.StartsWith("TOKEN=", Answer(await Methods.UserVerify("player", token, false))["message"]);
                Assert.Equal("failed", Answer(await Methods.UserVerify("player", "old", true))["message"]);
            }
            finally
            {
                // Stops the stub even when an assertion fails.
                TestSupport.Stop(stub);
            }
        }

        [Fact]
        public async Task RequestToNoServerGivesNull()
        {
            TestSupport.NewLauncherFolder();
            LauncherSettings.ApiUrl = $"http://127.0.0.1:{TestSupport.FreePort()}/";

            // Nothing listens on the free port, so the connection fails, and Post logs the failure
            // into the test folder's database and returns null.
            Assert.Null(await Methods.UserVerify("player", "token", true));
        }

        [Fact]
        public void ProxyCodeStaysOffOnceSetToMinusOne()
        {
            Connection.SetProxyCode(3);
            Assert.Equal(3, Connection.GetProxyCode());
            // After -1, any later code is ignored.
            Connection.SetProxyCode(-1);
            Connection.SetProxyCode(5);
            Assert.Equal(-1, Connection.GetProxyCode());
        }
    }
}
