using System.Windows.Controls;

namespace Launcher.Utils.Navigation
{
    /// <summary>
    /// Shows the launcher's pages in the main window's page host.
    /// </summary>
    public class NavigationManager : INavigationManager
    {
        private readonly ContentControl _host;

        public NavigationManager(ContentControl host)
        {
            _host = host;
        }

        public void Navigate(object page, object arg = null)
        {
            (_host.Content as INavigationAware)?.OnNavigatingFrom();
            _host.Content = page;
            (page as INavigationAware)?.OnNavigatingTo(arg);
        }
    }
}
