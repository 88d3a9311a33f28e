/*
 * Builds the main window's view model around a navigation manager for its PageHost, and forwards
 * the mouse enter and leave events of the account menu, options and news areas to view model
 * commands.
 */
using System.Windows;
using System.Windows.Input;
using Launcher.Utils.Navigation;

namespace Launcher
{
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
            // Has to follow InitializeComponent, which creates PageHost from the XAML.
            ViewModel = new ViewModels.Window(this, new NavigationManager(PageHost));
            DataContext = ViewModel;
        }

        internal ViewModels.Window ViewModel { get; }

        /// <summary>
        /// Each handler runs its command with a null parameter and never consults CanExecute.
        /// </summary>
        private void AccountMenuEnter(object sender, MouseEventArgs e) => ViewModel.HoverEnterGridAccountMenuModalWindow.Execute(null);
        private void AccountMenuLeave(object sender, MouseEventArgs e) => ViewModel.HoverLeaveGridAccountMenuModalWindow.Execute(null);
        private void OptionsEnter(object sender, MouseEventArgs e) => ViewModel.HoverEnterOptionsModalWindow.Execute(null);
        private void OptionsLeave(object sender, MouseEventArgs e) => ViewModel.HoverLeaveOptionsModalWindow.Execute(null);
        private void MoreNewsEnter(object sender, MouseEventArgs e) => ViewModel.MoreShowNewsEnter.Execute(null);
        private void MoreNewsLeave(object sender, MouseEventArgs e) => ViewModel.MoreShowNewsLeave.Execute(null);
    }
}
