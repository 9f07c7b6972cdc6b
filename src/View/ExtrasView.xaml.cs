/*
 * Code-behind for a WPF user control that opens and closes its autostart and reboot flyouts, keeps
 * three autostart checkboxes consistent with each other, and on load hands off to the view model's
 * command. Start-all and start-lokal exclude each other, checking either one also checks enabled,
 * and unchecking enabled clears both.
 */
using System.Windows.Controls;

namespace X3000ControlCenterServer.View
{
    public partial class ExtrasView : UserControl
    {
        public ExtrasView()
        {
            InitializeComponent();
        }
        /// <summary>
        /// DataContext must be an ExtrasViewModel (the tab item's), or this line throws on a null reference.
        /// </summary>
        private void UserControl_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            (DataContext as ViewModel.ExtrasViewModel).ExtrasWindowLoadedCmd.Execute(null);
        }
        private void btnAutostart_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            FlyOutAutostartSettings.IsOpen = true;
        }
        private void btnAutostartSettingsSave_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // The save click only closes the flyout; this handler writes no settings itself.
            FlyOutAutostartSettings.IsOpen = false;
        }
        private void cbAutostartStartAll_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            // Start-all implies autostart is enabled, so enabled is forced on and the alternative
            // start-lokal mode is cleared.
            cbAutostartEnabled.IsChecked = true;
            cbAutostartStartLokal.IsChecked = false;
        }
        private void cbAutostartEnabled_Unchecked(object sender, System.Windows.RoutedEventArgs e)
        {
            // Without autostart enabled, neither start mode may stay selected.
            cbAutostartStartAll.IsChecked = false;
            cbAutostartStartLokal.IsChecked = false;
        }
        private void cbAutostartStartLokal_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            cbAutostartEnabled.IsChecked = true;
            cbAutostartStartAll.IsChecked = false;
        }
        private void btnReboot_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            FlyOutRebootSettings.IsOpen = true;
        }
        private void btnRebootSettingsSave_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            FlyOutRebootSettings.IsOpen = false;
        }
    }
}
