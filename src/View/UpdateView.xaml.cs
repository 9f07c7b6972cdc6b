/*
 * Code-behind for a WPF user control that opens an update-options flyout, lets the user pick a zip
 * file path, and runs the view model's SettingsClosedCmd once that flyout has finished closing.
 */
using System.Windows.Controls;

namespace X3000ControlCenterServer.View
{
    public partial class UpdateView : UserControl
    {
        public UpdateView()
        {
            InitializeComponent();
        }
        private void btnUpdateOption_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            FlyOutUpdateOptions.IsOpen = true;
        }
        private void btnSearchDownloadPath_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            using (System.Windows.Forms.OpenFileDialog dialog = new System.Windows.Forms.OpenFileDialog())
            {
                dialog.InitialDirectory = "C:\\";
                dialog.Filter = "zip Files (*.zip)|*.zip";
                // The path box changes only when the dialog returns OK; cancelling leaves the
                // current text as it was.
                if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    txbxDownloadPath.Text = dialog.FileName;
                }
            }
        }
        private void tgglDownload_Toggled(object sender, System.Windows.RoutedEventArgs e)
        {
            // Any toggle of the download switch, on or off, clears the chosen path.
            txbxDownloadPath.Text= string.Empty;
        }
        private void FlyOutUpdateOptions_ClosingFinished(object sender, System.Windows.RoutedEventArgs e)
        {
            (DataContext as ViewModel.UpdateViewModel).SettingsClosedCmd.Execute(null);
        }
    }
}
