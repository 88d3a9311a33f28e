/*
 * Sign-in page that lists saved accounts, switches the default account and signs in with login,
 * password and an optional two-factor code. Navigating to the page reloads the account list.
 * Leaving it clears the password box. A successful sign-in stores the returned token through
 * AccountManager, resets the form, rebinds the list and asks the window view model to re-check the
 * active account. The server reply is parsed into a dictionary, and its "message" entry decides
 * whether the result is a token, a request for a code or an error to show.
 */
namespace Launcher.Controls.Pages
{
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;
    using Launcher.Models;
    using Launcher.Utils;
    using Launcher.Utils.API;
    using Launcher.Utils.Navigation;
    public partial class Security : UserControl, INavigationAware
    {
        public Security()
        {
            InitializeComponent();
        }

        public void OnNavigatingTo(object arg)
        {
            ShowAccounts();
        }

        public void OnNavigatingFrom()
        {
            TextPassword.Clear();
        }

        private void ShowAccounts()
        {
            // Refreshes the accounts through AccountManager before the list is rebound, so the
            // ListBox shows the current LauncherManager.AccountList.
            LauncherManager.AccountManager.GetAllRegistryAccounts();
            ListBoxAccounts.ItemsSource = LauncherManager.AccountList;
        }

        /// <summary>
        /// The chosen account becomes the default one and is checked as at the start.
        /// </summary>
        private void ListBoxAccounts_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectionChanged also fires when the selection is cleared, for example after
            // ItemsSource is replaced; the pattern check returns on a null or non-AccountList
            // item.
            if (!(ListBoxAccounts.SelectedItem is AccountList account))
                return;
            LauncherManager.AccountManager.SetDefaultLogin(account.Login);
            ((ViewModels.Window)DataContext).CheckActiveAccount();
        }

        private async void ButtonSignIn_Click(object sender, RoutedEventArgs e)
        {
            // The login is captured before the await, so the token is stored under the login that
            // was actually sent, even if the text box changes meanwhile.
            string login = TextLogin.Text;
            ResponseContent result = await Methods.UserAuth(LauncherManager.AccountManager.GetAuthParams(login, TextPassword.Password, TextCode.Text));
            // A null response is treated as a connection failure, and the form is left as it is so
            // the user can retry.
            if (result == null)
            {
                TextError.Text = "Ошибка в работе интернета, попробуйте еще раз.";
                return;
            }

            // The reply must contain a "message" key, because every branch below reads it through
            // the indexer.
            Dictionary<string, string> answer = LauncherSettings.ReadServerAnswer(result.Content);
            if (answer["message"].StartsWith("TOKEN="))
            {
                // For a message of "TOKEN=abc", the token is "abc": everything after the
                // six-character prefix.
                string token = answer["message"].Substring("TOKEN=".Length);
                // IsChecked is a bool?, so a null (indeterminate) box behaves like an unchecked
                // one and goes to SetRegistryAccount.
                if (CheckOtherPC.IsChecked == true)
                    LauncherManager.AccountManager.SetTemporaryAccount(login, token);
                else
                    LauncherManager.AccountManager.SetRegistryAccount(login, token);

                // On success the error text, the code panel and both secret fields are reset, so
                // the next sign-in starts from a clean form.
                TextError.Text = "";
                PanelCode.Visibility = Visibility.Collapsed;
                TextCode.Clear();
                TextPassword.Clear();
                ShowAccounts();
                ((ViewModels.Window)DataContext).CheckActiveAccount();
            }
            else if (answer["message"] == "FAIL-TWO-AUTH")
            {
                // The code panel is shown so that the next click sends TextCode along with the
                // same login and password.
                PanelCode.Visibility = Visibility.Visible;
                TextError.Text = App.GetLangString("LFailTwoAuth");
            }
            else
            {
                // Any other message is shown to the user word for word.
                TextError.Text = answer["message"];
            }
        }
    }
}
