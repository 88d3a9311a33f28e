namespace Launcher.Utils.Navigation
{
    public interface INavigationManager
    {
        /// <summary>
        /// Shows the page in the main window; null leaves the current page.
        /// </summary>
        void Navigate(object page, object arg = null);
    }
}
