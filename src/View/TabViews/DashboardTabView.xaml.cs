using System.Windows.Controls;

namespace X3000ControlCenterServer.View.TabViews
{
    /// <summary>
    /// Ein Tab je Kassenverzeichnis (TabViewModel.DashboardTabItems).
    /// </summary>
    public partial class DashboardTabView : UserControl
    {
        public DashboardTabView()
        {
            InitializeComponent();
        }
    }
}
