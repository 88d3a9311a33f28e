using System.Windows;
using System.Windows.Controls;

namespace Launcher.Controls.Pages
{
    /// <summary>
    /// Логика взаимодействия для ClientSettings.xaml
    /// </summary>
    public partial class ClientSettings : UserControl
    {
        /// <summary>
        /// Loads the XAML, which holds only an empty grid.
        /// </summary>
        public ClientSettings()
        {
            InitializeComponent();
        }

    }
}
