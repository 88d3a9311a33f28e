namespace Launcher.Controls.Pages
{
    using System.Windows.Controls;
    public partial class Debug : UserControl
    {
        /// <summary>
        /// InitializeComponent builds the page from XAML: the launcher log and the device list.
        /// </summary>
        public Debug()
        {
            InitializeComponent();
        }
    }
}
