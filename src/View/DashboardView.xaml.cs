/*
 * Code-behind for a WPF dashboard control that shows and hides buttons and panels, opens flyouts
 * and manages selection in the lbModulItems list. The constructor sets the starting state: sort
 * buttons hidden, application panel shown, and add mode for custom applications. The sort enable
 * and disable handlers swap the sort button group, and disabling also clears any list selection
 * through unselect. The edit, save, cancel and delete handlers only switch between add mode and
 * edit mode through showAddButtons and showEditButtons. State lives only in the controls'
 * Visibility and selection; the class keeps no fields.
 */
using NLog;
using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace X3000ControlCenterServer.View
{
    public partial class DashboardView : UserControl
    {
        public DashboardView()
        {
            this.InitializeComponent();

            // Sort buttons stay hidden until btnSortEnable is clicked; btnSortEnable itself keeps
            // the visibility set in XAML.
            btnSortDefault.Visibility = Visibility.Hidden;
            btnSortUp.Visibility = Visibility.Hidden;
            btnSortDown.Visibility = Visibility.Hidden;
            btnSortDisable.Visibility = Visibility.Hidden;

            // Showing the application panel matches type index 0 in cobxCustomApplicationTyp.
            stpApplication.Visibility = Visibility.Visible;
            stpService.Visibility = Visibility.Hidden;

            // Starts in add mode, the same state that showAddButtons sets.
            btnSaveCustomApplication.Visibility = Visibility.Hidden;
            btnCancelCustomApplication.Visibility = Visibility.Hidden;

        }

        private void lbModulItems_Click(object sender, RoutedEventArgs e)
        {
            // A click inside an item template has the bound item as its DataContext, and
            // ContainerFromItem maps it back to its ListBoxItem, so clicking a child control also
            // selects the row.
            var item = (e.OriginalSource as FrameworkElement).DataContext;
            var listBoxItem = this.lbModulItems.ItemContainerGenerator.ContainerFromItem(item) as ListBoxItem;
            listBoxItem.IsSelected = true;
        }

        private async void UnselectListboxItem(object sender, RoutedEventArgs e)
        {
            await unselect();
        }
        private void btnRemoveMachineName_Click(object sender, RoutedEventArgs e)
        {
            CmbBxMachineName.Text = string.Empty;
        }

        private void btnOpenClientFlyout_Click(object sender, RoutedEventArgs e)
        {
            this.flyOutMachineConfig.IsOpen = true;
        }

        private void btnMinimize_Click(object sender, RoutedEventArgs e)
        {
            Application.Current.MainWindow.WindowState = WindowState.Minimized;
        }

        private void btnConfigureModulItem_Click(object sender, RoutedEventArgs e)
        {
            this.flyOutModulConfig.IsOpen = true;
        }

        private void btnCancelConfigureModulItem_Click(object sender, RoutedEventArgs e)
        {
            this.flyOutModulConfig.IsOpen = false;
        }

        private async Task unselect()
        {
            // Awaiting a tiny thread-pool task hands control back to the dispatcher, so the
            // selection is read after the current input event has been processed.
            await Task.Factory.StartNew(() => System.Threading.Thread.Sleep(1));
            // SelectedIndex -1 means nothing is selected, so there is nothing to clear.
            if (lbModulItems.SelectedIndex == -1)
            {
                return;
            }
            // ContainerFromIndex returns null if the container has not been generated, for example
            // when virtualised out of view; the list itself then drops the selection.
            var listBoxItem = this.lbModulItems.ItemContainerGenerator.ContainerFromIndex(lbModulItems.SelectedIndex) as ListBoxItem;
            if (listBoxItem != null)
            {
                listBoxItem.IsSelected = false;
            }
            else
            {
                lbModulItems.SelectedIndex = -1;
            }
        }

        private void btnSortEnable_Click(object sender, RoutedEventArgs e)
        {
            btnSortDefault.Visibility = Visibility.Visible;
            btnSortUp.Visibility = Visibility.Visible;
            btnSortDown.Visibility = Visibility.Visible;
            btnSortEnable.Visibility = Visibility.Hidden;
            btnSortDisable.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Hides the whole sort group, shows the enable button again and then drops any selection.
        /// </summary>
        private async void btnSortDisable_Click(object sender, RoutedEventArgs e)
        {
            btnSortDefault.Visibility = Visibility.Hidden;
            btnSortUp.Visibility = Visibility.Hidden;
            btnSortDown.Visibility = Visibility.Hidden;
            btnSortDisable.Visibility = Visibility.Hidden;
            btnSortEnable.Visibility = Visibility.Visible;
            await unselect();
        }

        private void btnOpenCustomAppSettings_Click(object sender, RoutedEventArgs e)
        {
            flyOutCustomApplicationConfig.IsOpen = true;
        }

        private void cobxCustomApplicationTyp_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectionChanged can fire during InitializeComponent before the panels are created,
            // so the method returns while they are still null.
            if (stpApplication == null || stpService == null)
            {
                return;
            }

            // Indices other than 0 or 1, including -1, leave both panels as they are.
            switch (cobxCustomApplicationTyp.SelectedIndex)
            {
                case 0:
                    stpApplication.Visibility = Visibility.Visible;
                    stpService.Visibility = Visibility.Hidden;
                    break;

                case 1:
                    stpApplication.Visibility = Visibility.Hidden;
                    stpService.Visibility = Visibility.Visible;
                    break;
            }
        }

        private void btnSearchCustomApplicationFilename_Click(object sender, RoutedEventArgs e)
        {
            // The using block disposes the WinForms dialog after it closes.
            using (var ofd = new System.Windows.Forms.OpenFileDialog())
            {
                // The dialog opens in the folder of the current entry if that file exists, so
                // "D:\Tools\app.exe" gives "D:\Tools"; otherwise it opens at the drive root.
                if (!string.IsNullOrEmpty(txtbxCustomAppFileName.Text) && File.Exists(txtbxCustomAppFileName.Text))
                {
                    ofd.InitialDirectory = new FileInfo(txtbxCustomAppFileName.Text).DirectoryName;
                }
                else
                {
                    ofd.InitialDirectory = @"C:\";
                }
                ofd.Filter = "All Files |*.*";
                if (ofd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    txtbxCustomAppFileName.Text = ofd.FileName;
                    // For a picked "D:\Tools\app.exe", the name becomes "app.exe" and the working
                    // directory becomes "D:\Tools".
                    if (File.Exists(ofd.FileName))
                    {
                        txtbxCustomAppName.Text = new FileInfo(ofd.FileName).Name;
                        txtbxCustomAppWorkingDir.Text = new FileInfo(ofd.FileName).DirectoryName;
                    }
                }
            }
        }

        private void btnEditCustomApplication_Click(object sender, RoutedEventArgs e)
        {
            showEditButtons();
        }

        private void btnCancelCustomApplication_Click(object sender, RoutedEventArgs e)
        {
            showAddButtons();
        }

        private void btnSaveCustomApplication_Click(object sender, RoutedEventArgs e)
        {
            showAddButtons();
        }

        private void btnDeleteCustomApplication_Click(object sender, RoutedEventArgs e)
        {
            showAddButtons();
        }

        /// <summary>
        /// Save, cancel and delete all call this method, so each one returns the buttons to add
        /// mode without any other action here.
        /// </summary>
        private void showAddButtons()
        {
            btnAddCustomApplication.Visibility = Visibility.Visible;
            btnSaveCustomApplication.Visibility = Visibility.Hidden;
            btnCancelCustomApplication.Visibility = Visibility.Hidden;

        }

        private void showEditButtons()
        {
            btnAddCustomApplication.Visibility = Visibility.Hidden;
            btnSaveCustomApplication.Visibility = Visibility.Visible;
            btnCancelCustomApplication.Visibility = Visibility.Visible;
        }
    }
}
