using System.Windows.Controls;

namespace X3000ControlCenterServer.View.TabViews
{
    /// <summary>
    /// Ein Tab je Kassenverzeichnis (TabViewModel.SettingsTabItems) mit Hinzufügen und Löschen eines Verzeichnisses.
    /// </summary>
    public partial class SettingsTabView : UserControl
    {
        public SettingsTabView()
        {
            InitializeComponent();
        }
    }
}
