/*
 * Checks once an hour on the UI dispatcher whether the update portal offers newer versions of the
 * server or of the programs in any configured directory. It then shows or hides the update entry
 * in the main window. Each tick first tests internet access and portal reachability, runs the
 * blocking version check on a thread pool thread, and returns to the UI thread for the window
 * calls. The first check happens one interval after Start, not at Start.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using NLog;
using X3000_ControlCenterCommon;
using X3000_ControlCenterFunction;
using X3000_ControlCenterFunction.Extensions;
using X3000_ControlCenterUpdate;
using X3000ControlCenterServer.Model.Global;

namespace X3000ControlCenterServer.Timer
{
    /// <summary>
    /// Prüft regelmäßig wie beim Programmstart, ob neue Versionen von Server, Clients oder Dienst vorliegen,
    /// und blendet die Update-Option ein oder aus.
    /// </summary>
    public class CheckNewVersionTimer
    {
        private static Logger logger = LogManager.GetLogger("ControlCenterLogger");
        /// <summary>
        /// The running assembly's version, which is compared with the portal's server version.
        /// </summary>
        private static readonly string APP_VERSION = Assembly.GetExecutingAssembly().GetName().Version.ToString();
        private readonly DispatcherTimer _timer;
        private readonly PelrivexPortalIF _pelrivexApiClient;

        public CheckNewVersionTimer()
        {
            _pelrivexApiClient = new PelrivexPortalIF();
            _timer = new DispatcherTimer { Interval = TimeSpan.FromHours(1) };
            _timer.Tick += timer_Tick;
        }

        #region Methods
        public void Start()
        {
            _timer.Start();
        }

        private bool isUpdateAvailable(List<ControlCenterSettings> settingsList)
        {
            // Blocks until the list is loaded. The method is only called through Task.Run, so the
            // UI thread does not wait.
            _pelrivexApiClient.GetAllVersions().Wait();

            string newVersionServer = _pelrivexApiClient.Versions.GetValueOrDefault(11, "0.0.0.0");
            string newVersionClient = _pelrivexApiClient.Versions.GetValueOrDefault(14, "0.0.0.0");
            string newVersionCCUpdate = _pelrivexApiClient.Versions.GetValueOrDefault(6, "0.0.0.0");
            string newVersionX3000Service = _pelrivexApiClient.Versions.GetValueOrDefault(7, "0.0.0.0");
            string newVersionGMBFtoRCHb = _pelrivexApiClient.Versions.GetValueOrDefault(15, "0.0.0.0");
            string newVersionCCMonitor = _pelrivexApiClient.Versions.GetValueOrDefault(18, "0.0.0.0");

            // The server check runs first and short-circuits. The directories are then checked in
            // order, and the first one needing an update ends the search.
            if (UpdateCheck.ControlCenterServer(APP_VERSION, newVersionServer))
            {
                return true;
            }

            foreach (var settings in settingsList)
            {
                if (UpdateCheck.ControlCenterClients(settings.Kassenverzeichnis, newVersionClient) ||
                    UpdateCheck.X3000Service(settings.X3000ServiceName, settings.Kassenverzeichnis, newVersionCCUpdate, newVersionX3000Service, newVersionGMBFtoRCHb, newVersionCCMonitor))
                {
                    return true;
                }
            }

            return false;
        }
        #endregion

        #region EventHandler
        private async void timer_Tick(object sender, EventArgs e)
        {
            try
            {
                // IsAlive can block for up to three seconds, so it runs off the UI thread. If
                // either test fails, the menu stays as it is.
                if (!ControlCenter.HasInternetConnection() || !await Task.Run(() => _pelrivexApiClient.IsAlive))
                {
                    return;
                }

                // Copied on the UI thread, so the background check works on a fixed list.
                var settingsList = ConfigurationContainer.Instance.Settings.ToList();
                bool isUpdate = await Task.Run(() => isUpdateAvailable(settingsList));
                // The await resumes on the dispatcher thread, so the window may be used here.
                MainWindow mainWindow = (MainWindow)Application.Current.MainWindow;

                if (isUpdate)
                {
                    mainWindow.OnHamburgerMenuUpdateItemAdded();
                }
                else
                {
                    mainWindow.OnHamburgerMenuUpdateItemRemoved();
                }
            }
            catch (Exception ex)
            {
                // The handler is async void, so an exception not caught here would reach no
                // caller.
                logger.Error(ex, "Prüfung auf neue Versionen fehlgeschlagen");
            }
        }
        #endregion
    }
}
