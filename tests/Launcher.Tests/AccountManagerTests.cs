/*
 * Checks how AccountManager saves accounts in the registry, picks the default, removes accounts
 * and uses a temporary account. The constructor, which xUnit runs before each test, deletes every
 * stored account so that each test starts with none.
 */
using System.Linq;
using Launcher.Utils;
using Xunit;

namespace Launcher.Tests
{
    public class AccountManagerTests
    {
        private readonly AccountManager _manager = new AccountManager();

        public AccountManagerTests()
        {
            TestSupport.NewLauncherFolder();
            _manager.GetAllRegistryAccounts();
            // Iterates over a copy, because removing an account also removes it from AccountList.
            foreach (var account in LauncherManager.AccountList.ToList())
                _manager.RemoveRegistryAccounts(account.Login);
        }

        [Fact]
        public void SavedAccountBecomesTheDefaultAndIsReadLowerCased()
        {
            _manager.SetRegistryAccount("Alpha", "token-a");
            _manager.SetRegistryAccount("Beta", "token-b");

            // The most recently saved account becomes the default: ordered by login, Alpha is "N"
            // and Beta is "Y".
            Assert.Equal(new[] { "N", "Y" }, LauncherManager.AccountList.OrderBy(a => a.Login).Select(a => a.Default));
            var active = _manager.GetRegistryActiveAccount();
            // The active account's login comes back lower-cased, while AccountList keeps "Alpha"
            // as it was saved.
            Assert.Equal("beta", active.Login);
            Assert.Equal("token-b", active.Token);

            _manager.SetDefaultLogin("Alpha");
            Assert.Equal("alpha", _manager.GetRegistryActiveAccount().Login);
            Assert.Single(LauncherManager.AccountList, a => a.Default == "Y");
        }

        [Fact]
        public void RemovedDefaultAccountLeavesNoActiveAccount()
        {
            _manager.SetRegistryAccount("Alpha", "token-a");
            _manager.SetRegistryAccount("Beta", "token-b");
            _manager.RemoveRegistryAccounts("Beta");

            // Removing the default does not promote the remaining account.
            Assert.Null(_manager.GetRegistryActiveAccount());
            Assert.Equal("Alpha", Assert.Single(LauncherManager.AccountList).Login);
        }

        [Fact]
        public void AnotherPcAccountIsActiveWithoutTouchingTheRegistry()
        {
            _manager.SetRegistryAccount("Alpha", "token-a");
            _manager.SetTemporaryAccount("Guest", "token-g");

            var active = _manager.GetRegistryActiveAccount();
            Assert.Equal("Guest", active.Login);
            Assert.Equal("token-g", active.Token);
            // The temporary account is active but never marked as default, and reloading the list
            // shows it was not stored.
            Assert.Equal("N", active.Default);
            _manager.GetAllRegistryAccounts();
            Assert.Equal("Alpha", Assert.Single(LauncherManager.AccountList).Login);
        }
    }
}
