namespace Launcher.Utils.Navigation
{
    /// <summary>
    /// A page or view model that wants to know when it is shown and left.
    /// </summary>
    public interface INavigationAware
    {
        void OnNavigatingTo(object arg);
        void OnNavigatingFrom();
    }
}
