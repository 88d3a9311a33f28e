/*
 * Code-behind for a user control whose constructor only loads its XAML markup.
 */
namespace Launcher.Controls.Pages
{
    using System.Windows.Controls;
    public partial class ClientKitContents : UserControl
    {
        public ClientKitContents()
        {
            InitializeComponent();
        }
    }
}
