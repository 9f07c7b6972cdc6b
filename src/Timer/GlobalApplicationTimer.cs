/*
 * Polls the configuration once a minute. When the automatic update is on and its time has passed,
 * it switches the update off, saves that, opens the update view and runs its start command. The
 * update therefore starts up to a minute after the planned time, and only once per setting.
 */
using System;
using System.Windows;
using System.Windows.Threading;
using NLog;
using X3000ControlCenterServer.Model.Enum;
using X3000ControlCenterServer.Model.Global;
using X3000ControlCenterServer.ViewModel;

namespace X3000ControlCenterServer.Timer
{
    /// <summary>
    /// Startet das automatische PELRIVEX X3000 Update, sobald es eingeschaltet und seine Zeit gekommen ist.
    /// </summary>
    public class GlobalApplicationTimer
    {
        private static Logger logger = LogManager.GetLogger("ControlCenterLogger");
        private readonly DispatcherTimer _timer;

        public GlobalApplicationTimer()
        {
            _timer = new DispatcherTimer { Interval = TimeSpan.FromMinutes(1) };
            _timer.Tick += timer_Tick;
        }

        #region Methods
        public void Start()
        {
            _timer.Start();
        }

        public void Stop()
        {
            _timer.Stop();
        }
        #endregion

        #region EventHandler
        private void timer_Tick(object sender, EventArgs e)
        {
            var configuration = ConfigurationContainer.Instance.Configuration;

            if (!configuration.AutoUpdate || !(configuration.AutoUpdateTime <= DateTime.Now))
            {
                return;
            }

            logger.Info($"Automatisches PELRIVEX X3000 Update wird gestartet (geplant: {configuration.AutoUpdateTime})");

            // Das automatische Update läuft nur einmal
            configuration.AutoUpdate = false;
            configuration.Save();

            if (configuration.ErrorNumber != 0)
            {
                logger.Error($@"ControlCenterConfiguration{ConfigurationContainer.Instance.WSNR}.xml konnte nicht gespeichert werden | Message: {configuration.ErrorMessage}");
            }

            MainWindow mainWindow = (MainWindow)Application.Current.MainWindow;
            // The update view is shown before its command runs.
            mainWindow.OnHamburgerMenuSelectedIndexChanged(HamburgerMenuItems.X3000Update);

            var mainViewModel = (MainViewModel)mainWindow.DataContext;
            // The index comes from the HamburgerMenuItems value, so the order of the menu items
            // must match that enum. The item's Tag holds its view.
            var updateView = (FrameworkElement)mainViewModel.HamburgerMenuIconItemCollection[(int)HamburgerMenuItems.X3000Update].Tag;
            ((UpdateViewModel)updateView.DataContext).UpdateStartCmd.Execute(null);
        }
        #endregion
    }
}
