namespace Launcher.Controls.Pages
{
    using System.Windows;
    using System.Windows.Controls;
    public partial class Security : UserControl
    {
        /// <summary>
        /// InitializeComponent must run first, because ListBoxAccounts stays null until it has.
        /// </summary>
        public Security()
        {
            InitializeComponent();
        }
    }
}
