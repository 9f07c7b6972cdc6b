/*
 * Sizes the window to fit the screen's work area, then builds a MainViewModel from the
 * command-line arguments and this window, and makes it the data context. The constructor wires
 * Loaded, Closing and two private events to view-model handlers. Other code raises those events
 * through the public On methods. Further public methods show or hide the update button and switch
 * the lock item's icon and label. Item clicks close the pane and change the shown content, and
 * minimizing hides the window.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using MahApps.Metro.Controls;
using MahApps.Metro.IconPacks;
using NLog;
using X3000ControlCenterServer.Model.EventArgs;
using X3000ControlCenterServer.Model.Enum;

namespace X3000ControlCenterServer
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : MetroWindow
    {
        private static Logger logger = LogManager.GetLogger("ControlCenterLogger");

        /// <summary>
        /// Only the view model subscribes, in the constructor; being private, these can be raised
        /// only through OnSecondInstanceStarted and OnHamburgerMenuSelectedIndexChanged.
        /// </summary>
        private event EventHandler<SecondInstanceStartedEventArgs> _secondInstanceStarted;
        private event EventHandler<HamburgerMenuSelectedIndexChangedEventArgs> _hamburgerMenuSelectedIndexChanged;

        public MainWindow(string[] commandLineArgs)
        {
            logger.Info("**** Main Window ***");

            InitializeComponent();
            // Runs after InitializeComponent so the XAML size is already set; for example, a
            // 1920-wide window on a 1366-wide work area is shrunk to 1366.
            adjustToSreenSize();

            var mainViewModel = new MainViewModel(commandLineArgs, this);
            DataContext = mainViewModel;
            Loaded += mainViewModel.MainWindow_Loaded;
            Closing += mainViewModel.MainWindow_Closing;

            _secondInstanceStarted += mainViewModel.ProcessCommandLine;
            _hamburgerMenuSelectedIndexChanged += mainViewModel.HamburgerMenuChangeSelectedIndex;
        }

        private void adjustToSreenSize()
        {
            // Any exception while reading or setting sizes is swallowed, leaving the XAML size in
            // place.
            try
            {
                if (this.Width > SystemParameters.WorkArea.Width)
                {
                    this.Width = SystemParameters.WorkArea.Width;
                }

                if (this.Height > SystemParameters.WorkArea.Height)
                {
                    this.Height = SystemParameters.WorkArea.Height;
                }
            }
            catch
            {
                // ignored
            }
        }

        public void OnSecondInstanceStarted(SecondInstanceStartedEventArgs e)
        {
            // Does nothing when no handler is attached.
            _secondInstanceStarted?.Invoke(this, e);
        }

        public void OnHamburgerMenuSelectedIndexChanged(HamburgerMenuItems index)
        {
            _hamburgerMenuSelectedIndexChanged?.Invoke(this, new HamburgerMenuSelectedIndexChangedEventArgs { Index = index });
        }

        public void OnHamburgerMenuUpdateItemAdded()
        {
            btnUpdateControlCenter.IsVisible = true;
        }

        public void OnHamburgerMenuUpdateItemRemoved()
        {
            btnUpdateControlCenter.IsVisible = false;
        }

        public void OnControlCenterLock()
        {
            hbItemLock.Icon = new PackIconMaterial { Kind = PackIconMaterialKind.ShieldAccount };
            // In the locked state the item offers unlocking, so label and icon describe the next
            // action.
            hbItemLock.Label = "Funktionen entsperren";
        }
        public void OnControlCenterUnlock()
        {
            hbItemLock.Icon = new PackIconMaterial { Kind = PackIconMaterialKind.ShieldAlert };
            hbItemLock.Label = "Funktionen sperren";
        }

        private void HamburgerMenuControl_OnItemClick(object sender, ItemClickEventArgs e)
        {
            HamburgerMenuControl.IsPaneOpen = false;
            // Reference comparison avoids reassigning the item already shown.
            if (HamburgerMenuControl.Content == e.ClickedItem)
            {
                return;
            }

            HamburgerMenuControl.Content = e.ClickedItem;
        }

        private void HamburgerMenuControl_OnOptionsItemClick(object sender, ItemClickEventArgs args)
        {
            HamburgerMenuControl.IsPaneOpen = false;
        }

        private void MetroWindow_StateChanged(object sender, System.EventArgs e)
        {
            if (WindowState == System.Windows.WindowState.Minimized)
            {
                try
                {
                    // A failure to hide is logged, and the window stays minimized.
                    Hide();
                }
                catch (Exception ex)
                {
                    logger.Error(ex, "Window konnte nicht versteckt werden");
                }
            }
        }
    }
}
