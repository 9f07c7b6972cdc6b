using System.Windows.Controls;

namespace X3000ControlCenterServer.View.TabViews
{
    /// <summary>
    /// Ein Tab je Kassenverzeichnis (TabViewModel.ExtrasTabItems).
    /// </summary>
    public partial class ExtrasTabView : UserControl
    {
        public ExtrasTabView()
        {
            InitializeComponent();
        }
    }
}
