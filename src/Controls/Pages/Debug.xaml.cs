namespace Launcher.Controls.Pages
{
    using System.Windows.Controls;
    public partial class Debug : UserControl
    {
        /// <summary>
        /// InitializeComponent builds the page from XAML, which holds only an empty grid.
        /// </summary>
        public Debug()
        {
            InitializeComponent();
        }
    }
}
