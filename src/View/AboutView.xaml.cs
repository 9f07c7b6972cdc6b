/*
 * Code-behind for the about view; it only loads its XAML.
 */
using System.Windows.Controls;

namespace X3000ControlCenterServer.View
{
    public partial class AboutView : UserControl
    {
        public AboutView()
        {
            InitializeComponent();
        }
    }
}
