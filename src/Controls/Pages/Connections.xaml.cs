namespace Launcher.Controls.Pages
{
    using System.Windows.Controls;
    public partial class Connections : UserControl
    {
        /// <summary>
        /// InitializeComponent loads the XAML and wires up the ClientProxyBox and FileProxyBox boxes.
        /// </summary>
        public Connections()
        {
            InitializeComponent();
        }
    }
}
