/*
 * Code-behind for a settings control that loads the locking password from the global configuration
 * and forwards password changes and the unload event to a SettingsViewModel in DataContext. It
 * also enables or disables the directory controls and limits numeric text boxes to digits.
 */
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace X3000ControlCenterServer.View
{
    /// <summary>
    /// Interaktionslogik für SettingsView.xaml
    /// </summary>
    public partial class SettingsView : UserControl
    {
        public SettingsView()
        {
            InitializeComponent();
            // PasswordBox.Password cannot be data-bound, so it is set here and passed on through
            // PasswordChanged; that event can run before DataContext is set, hence the null check
            // there.
            pbLockingPassword.Password = Model.Global.ConfigurationContainer.Instance.Configuration.LockingPassword;
        }

        private void btnEditKassenverzeichnis_Click(object sender, RoutedEventArgs e)
        {
            btnSearchKassenverzeichnis.IsEnabled = true;
            btnCheckKassenverzeichnis.IsEnabled = true;
            txtBxKassenverzeichnis.IsEnabled = true;
            cbMainDirectory.IsEnabled = true;
            txtBxKassenverzeichnis.Focus();
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            btnSearchKassenverzeichnis.IsEnabled = false;
            btnCheckKassenverzeichnis.IsEnabled = false;
            txtBxKassenverzeichnis.IsEnabled = false;
            cbMainDirectory.IsEnabled = false;
        }

        private void btnWKCClientsFlyout_Click(object sender, RoutedEventArgs e)
        {
            flyOutWKCClientsSettings.IsOpen = true;
        }

        /// <summary>
        /// Matches any run of non-digit characters, so "7" is allowed while "7a" or "-" is
        /// rejected; an empty string has no match and passes.
        /// </summary>
        private static readonly Regex _regex = new Regex("[^0-9]+");

        private void numericTextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Setting Handled to true stops the typed text from reaching the box.
            e.Handled = !isTextAllowed(e.Text);
        }

        private static bool isTextAllowed(string text)
        {
            return !_regex.IsMatch(text);
        }

        private void pbLockingPassword_PasswordChanged(object sender, RoutedEventArgs e)
        {
            // The cast requires the DataContext to be a SettingsViewModel.
            if (this.DataContext != null)
            {
                ((ViewModel.SettingsViewModel)this.DataContext).LockingPassword = ((PasswordBox)sender).Password;
            }
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            if (this.DataContext != null)
            {
                ((ViewModel.SettingsViewModel)this.DataContext).SettingsWindowUnloaded();
            }
        }
    }
}
