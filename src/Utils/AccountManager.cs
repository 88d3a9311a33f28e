/*
 * Keeps the launcher's saved logins in a per-user registry key, mirrors them into
 * LauncherManager.AccountList, and checks a stored token against the server. Each registry value
 * is named by a login and holds "token|flag", where the flag "Y" marks the one default account.
 * The write methods reload AccountList through GetAllRegistryAccounts, so the list tracks the
 * registry after each change. A login and token set through SetTemporaryAccount bypass the
 * registry entirely when the active account is asked for. FetchVerifyToken reports its outcome
 * only through the ASyncEvents callbacks, never through a return value.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Microsoft.Win32;
using System.Windows.Forms;

using Launcher.Utils;
using Launcher.Utils.API;
using Launcher.Utils.Database;
using System.Security.Cryptography;
using System.Text;
using Launcher.Utils.Navigation;

namespace Launcher.Utils
{
	internal class AccountManager
    {
        private static readonly INavigationManager _navigationManager;
        #region Propriedades
        /// <summary>
        /// Writable handle opened by the constructor and used by every registry read and write
        /// below; all stored accounts live as values directly under this one key.
        /// </summary>
        private RegistryKey DorvaBexRegistry = null;
        /// <summary>
        /// Together with _temporaryToken, switches GetRegistryActiveAccount to an in-memory
        /// account; both must be non-null for that mode to apply.
        /// </summary>
        private string _temporaryLogin = null;
        private string _temporaryToken = null;
        #endregion

        #region Constructor
        /// <summary>
        /// Starts AccountList empty, then opens the key in the 64-bit view for writing, creating it
        /// when OpenSubKey finds nothing.
        /// </summary>
        public AccountManager()
        {
            LauncherManager.AccountList = new ObservableCollection<Models.AccountList>();
            using (RegistryKey view64Key = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry64))
            {
                this.DorvaBexRegistry = view64Key.OpenSubKey("SOFTWARE\\DorvaBexModern", true) ?? view64Key.CreateSubKey("SOFTWARE\\DorvaBexModern");
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Nothing is written to the registry here; passing null for either value turns the
        /// temporary mode back off.
        /// </summary>
        public void SetTemporaryAccount(string login, string token)
        {
            _temporaryLogin = login;
            _temporaryToken = token;
        }
        /// <summary>
        /// Rewrites the entry with flag "N", then lets SetDefaultLogin promote it: with A stored as
        /// "t1|Y", storing B gives A "t1|N" and B "t2|Y". The final reload runs after
        /// SetDefaultLogin has already reloaded once.
        /// </summary>
        public void SetRegistryAccount(string login, string token)
        {
            if (GetRegistryAccounts(login).Length > 0)
                RemoveRegistryAccounts(login);

            DorvaBexRegistry.SetValue(login, $"{token}|N");
            SetDefaultLogin(login);

            GetAllRegistryAccounts();
        }

        /// <summary>
        /// Any failure, such as the value not existing, is swallowed; AccountList is not refreshed,
        /// so callers that show the list must reload it.
        /// </summary>
        public void RemoveRegistryAccounts(string Login)
        {
            try
            {
                DorvaBexRegistry.DeleteValue(Login);
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Reloads first so the loop sees the registry state, then demotes every "Y" entry and
        /// promotes the matching login. Both checks run on the same entry, so a login that is
        /// already default is written "N" and then "Y" again. The login match is case-sensitive.
        /// </summary>
        public void SetDefaultLogin(string Login)
        {
            try
            {
                GetAllRegistryAccounts();

                foreach (Models.AccountList Account in LauncherManager.AccountList)
                {
                    if (Account.Default == "Y")
                    {
                        Account.Default = "N";
                        SetRegistryDefaultLogin(Account);
                    }
                    if (Login == Account.Login)
                    {
                        Account.Default = "Y";
                        SetRegistryDefaultLogin(Account);
                    }
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(DatabaseLogger.GetMessageError(300, "003", true));
                DatabaseLogger.Set("exception", DatabaseLogger.ExceptionMessage(300, "003", e, ""));
            }
        }

        /// <summary>
        /// Writes back only this one account's value, keeping its token and replacing the flag.
        /// </summary>
        private void SetRegistryDefaultLogin(Models.AccountList Account)
        {
            DorvaBexRegistry.SetValue(Account.Login, $"{Account.Token}|{Account.Default}");
        }

        /// <summary>
        /// Swaps in a fresh collection before reading, so an empty key or an early failure leaves
        /// an empty or partial list rather than stale entries.
        /// </summary>
        public void GetAllRegistryAccounts()
        {
            try
            {
                LauncherManager.AccountList = new ObservableCollection<Models.AccountList>();

                string[] Values = DorvaBexRegistry.GetValueNames();

                if (Values.Length == 0)
                    return;

                foreach (string Login in Values)
                {
                    object RegistryValue = DorvaBexRegistry.GetValue(Login);
                    if (RegistryValue == null)
                        continue;

                    string RegistryString = RegistryValue.ToString();

                    // Only the first two parts are used: token, then flag; a value without a "|"
                    // aborts the whole reload through the catch below.
                    string[] TokenParts = RegistryString.Split('|');
                    if (TokenParts.Length < 2)
                    {
                        throw new Exception("Error struct token");
                    }
                    // Inserting at index 0 puts the accounts in the reverse order of the
                    // registry's value names.
                    LauncherManager.AccountList.Insert(0, new Models.AccountList()
                    {
                        Login = Login,
                        Token = TokenParts[0],
                        Default = TokenParts[1]
                    });
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(DatabaseLogger.GetMessageError(300, "004", true));
                DatabaseLogger.Set("exception", DatabaseLogger.ExceptionMessage(300, "004", e, ""));
            }
        }

        /// <summary>
        /// Returns an empty string, not null, when no value exists, which SetRegistryAccount tests
        /// by length.
        /// </summary>
        private string GetRegistryAccounts(string Login)
        {
            string regAccounts = "";
            object RegistryValue = DorvaBexRegistry.GetValue(Login);

            if (RegistryValue != null)
            {
                regAccounts = RegistryValue.ToString();
            }

            return regAccounts;
        }

        /// <summary>
        /// Temporary mode wins over the registry; otherwise the list is reloaded and the single "Y"
        /// entry is returned, or null when none is marked.
        /// </summary>
        public Models.AccountList GetRegistryActiveAccount()
        {
            if (OtherPCMode())
                return GetTemporaryAccount();

            GetAllRegistryAccounts();

            // Single throws when more than one entry is marked "Y", and this method does not catch
            // it.
            Models.AccountList Account = LauncherManager.AccountList.Any(x => x.Default == "Y")
                                        ? LauncherManager.AccountList.Single(x => x.Default == "Y")
                                        : null;

            // Lowercases the login on the list's own entry, so AccountList shows the changed value
            // too.
            if (Account != null)
                Account.Login = Account.Login.ToLower();

            return Account;
        }

        private bool OtherPCMode()
        {
            return _temporaryLogin != null && _temporaryToken != null;
        }

        private Models.AccountList GetTemporaryAccount()
        {
            return new Models.AccountList()
            {
                Login = _temporaryLogin ?? "",
                Token = _temporaryToken ?? "",
                Default = "N"
            };
        }

        /// <summary>
        /// Builds the login form fields; each hardware value is Base64-encoded and then passed to
        /// HWID.EncryptString with a 32-byte key taken from the SHA-256 hash of the ASCII login.
        /// </summary>
        public Dictionary<string, string> GetAuthParams(string Login, string Password, string Code = "")
        {
            HWID HWID = LauncherManager.HWID;
            
            SHA256 sha256 = SHA256.Create();
            byte[] sha256_bytes = sha256.ComputeHash(Encoding.ASCII.GetBytes(Login));
            // The same 16-byte array is handed unchanged to all five EncryptString calls.
            byte[] iv_bytes = new byte[16];

            Dictionary<string, string> Params = new Dictionary<string, string>() {
                { "userid", Login},
                { "passwd", Password},
                { "code", Code},
                { "hwid_hwid", HWID.EncryptString(HWID.Base64Encode(HWID.SimpleBuild()), sha256_bytes, iv_bytes)},
                { "hwid_bios", HWID.EncryptString(HWID.Base64Encode(HWID.BIOS), sha256_bytes, iv_bytes) },
                { "hwid_cpu", HWID.EncryptString(HWID.Base64Encode(HWID.CPU), sha256_bytes, iv_bytes) },
                { "hwid_hdd",  HWID.EncryptString(HWID.Base64Encode(HWID.HDD), sha256_bytes, iv_bytes) },
                { "hwid_scsi", HWID.EncryptString(HWID.Base64Encode(HWID.SCSI), sha256_bytes, iv_bytes) }
            };
            return Params;
        }

        /// <summary>
        /// Being async void, callers cannot await or catch from this method; every outcome,
        /// including exceptions, ends in one Events.SetParams call.
        /// </summary>
        public async void FetchVerifyToken(Models.AccountList Account, Models.ASyncEvents Events)
        {
            try
            {
                ResponseContent result = await Methods.UserVerify(Account.Login, Account.Token, Events.SaveToken);

                // A null response is turned into an exception so the catch reports its text
                // through SetParams.
                if (result == null)
                {
                    throw new Exception("Ошибка в работе интернета, попробуйте еще раз.");
                }
                
                Dictionary<string, string> answer = LauncherSettings.ReadServerAnswer(result.Content);

                if (answer["type"] == "error")
                {
                    string errorMessage = "";
                    // A "failed" answer means the stored token was refused, so the saved account
                    // is deleted and the user is asked to log in again.
                    if (answer["message"] == "failed")
                    {
                        LauncherManager.AccountManager.RemoveRegistryAccounts(Account.Login);
                        errorMessage = App.GetLangString("LTryLoginPlease");
                        Events.SetParams(false, errorMessage, "", "", "");
                        DatabaseLogger.Set("error", "Error 0xFF03: " + answer["message"] + ", " + Account.Login);
                    }
                    else if (answer["message"].Length > 0)
                    {
                        errorMessage = answer["message"] + "; ";
                        errorMessage += App.GetLangString("LTryLoginPlease");
                        Events.SetParams(false, errorMessage, "", "", "");
                        DatabaseLogger.Set("error", "Error 0xFF02: " + errorMessage + "; responseString: " + result.Content);
                    }
                    else
                    {
                        errorMessage = App.GetLangString("LErrorServerAuth") + "; ";
                        errorMessage += App.GetLangString("LTryLoginPlease");
                        Events.SetParams(false, errorMessage, "", "", "");
                        DatabaseLogger.Set("error", "Error 0xFF02: " + result.Content + "; responseString: " + errorMessage);
                    }
                }
                else
                {
                    // A two-factor failure also drops the saved account and passes the login so
                    // the caller can ask for the code.
                    if (answer["message"].Contains("FAIL-TWO-AUTH"))
                    {
                        LauncherManager.AccountManager.RemoveRegistryAccounts(Account.Login);
                        Events.SetParams(false, App.GetLangString("LFailTwoAuth"), "", "fail-two-auth", Account.Login);
                    }
                    else
                    {
                        // Only a plain "success" copies the account into MasterAccount; the TOKEN
                        // branch below does not.
                        if (answer["message"] == "success")
                        {
                            LauncherManager.MasterAccount.Login = Account.Login;
                            LauncherManager.MasterAccount.Token = Account.Token;
                            Events.SetParams(true, Account.Login, "", "", "");
                        }
                        else if (answer["message"].Contains("TOKEN="))
                        {
                            // Passes the text after the first "="; a message "TOKEN=abc" hands
                            // "abc" as the third argument.
                            Events.SetParams(true, Account.Login, answer["message"].Substring(answer["message"].IndexOf('=') + 1), "", "");
                        }
                        else
                        {
                            DatabaseLogger.Set("error", "Error API: " + result.Content);
                            MessageBox.Show(DatabaseLogger.GetMessageError(300, "008", true));
                            Events.SetParams(false, DatabaseLogger.GetMessageError(300, "008", true), "", "", "");
                        }                        
                    }
                }
            }
            catch (Exception e)
            {
                // Missing keys in the answer, network failures and the null-response case all land
                // here with the exception text.
                Events.SetParams(false, e.Message, "", "", "");
                DatabaseLogger.Set("exception", DatabaseLogger.ExceptionMessage(300, "003", e, ""));
            }
        }
        #endregion
    }
}
