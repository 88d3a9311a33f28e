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
        /// Loads the XAML: the video card, the resolutions and the window mode of R2.cfg.
        /// </summary>
        public ClientSettings()
        {
            InitializeComponent();
        }

    }
}
