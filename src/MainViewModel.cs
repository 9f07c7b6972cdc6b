/*
 * Drives the main window of a WPF control center built on MahApps.Metro. On load it reads the
 * workstation configuration and the per-directory settings files into the shared
 * ConfigurationContainer singleton, builds the hamburger menu, asks a remote portal for newer
 * versions and then runs the command-line actions. Those actions start or stop module processes
 * for each settings directory, clean up after an update or restart the PC, and each shows a
 * progress dialog while it runs. The lock state lives in ConfigurationContainer.Instance.IsLocked
 * and is copied into the menu items, the window and every dashboard tab. Arguments passed on by a
 * later started instance go through the same action path, one batch at a time, guarded by a busy
 * flag.
 */
using MahApps.Metro.Controls.Dialogs;
using System;
using System.Threading.Tasks;
using MahApps.Metro.IconPacks;
using MahApps.Metro.Controls;
using NLog;
using X3000ControlCenterServer.Model.Enum;
using X3000ControlCenterServer.Model.EventArgs;
using System.Windows;
using X3000_ControlCenterFunction;
using X3000ControlCenterServer.View.TabViews;
using System.Collections.ObjectModel;
using X3000ControlCenterServer.Timer;
using System.Windows.Controls;
using X3000ControlCenterServer.Model.MainWindow;
using X3000_ControlCenterFunction.Extensions;
using X3000ControlCenterServer.Functions;
using X3000ControlCenterServer.ViewModel;
using X3000ControlCenterServer.View;
using X3000ControlCenterServer.Model.Global;
using System.Reflection;
using X3000_ControlCenterCommon;
using System.IO;
using System.Linq;
using System.ComponentModel;
using System.Collections.Generic;
using X3000_ControlCenterUpdate;

namespace X3000ControlCenterServer
{
    /// <summary>
    /// Every public property setter raises OnPropertyChanged from MVVMBase with the property name
    /// as a literal string, so renaming a property also means changing that string.
    /// </summary>
    public class MainViewModel : MVVMBase
    {
        /// <summary>
        /// Window handed in by the owner. It is the host for DialogManager calls and is told about
        /// every lock and unlock.
        /// </summary>
        private MainWindow _view;
        /// <summary>
        /// Arguments of the first start. loadConfiguration may replace this array with a copy that
        /// has "-settings" appended, so MainWindow_Loaded must read it only after that call.
        /// </summary>
        private string[] _commandLineArgs;
        /// <summary>
        /// Created in the constructor but started only at the end of MainWindow_Loaded.
        /// hamburgerMenuItemClick also stops and restarts it.
        /// </summary>
        private GlobalApplicationTimer _applicationTimer;
        private CheckNewVersionTimer _checkForNewVersions;
        /// <summary>
        /// Created in MainWindow_Loaded after the configuration has loaded. Until then it is null,
        /// so unlockControlCenter, lockControlCenter and hamburgerMenuItemClick must not run before
        /// that point.
        /// </summary>
        private TabViewModel _tabViewModel;
        private IDialogCoordinator _dialogCoordinator;
        /// <summary>
        /// Portal client that is queried for IsAlive and Versions. Versions is only meaningful
        /// after GetAllVersions has been awaited.
        /// </summary>
        private PelrivexPortalIF _pelrivexApiClient;
        /// <summary>
        /// True while processCommandLineArgs runs. ProcessCommandLine waits on it so that two
        /// batches of arguments never interleave.
        /// </summary>
        private bool _processCommandsIsBusy;

        private static readonly string APP_VERSION = Assembly.GetExecutingAssembly().GetName().Version.ToString();
        /// <summary>
        /// Captured once when the type is initialised. clean works in this folder, while
        /// loadConfiguration asks Directory.GetCurrentDirectory() again each time it runs.
        /// </summary>
        private static readonly string WORKING_DIR = Directory.GetCurrentDirectory();
        private static Logger logger = LogManager.GetLogger("ControlCenterLogger");

        /// <summary>
        /// Only wires up objects here. No file is read and no timer is started until
        /// MainWindow_Loaded runs.
        /// </summary>
        public MainViewModel(string[] commandLineArgs, MainWindow view)
        {
            _view = view;
            _commandLineArgs = commandLineArgs;
            // The shared MahApps coordinator finds the dialog host through the view model passed
            // as context, so calls with "this" need the window to be bound to this instance.
            _dialogCoordinator = DialogCoordinator.Instance;
            _pelrivexApiClient = new PelrivexPortalIF();

            setupCommands();

            _applicationTimer = new GlobalApplicationTimer();
            _checkForNewVersions = new CheckNewVersionTimer();

            // Stays empty until MainWindow_Loaded inserts the menu items at their enum positions.
            HamburgerMenuIconItemCollection = new ObservableCollection<X3000HamburgerMenuIconItem>();
        }

        #region Vars & Props
        /// <summary>
        /// A value of -1 means no item is selected. MainWindow_Loaded sets -1 first, and lockUnlock
        /// and updateControlCenter wait for -1 before they select the dashboard again.
        /// </summary>
        private int _hamburgerMenuSelectedIndex;
        private bool _hamburgerMenuOptionItemUpdateControlCenterIsVisible;
        /// <summary>
        /// Bound to the window state. The setter reads
        /// ConfigurationContainer.Instance.Configuration, so the configuration must be loaded
        /// before the first assignment.
        /// </summary>
        private WindowState _currentWindowState;

        public ObservableCollection<X3000HamburgerMenuIconItem> HamburgerMenuIconItemCollection { get; set; }

        public int HamburgerMenuSelectedIndex
        {
            get { return _hamburgerMenuSelectedIndex; }
            set
            {
                _hamburgerMenuSelectedIndex = value;
                OnPropertyChanged("HamburgerMenuSelectedIndex");
            }
        }

        public bool HamburgerMenuOptionItemUpdateControlCenterIsVisible
        {
            get { return _hamburgerMenuOptionItemUpdateControlCenterIsVisible; }
            set
            {
                _hamburgerMenuOptionItemUpdateControlCenterIsVisible = value;
                OnPropertyChanged("HamburgerMenuOptionItemUpdateControlCenterIsVisible");
            }
        }

        public WindowState CurrentWindowState
        {
            get { return _currentWindowState; }
            set
            {
                // In fullscreen mode a request for Normal is turned into Maximized, so the window
                // cannot be restored to a smaller size. Minimized is still passed through
                // unchanged.
                if (ConfigurationContainer.Instance.Configuration.Fullscreen && value == WindowState.Normal)
                    value = WindowState.Maximized;

                _currentWindowState = value;
                OnPropertyChanged("CurrentWindowState");
            }
        }
        #endregion

        #region Commands
        public RelayCommand LockUnlockCmd { get; set; }
        public RelayCommand HamburgerMenuItemClickCmd { get; set; }
        public RelayCommand UpdateControlCenterCmd { get; set; }

        /// <summary>
        /// Binds each command to its private handler. The constructor calls this before anything
        /// else, so the bindings exist before the view reads them.
        /// </summary>
        private void setupCommands()
        {
            LockUnlockCmd = new RelayCommand(lockUnlock);
            HamburgerMenuItemClickCmd = new RelayCommand(hamburgerMenuItemClick);
            UpdateControlCenterCmd = new RelayCommand(updateControlCenter);
        }
        #endregion

        #region Methods
        /// <summary>
        /// Reads ControlCenterConfiguration{WSNR}.xml from the current folder and saves it back
        /// with WsNr filled in. It then loads every matching settings file into
        /// ConfigurationContainer.Instance.Settings. The list is never cleared here, so this method
        /// is meant to run once per process.
        /// </summary>
        private async Task loadConfiguration()
        {
            var config = new ControlCenterConfiguration($@"{Directory.GetCurrentDirectory()}\ControlCenterConfiguration{ConfigurationContainer.Instance.WSNR}.xml");

            config.Read();

            // ErrorNumber -1 is taken as "file missing". Startup goes on with the fresh object,
            // and the Save below creates the file.
            if (config.ErrorNumber == -1)
            {
                logger.Info($@"ControlCenterConfiguration{ConfigurationContainer.Instance.WSNR}.xml ist nicht vorhanden und wird neu erstellt");
            }
            else if (config.ErrorNumber < 0)
            {
                logger.Error($@"ControlCenterConfiguration{ConfigurationContainer.Instance.WSNR}.xml konnte nicht eingelesen werden | Message: {config.ErrorMessage}");
                await DialogManager.ShowMessageAsync(_view, "Fehler!", $"ControlCenterConfiguration{ConfigurationContainer.Instance.WSNR}.xml konnte nicht eingelesen werden \n" +
                                                                           $"Message: {config.ErrorMessage}\n\n" +
                                                                           $"Programm wird beendet!");
                Application.Current.Shutdown();
                return;
            }

            // The workstation number is written into the file on every start, whether the file was
            // read or newly created.
            config.WsNr = ConfigurationContainer.Instance.WSNR;
            config.Save();

            // A failed save is only logged. The object in memory is still used for this run.
            if (config.ErrorNumber != 0)
            {
                logger.Error($@"ControlCenterConfiguration{ConfigurationContainer.Instance.WSNR}.xml konnte nicht gespeichert werden | Message: {config.ErrorMessage}");
            }

            // Published before the settings loop so that later code reads the same instance.
            ConfigurationContainer.Instance.Configuration = config;

            // The wildcard lets several settings files exist per workstation. With WSNR 1 the
            // pattern ControlCenterSettings1*.xml matches ControlCenterSettings1.xml and
            // ControlCenterSettings1_Kasse.xml.
            foreach (var setting in Directory.GetFiles(Directory.GetCurrentDirectory(), $@"ControlCenterSettings{ConfigurationContainer.Instance.WSNR}*.xml"))
            {
                ControlCenterSettings customSetting = new ControlCenterSettings(setting);

                customSetting.Read();

                if (customSetting.ErrorNumber != 0)
                {
                    logger.Error($@"{setting} konnte nicht eingelesen werden | Message: {customSetting.ErrorMessage}");
                    continue;
                }

                // A settings file without Kassenverzeichnis is removed from disk and never added.
                // If the delete fails, the error is logged and the file is skipped anyway.
                if (string.IsNullOrEmpty(customSetting.Kassenverzeichnis))
                {
                    try
                    {
                        File.Delete(setting);
                    }
                    catch (Exception ex)
                    {
                        logger.Error(ex, $@"{setting} konnte nicht gelöscht werden");
                    }

                    continue;
                }
                else
                {
                    // Valid files are written back after reading. Only a file whose save succeeds
                    // is added to the list.
                    customSetting.Save();

                    if (customSetting.ErrorNumber != 0)
                    {
                        logger.Error($@"{new FileInfo(setting).Name} konnte nicht gespeichert werden | Message: {customSetting.ErrorMessage}");
                        continue;
                    }
                }
                
                ConfigurationContainer.Instance.Settings.Add(customSetting);
            }

            // With no usable settings file, "-settings" is appended to the start arguments.
            // MainWindow_Loaded then unlocks the window and opens the settings page.
            if (ConfigurationContainer.Instance.Settings.Count() == 0)
            {
                var args = _commandLineArgs.ToList();
                args.Add("-settings");
                _commandLineArgs = args.ToArray();
            }
        }

        /// <summary>
        /// Runs the known switches in the order they appear, matching them without regard to case.
        /// Unknown entries, such as "version=…" or "-settings", fall through the switch and are
        /// ignored here.
        /// </summary>
        private async Task processCommandLineArgs(string[] commandLineArgs)
        {
            _processCommandsIsBusy = true;
            logger.Info("Command-Line-Args verarbeiten | Args: " + string.Join(" ", commandLineArgs));

            foreach (string s in commandLineArgs)
            {
                switch (s.ToLower())
                {
                    case "-c":
                        logger.Info("Parameter \"-c\": Starte Funktion cleanUp");
                        string oldVersion = (commandLineArgs.Where(c => c.StartsWith("version=")).FirstOrDefault() ?? "0.0.0.0").ToLower().Replace("version=", string.Empty);
                        logger.Info("Parameter \"-c\": Vorherige Version " + oldVersion);
                        await cleanUpDirectory(oldVersion);
                        logger.Info("Parameter \"-c\": Ende");
                        break;
                    case "-s":
                        logger.Info("Parameter \"-s\": Starte Funktion \"Alle Programme von diesem PC starten\"");
                        await startLokalModules();
                        logger.Info("Parameter \"-s\": Ende");
                        break;
                    case "-startall":
                        logger.Info("Parameter \"-startall\": Starte Funktion \"Alle Programme starten\"");
                        await startAllModules();
                        logger.Info("Parameter \"-startall\": Ende");
                        break;
                    case "-e":
                        logger.Info("Parameter \"-e\": Starte Funktion \"Alle Programme von diesem PC beenden\"");
                        await endLokalModules();
                        logger.Info("Parameter \"-e\": Ende");
                        break;
                    case "-endall":
                        logger.Info("Parameter \"-endall\": Starte Funktion \"Alle Programme beenden\"");
                        await endAllModules(true);
                        logger.Info("Parameter \"-endall\": Ende");
                        break;
                    case "-restart":
                        // Stops all modules by the end-file route first, then asks Windows to
                        // restart with a forced close after 5 seconds, and finally shuts this
                        // application down.
                        logger.Info("Parameter \"-restart\": Starte Funktion \"Alle Programme beenden und PC neu starten\"");
                        await endAllModulesWithENDFiles();
                        System.Diagnostics.Process.Start("shutdown.exe", $"/r /t 5 /f");
                        logger.Info("Parameter \"-restart\": Ende");
                        Application.Current.Shutdown();
                        break;
                }
            }
            // Cleared only after every switch has finished, which releases a waiting
            // ProcessCommandLine.
            _processCommandsIsBusy = false;
        }

        /// <summary>
        /// Stops modules by deleting each module's PRSTART file and, while the file stays locked,
        /// asking the module to stop. It then removes the end*.bew files from each directory.
        /// Directories without Kassenverzeichnis or without ModulItems are skipped.
        /// </summary>
        private async Task endAllModulesWithENDFiles()
        {
            var metroDialogSettings = new MetroDialogSettings
            {
                AnimateHide = false,
                AnimateShow = false,
            };

            var dialogController = await _dialogCoordinator.ShowProgressAsync(this, $"PELRIVEX X3000 - Stop", $"Bitte warten, es werden alle PELRIVEX X3000 Anwendungen beendet...", false, metroDialogSettings);
            dialogController.SetIndeterminate();

            // OrderBy on a bool puts false first, so the directories that are not main are handled
            // before the main directory.
            foreach (var settings in ConfigurationContainer.Instance.Settings.OrderBy(x => x.IsMainDirectory))
            {
                if (!string.IsNullOrEmpty(settings.Kassenverzeichnis))
                {
                    if (settings.ModulItems != null)
                    {
                        foreach (var item in settings.ModulItems)
                        {
                            string prStartFilePath = settings.PRSTARTDirectory + "\\" + item.GetPRSTARTFilename();
                            int waitTime = 0;

                            // A locked file triggers item.Stop, a 5-second wait and a retry. After
                            // waitTime reaches 6, meaning six failed deletes (about 30 seconds), a
                            // warning is logged and the next module is tried. A successful delete
                            // ends the loop at once.
                            while (File.Exists(prStartFilePath))
                            {
                                if (waitTime > 5)
                                {
                                    logger.Warn($@"{item.ModulName} {item.WsNr} konnte nicht beendet werden");
                                    break;
                                }

                                try
                                {
                                    File.Delete(prStartFilePath);
                                    break;
                                }
                                catch (IOException)
                                {
                                    item.Stop(settings.Kassenverzeichnis);
                                    await Task.Delay(5000);
                                    waitTime++;
                                }
                            }
                        }

                        try
                        {
                            // Runs only after every module's PRSTART file has been handled. One
                            // failing delete aborts the remaining deletes for this directory, and
                            // the error is logged.
                            var tmp = Directory.GetFiles(settings.Kassenverzeichnis, "end*.bew", SearchOption.TopDirectoryOnly).ToList();
                            tmp.ForEach(f => File.Delete(f));
                        }
                        catch (Exception ex)
                        {
                            logger.Error(ex, "Es konnten nicht alle end*.bew Dateien gelöscht werden");
                        }
                    }
                }
            }

            await dialogController.CloseAsync();
        }

        /// <summary>
        /// Hands each directory to X3000.EndAll with 60000, ordered as in endAllModulesWithENDFiles
        /// so the main directory comes last. A false result shows a message only when showMessage
        /// is set; the command-line path passes true.
        /// </summary>
        private async Task endAllModules(bool showMessage)
        {
            var metroDialogSettings = new MetroDialogSettings
            {
                AnimateHide = false,
                AnimateShow = false,
            };

            var dialogController = await _dialogCoordinator.ShowProgressAsync(this, "PELRIVEX X3000 - Stop", "Bitte warten, es werden alle PELRIVEX X3000 Anwendungen beendet...", false, metroDialogSettings);
            dialogController.SetIndeterminate();

            foreach (var settings in ConfigurationContainer.Instance.Settings.OrderBy(x => x.IsMainDirectory))
            {
                if (!string.IsNullOrEmpty(settings.Kassenverzeichnis))
                {
                    try
                    {
                        if (!await X3000.EndAll(settings.Kassenverzeichnis, 60000))
                        {
                            if (showMessage)
                            {
                                await _dialogCoordinator.ShowMessageAsync(this, "Fehler bei 'PELRIVEX X3000 - Stop'", $"Es konnten nicht alle Anwendungen vom Verzeichnis {new DirectoryInfo(settings.Kassenverzeichnis).Name} beendet werden...\nBitte Logbuch prüfen!");
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // When EndAll throws, the error is logged and an attempt is made to delete
                        // endall.bew from that directory. Any failure of that delete is ignored,
                        // and the loop continues with the next directory.
                        logger.Error(ex, "Es konnten nicht alle Programme beendet werden");

                        try
                        {
                            File.Delete(settings.Kassenverzeichnis + "\\endall.bew");
                        }
                        catch
                        { }

                        continue;
                    }
                }
            }

            await dialogController.CloseAsync();
        }

        /// <summary>
        /// Ends every module process on this PC through X3000.KillAllProcesses, run on a worker
        /// thread so that the progress dialog keeps updating.
        /// </summary>
        private async Task endLokalModules()
        {
            var metroDialogSettings = new MetroDialogSettings
            {
                AnimateHide = false,
                AnimateShow = false,
            };

            var dialogController = await _dialogCoordinator.ShowProgressAsync(this, "PELRIVEX X3000 - Stop", "Bitte warten, es werden alle PELRIVEX X3000 Anwendungen von diesem PC beendet...", false, metroDialogSettings);
            dialogController.SetIndeterminate();

            await Task.Run(() => X3000.KillAllProcesses());
            
            await dialogController.CloseAsync();
        }

        /// <summary>
        /// Starts every directory's custom apps and modules, with the main directory first because
        /// "IsMainDirectory != true" is false for it. Each directory waits for its own start delay
        /// before anything in it is launched.
        /// </summary>
        private async Task startAllModules()
        {
            var metroDialogSettings = new MetroDialogSettings
            {
                AnimateHide = false,
                AnimateShow = false,
            };

            var dialogController = await _dialogCoordinator.ShowProgressAsync(this, "PELRIVEX X3000 - Start", "Bitte warten, es werden in Kürze alle PELRIVEX X3000 Anwendungen gestartet!", false, metroDialogSettings);

            foreach (var settings in ConfigurationContainer.Instance.Settings.OrderBy(x => x.IsMainDirectory != true))
            {
                dialogController.SetIndeterminate();
                dialogController.SetMessage($"Bitte warten es werden in Kürze alle Module gestartet!");

                // Calls X3000.DeleteEndAll for the directory before anything in it is started.
                X3000.DeleteEndAll(settings.Kassenverzeichnis);

                try
                {
                    logger.Info($"Warte {settings.DelayStartMs}ms bis zum Start der Programme");
                    // A DelayStartMs that cannot be converted to Int32, or a negative value,
                    // throws here. The error is logged and the start goes on without the delay.
                    await Task.Delay(Convert.ToInt32(settings.DelayStartMs));
                }
                catch
                {
                    logger.Error("Startverzögerung konnte nicht abgewartet werden");
                }

                // Custom apps run on this PC only when HostName matches the machine name (ignoring
                // case) or is empty. Inactive apps are skipped.
                foreach (var customApp in settings.CustomAppItems.Where(app => app.HostName?.ToLower() == Environment.MachineName.ToLower() || string.IsNullOrEmpty(app.HostName)))
                {
                    if (customApp.IsActive)
                    {
                        // Each start is awaited on a worker thread before the next begins, so apps
                        // start one at a time. A failure is logged and shown in the dialog, and
                        // the loop goes on.
                        await Task.Run(async () =>
                            {
                                try
                                {
                                    dialogController.SetIndeterminate();
                                    dialogController.SetMessage($"Starte {customApp.Type}\nName: {customApp.Name}");
                                    await customApp.Start();
                                }
                                catch (Exception ex)
                                {
                                    logger.Error(ex, "Fehler bei Start " + customApp.Name);
                                    dialogController.SetMessage($"Starte {customApp.Type}\nName: {customApp.Name}\nFehler beim Start: {ex.Message}");
                                }
                            });
                    }
                }

                try
                {
                    // Modules are started only when the directory has at least one module and a
                    // Kassenverzeichnis. Errors from StartAll, including a failed DelayMs
                    // conversion, show a message and the loop moves to the next directory.
                    if (settings.ModulItems.Count > 0 && !string.IsNullOrEmpty(settings.Kassenverzeichnis))
                    {
                        await General.Common.StartAll(dialogController, Convert.ToInt32(settings.DelayMs), settings.ModulItems.ToList(), settings.MachineItems, settings.Kassenverzeichnis);
                    }
                }
                catch (Exception ex)
                {
                    logger.Error(ex, "Fehler bei STARTALL");
                    await _dialogCoordinator.ShowMessageAsync(this, "Fehler bei 'PELRIVEX X3000 - Start'", $"Anwendungen vom Verzeichnis {new DirectoryInfo(settings.Kassenverzeichnis).Name} konnten nicht gestartet werden");
                }
            }

            await dialogController.CloseAsync();
        }

        /// <summary>
        /// Same order, delays and custom-app handling as startAllModules. The difference is that
        /// only modules whose MachineName equals this machine's name are passed to StartAll.
        /// </summary>
        private async Task startLokalModules()
        {
            var metroDialogSettings = new MetroDialogSettings
            {
                AnimateHide = false,
                AnimateShow = false,
            };

            var dialogController = await _dialogCoordinator.ShowProgressAsync(this, "PELRIVEX X3000 - Start", "Bitte warten, es werden in Kürze alle PELRIVEX X3000 Anwendungen von diesem PC gestartet!", false, metroDialogSettings);

            foreach (var settings in ConfigurationContainer.Instance.Settings.OrderBy(x => x.IsMainDirectory != true))
            {
                dialogController.SetIndeterminate();
                dialogController.SetMessage($"Bitte warten es werden in Kürze alle Module gestartet!");

                X3000.DeleteEndAll(settings.Kassenverzeichnis);

                try
                {
                    logger.Info($"Warte {settings.DelayStartMs}ms bis zum Start der Programme");
                    await Task.Delay(Convert.ToInt32(settings.DelayStartMs));
                }
                catch
                {
                    logger.Error("Startverzögerung konnte nicht abgewartet werden");
                }

                foreach (var customApp in settings.CustomAppItems.Where(app => app.HostName?.ToLower() == Environment.MachineName.ToLower() || string.IsNullOrEmpty(app.HostName)))
                {
                    if (customApp.IsActive)
                    {
                        await Task.Run(async () =>
                        {
                            try
                            {
                                dialogController.SetIndeterminate();
                                dialogController.SetMessage($"Starte {customApp.Type}\nName: {customApp.Name}");
                                await customApp.Start();
                            }
                            catch (Exception ex)
                            {
                                logger.Error(ex, "Fehler bei Start " + customApp.Name);
                                dialogController.SetMessage($"Starte {customApp.Type}\nName: {customApp.Name}\nFehler beim Start: {ex.Message}");
                            }
                        });
                    }
                }

                try
                {
                    if (settings.ModulItems.Count > 0 && !string.IsNullOrEmpty(settings.Kassenverzeichnis))
                    {
                        // A null MachineName becomes an empty string, which never equals
                        // Environment.MachineName, so such modules are left out.
                        await General.Common.StartAll(dialogController, Convert.ToInt32(settings.DelayMs), settings.ModulItems.Where(m => (m.MachineName ?? "").ToLower() == Environment.MachineName.ToLower()).ToList(), settings.MachineItems, settings.Kassenverzeichnis);
                    }
                }
                catch (Exception ex)
                {
                    logger.Error(ex, "Fehler bei STARTALL");
                    // On failure the message is shown with Application.Current.MainWindow as the
                    // host, not through the coordinator.
                    await DialogManager.ShowMessageAsync(Application.Current.MainWindow as MetroWindow, "Fehler bei 'PELRIVEX X3000 - Start'", $"Anwendungen vom Verzeichnis {new DirectoryInfo(settings.Kassenverzeichnis).Name} konnten nicht gestartet werden");
                }
            }

            await dialogController.CloseAsync();
        }

        /// <summary>
        /// Runs after an update restart ("-c"). It removes leftover update files, then calls
        /// Funktionen.PostUpdate with the version the previous instance ran, all behind a progress
        /// dialog.
        /// </summary>
        private async Task cleanUpDirectory(string oldVersion)
        {
            MetroDialogSettings mySettings = new MetroDialogSettings
            {
                AnimateHide = false,
                AnimateShow = false,
            };

            var dialogController = await _dialogCoordinator.ShowProgressAsync(this, "X3000ControlCenter - Update", "Bitte warten, X3000ControlCenter-Server wird vorbereitet", false, mySettings);
            dialogController.SetIndeterminate();

            // The work runs on a worker thread. PostUpdate is skipped when clean throws, and the
            // error then appears in a message.
            await Task.Run(async () =>
            {
                try
                {
                    await clean();
                    Funktionen.PostUpdate(oldVersion);
                    return;
                }
                catch (Exception ex)
                {
                    // A dialog must be opened on the UI thread, so the call is marshalled through
                    // the Dispatcher. The Task it returns is awaited so the message closes before
                    // the progress dialog does.
                    await Application.Current.Dispatcher.Invoke(() => _dialogCoordinator.ShowMessageAsync(this, "Fehler bei 'X3000ControlCenter - Update'", "Post-Update Aktivitäten konnten nicht abgeschlossen werden" + Environment.NewLine + $"Fehler: {ex.Message}"));
                }
            });
            await dialogController.CloseAsync();
        }

        /// <summary>
        /// Deletes every *.old file in WORKING_DIR and then the tmp and .tmp folders with their
        /// contents. Errors on the folders are ignored.
        /// </summary>
        private async Task clean()
        {
            foreach (string filename in Directory.GetFiles(WORKING_DIR, "*.old"))
            {
                // Each file gets up to 5 delete attempts 100 ms apart, with every failure logged.
                // After the fifth failure the file is left in place.
                for (int i = 0; i < 5; i++)
                {
                    try
                    {
                        File.Delete(filename);
                        break;
                    }
                    catch (Exception e)
                    {
                        logger.Error(e, filename + " konnte nicht gelöscht werden");
                        await Task.Delay(100);
                    }
                }
            }

            if (Directory.Exists($@"{WORKING_DIR}\tmp"))
            {
                try
                {
                    Directory.Delete($@"{WORKING_DIR}\tmp", true);
                }
                catch
                { }
            }

            if (Directory.Exists($@"{WORKING_DIR}\.tmp"))
            {
                try
                {
                    Directory.Delete($@"{WORKING_DIR}\.tmp", true);
                }
                catch
                { }
            }
        }

        /// <summary>
        /// Toggles the lock. When locked, it asks for the password until it matches or the dialog
        /// is cancelled; when unlocked, it locks at once. Afterwards it waits until the menu index
        /// is -1 and selects the dashboard.
        /// </summary>
        private async void lockUnlock(object obj)
        {
            if (ConfigurationContainer.Instance.IsLocked)
            {
                var dialogsettings = new LoginDialogSettings
                {
                    ShouldHideUsername = true,
                    NegativeButtonVisibility = Visibility.Visible,
                    NegativeButtonText = "Abbrechen",
                    AffirmativeButtonText = "OK",
                };

                // The login dialog hides the user-name field, so only result.Password is checked.
                // The prompt repeats after every wrong password.
                LoginDialogData result;
                do
                {
                    result = await _dialogCoordinator.ShowLoginAsync(this, "PELRIVEX X3000 Passwort", "", dialogsettings);

                    // A null result means the user cancelled. The dashboard is selected and the
                    // lock stays as it was.
                    if (result == null)
                    {
                        HamburgerMenuSelectedIndex = (int)HamburgerMenuItems.Dashboard;
                        return;
                    }
                }
                while (!verifyPassword(result.Password));

                unlockControlCenter();
            }
            else
            {
                lockControlCenter();
            }

            // Polls every 100 ms until HamburgerMenuChangeSelectedIndex reports -1 from the view.
            // Only then is the dashboard selected, so the view's own deselection does not override
            // it.
            while (_hamburgerMenuSelectedIndex != -1)
            {
                await Task.Delay(100);
            }

            HamburgerMenuSelectedIndex = (int)HamburgerMenuItems.Dashboard;
        }

        /// <summary>
        /// Plain string comparison with the configured LockingPassword, case-sensitive. When no
        /// password is configured (null or empty), every input is rejected.
        /// </summary>
        private bool verifyPassword(string password)
        {
            if (!string.IsNullOrEmpty(ConfigurationContainer.Instance.Configuration.LockingPassword) && password == ConfigurationContainer.Instance.Configuration.LockingPassword)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Runs on every menu click. The dashboard resumes the refresh timers of all dashboard tabs
        /// and the global timer, and the update page pauses them. Any other index changes nothing.
        /// </summary>
        private void hamburgerMenuItemClick(object obj)
        {
            switch (_hamburgerMenuSelectedIndex)
            {
                case (int)HamburgerMenuItems.Dashboard:
                    // Each dashboard tab's DataContext is expected to be a DashboardViewModel; any
                    // other type makes the cast throw.
                    foreach (TabItem tabItem in _tabViewModel.DashboardTabItems)
                    {
                        ((DashboardViewModel)tabItem.DataContext).StartTimer();
                    }

                    _applicationTimer.Start();
                    break;
                case (int)HamburgerMenuItems.X3000Update:
                    foreach (TabItem tabItem in _tabViewModel.DashboardTabItems)
                    {
                        ((DashboardViewModel)tabItem.DataContext).StopTimer();
                    }

                    _applicationTimer.Stop();
                    break;
            }
        }

        /// <summary>
        /// Manual update. It refuses while locked, offline or while the portal is unreachable.
        /// Otherwise it updates clients and services per directory, updates the server last and
        /// recomputes whether the update menu item stays visible.
        /// </summary>
        private async void updateControlCenter(object obj)
        {
            if (ConfigurationContainer.Instance.IsLocked)
            {
                await _dialogCoordinator.ShowMessageAsync(this, "Warnung!", "Diese Funktion ist gesperrt. Bitte entsperren Sie zuerst alle Funktionen");
            }
            else if (!ControlCenter.HasInternetConnection())
            {
                await _dialogCoordinator.ShowMessageAsync(this, "Fehler bei 'X3000ControlCenter - Update'", "X3000ControlCentner - Update kann nicht ausgeführt werden, da keine Verbindung zum Internert verfügbar ist");
            }
            else if (!_pelrivexApiClient.IsAlive)
            {
                await _dialogCoordinator.ShowMessageAsync(this, "Fehler bei 'X3000ControlCenter - Update'", "X3000ControlCentner - Update kann nicht ausgeführt werden, da das Pelrivex Portal derzeit nicht zur Verfügung steht");
            }
            else
            {
                // The portal is asked before any update runs. The finally block below closes this
                // dialog even when an update step throws.
                var progressDialogController = await _dialogCoordinator.ShowProgressAsync(this, string.Empty, "Bitte warten, es wird auf neue Versionen überprüft");
                progressDialogController.SetIndeterminate();

                try
                {
                    await _pelrivexApiClient.GetAllVersions();

                    string newVersionServer = _pelrivexApiClient.Versions.GetValueOrDefault(11, "0.0.0.0");
                    string newVersionClient = _pelrivexApiClient.Versions.GetValueOrDefault(14, "0.0.0.0");
                    string newVersionCCUpdate = _pelrivexApiClient.Versions.GetValueOrDefault(6, "0.0.0.0");
                    string newVersionX3000Service = _pelrivexApiClient.Versions.GetValueOrDefault(7, "0.0.0.0");
                    string newVersionGMBFtoRCHb = _pelrivexApiClient.Versions.GetValueOrDefault(15, "0.0.0.0");
                    string newVersionCCMonitor = _pelrivexApiClient.Versions.GetValueOrDefault(18, "0.0.0.0");

                    // Client and service updates run for every settings directory, and a failure
                    // in one directory is shown without stopping the others.
                    foreach (var settings in ConfigurationContainer.Instance.Settings)
                    {
                        #region X3000 ControlCenter Client Aktualisierung
                        if (UpdateCheck.ControlCenterClients(settings.Kassenverzeichnis, newVersionClient))
                        {
                            try
                            {
                                await Task.Run(() => Update.ControlCenterClients(settings.Kassenverzeichnis, newVersionClient));
                            }
                            catch (Exception ex)
                            {
                                logger.Error(ex, $@"Fehler bei 'X3000ControlCenter-Client - Update'");
                                await _dialogCoordinator.ShowMessageAsync(this, "Fehler bei 'X3000ControlCenter-Client - Update'", "X3000ControlCenter-Client konnte nicht aktualisiert werden" + Environment.NewLine + $"Fehler:{ex.Message}" + "\nFür weitere Informationen bitte Logbuch prüfen.");
                            }
                        }
                        #endregion

                        #region X3000 Service Aktualisierung
                        // Service updates are skipped for directories whose Lizenzname starts with
                        // "Demoversion".
                        if (!settings.Lizenzname.StartsWith("Demoversion") && UpdateCheck.X3000Service(settings.X3000ServiceName, settings.Kassenverzeichnis, newVersionCCUpdate, newVersionX3000Service, newVersionGMBFtoRCHb, newVersionCCMonitor))
                        {
                            // The service update runs on a worker thread, so its error message is
                            // opened through the Dispatcher.
                            await Task.Run(async () =>
                            {
                                try
                                {
                                    await Update.X3000ServiceAsync(settings.Kassenverzeichnis, settings.X3000ServiceName);
                                }
                                catch (Exception ex)
                                {
                                    logger.Error(ex, $@"Fehler bei 'X3000Service - Update'");
                                    await Application.Current.Dispatcher.Invoke(() => _dialogCoordinator.ShowMessageAsync(this, "Fehler bei 'X3000Service - Update'", "X3000Service konnte nicht aktualisiert werden" + Environment.NewLine + $"Fehler: {ex.Message}" + "\nFür weitere Informationen bitte Logbuch prüfen."));
                                }
                            });
                        }
                        #endregion
                    }

                    #region Server
                    if (UpdateCheck.ControlCenterServer(APP_VERSION, newVersionServer))
                    {
                        try
                        {
                            await Task.Run(() => Update.ControlCenterServer());

                            Funktionen.Restart("-c version=" + APP_VERSION);
                        }
                        catch (Exception ex)
                        {
                            logger.Error(ex, $@"Fehler bei 'X3000ControlCenter-Server - Update'");
                            await _dialogCoordinator.ShowMessageAsync(this, "Fehler bei 'X3000ControlCenter-Server - Update'", "X3000ControlCenter-Server konnte nicht aktualisiert werden" + Environment.NewLine + $"Fehler: {ex.Message}" + "\nFür weitere Informationen bitte Logbuch prüfen.");
                        }
                    }
                    #endregion

                    #region Prüfung ob eine Aktualisierung verfügbar ist
                    // Rechecked after the updates, so the menu item disappears only when nothing
                    // is left to update. Each flag stops being rechecked once one directory has
                    // set it.
                    bool isUpdate = UpdateCheck.ControlCenterServer(APP_VERSION, newVersionServer);
                    bool isUpdateService = false;
                    bool isUpdateClients = false;

                    foreach (var settings in ConfigurationContainer.Instance.Settings)
                    {
                        #region X3000 ControlCenter Client Prüfung
                        if (isUpdateClients == false)
                        {
                            isUpdateClients = UpdateCheck.ControlCenterClients(settings.Kassenverzeichnis, newVersionClient);
                        }
                        #endregion

                        #region X3000 Service Prüfung
                        if (isUpdateService == false)
                        {
                            isUpdateService = UpdateCheck.X3000Service(settings.X3000ServiceName, settings.Kassenverzeichnis, newVersionCCUpdate, newVersionX3000Service, newVersionGMBFtoRCHb, newVersionCCMonitor);
                        }
                        #endregion
                    }
                    #endregion

                    if (isUpdate || isUpdateClients || isUpdateService)
                    {
                        HamburgerMenuOptionItemUpdateControlCenterIsVisible = true;
                    }
                    else
                    {
                        HamburgerMenuOptionItemUpdateControlCenterIsVisible = false;
                    }
                }
                finally
                {
                    await progressDialogController.CloseAsync();
                }
            }

            // Same wait as in lockUnlock: the dashboard is selected only after the view has reset
            // the index to -1.
            while (_hamburgerMenuSelectedIndex != -1)
            {
                await Task.Delay(100);
            }

            HamburgerMenuSelectedIndex = (int)HamburgerMenuItems.Dashboard;
        }
        #endregion

        #region EventHandler
        /// <summary>
        /// Startup sequence. It loads the configuration, builds the menu, applies the lock state,
        /// checks for new versions, runs the start arguments, starts the timers and then picks the
        /// first page from the arguments.
        /// </summary>
        internal async void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Starts with no selection, so any later selection is a real change.
            HamburgerMenuSelectedIndex = -1;
            await loadConfiguration();

            // Configuration is null only when loadConfiguration hit a fatal read error and has
            // already begun shutting down.
            if (ConfigurationContainer.Instance.Configuration == null)
            {
                return;
            }

            _tabViewModel = new TabViewModel(_dialogCoordinator);

            // Items are inserted at their enum values in ascending order.
            // ObservableCollection.Insert throws when the index is larger than Count, so the enum
            // values must follow this insertion order without gaps.
            HamburgerMenuIconItemCollection.Insert((int)HamburgerMenuItems.Dashboard, new X3000HamburgerMenuIconItem
            {
                Label = "Dashboard",
                Icon = new PackIconMaterial { Kind = PackIconMaterialKind.ViewDashboardOutline },
                Tag = new DashboardTabView { DataContext = _tabViewModel }
            });

            // Extras, settings and update start disabled, matching the items that
            // lockControlCenter disables. Dashboard and Information stay available while locked.
            HamburgerMenuIconItemCollection.Insert((int)HamburgerMenuItems.Extras, new X3000HamburgerMenuIconItem
            {
                Label = "Extras",
                Icon = new PackIconMaterial { Kind = PackIconMaterialKind.PackageVariant },
                IsEnabled = false,
                Tag = new ExtrasTabView { DataContext = _tabViewModel }
            });

            HamburgerMenuIconItemCollection.Insert((int)HamburgerMenuItems.Settings, new X3000HamburgerMenuIconItem
            {
                Label = "Einstellungen",
                Icon = new PackIconMaterial { Kind = PackIconMaterialKind.Tools },
                IsEnabled = false,
                Tag = new SettingsTabView { DataContext = _tabViewModel }
            });

            HamburgerMenuIconItemCollection.Insert((int)HamburgerMenuItems.X3000Update, new X3000HamburgerMenuIconItem
            {
                Label = "PELRIVEX X3000 Update",
                Icon = new PackIconMaterial { Kind = PackIconMaterialKind.TruckDelivery },
                IsEnabled = false,
                Tag = new UpdateView { DataContext = new UpdateViewModel(_dialogCoordinator) }
            });

            HamburgerMenuIconItemCollection.Insert((int)HamburgerMenuItems.Information, new X3000HamburgerMenuIconItem
            {
                Label = "Information",
                Icon = new PackIconMaterial { Kind = PackIconMaterialKind.InformationVariant },
                Tag = new AboutView { DataContext = new AboutViewModel(_dialogCoordinator) }
            });    
            
            // In fullscreen mode the window opens maximized.
            if (ConfigurationContainer.Instance.Configuration.Fullscreen)
            {
                CurrentWindowState = WindowState.Maximized;
            }

            // The window always starts locked. UnlockOnStartUp then unlocks it through the same
            // path that the password dialog uses.
            ConfigurationContainer.Instance.IsLocked = true;

            if (ConfigurationContainer.Instance.Configuration.UnlockOnStartUp)
            {
                unlockControlCenter();
            }

            HamburgerMenuOptionItemUpdateControlCenterIsVisible = false;

            // At startup versions are only compared, never installed. A newer version just shows
            // the update menu item. The check is skipped when offline or when the portal is
            // unreachable.
            if (ControlCenter.HasInternetConnection() && _pelrivexApiClient.IsAlive)
            {
                var progressDialogController = await _dialogCoordinator.ShowProgressAsync(this, string.Empty, "Bitte warten, es wird auf neue Versionen überprüft");
                progressDialogController.SetIndeterminate();
                // Unlike updateControlCenter, this call has no try/finally, so an exception here
                // leaves the progress dialog open and skips the steps below.
                await _pelrivexApiClient.GetAllVersions();

                #region X3000 ControlCentner Server Prüfung
                string newVersionServer = _pelrivexApiClient.Versions.GetValueOrDefault(11, "0.0.0.0");
                bool isUpdate = UpdateCheck.ControlCenterServer(APP_VERSION, newVersionServer);
                #endregion

                #region X3000 ControlCentner Client Prüfung
                string newVersionClient = _pelrivexApiClient.Versions.GetValueOrDefault(14, "0.0.0.0");
                #endregion

                #region X3000  Update Prüfung

                string newVersionCCUpdate = _pelrivexApiClient.Versions.GetValueOrDefault(6, "0.0.0.0");
                #endregion

                #region X3000 Service Prüfung
                string newVersionX3000Service = _pelrivexApiClient.Versions.GetValueOrDefault(7, "0.0.0.0");
                #endregion

                #region GMBF to RCHb Prüfung
                string newVersionGMBFtoRCHb = _pelrivexApiClient.Versions.GetValueOrDefault(15, "0.0.0.0");
                #endregion

                #region X3000ControlCenterMonitor Prüfung
                string newVersionCCMonitor = _pelrivexApiClient.Versions.GetValueOrDefault(18, "0.0.0.0");
                #endregion

                #region Prüfung ob eine Aktualisierung verfügbar ist
                bool isUpdateService = false;
                bool isUpdateClients = false;

                // A flag is no longer checked once any directory has set it. For example, if the
                // first directory needs a client update, later directories are checked only for
                // the service.
                foreach (var settings in ConfigurationContainer.Instance.Settings)
                {
                    #region X3000 ControlCenter Client Prüfung
                    if (isUpdateClients == false)
                    {
                        isUpdateClients = UpdateCheck.ControlCenterClients(settings.Kassenverzeichnis, newVersionClient);
                    }
                    #endregion

                    #region X3000 Service Prüfung
                    if (isUpdateService == false)
                    {
                        isUpdateService = UpdateCheck.X3000Service(settings.X3000ServiceName, settings.Kassenverzeichnis, newVersionCCUpdate, newVersionX3000Service, newVersionGMBFtoRCHb, newVersionCCMonitor);
                    }
                    #endregion
                }
                #endregion

                await progressDialogController.CloseAsync();

                if (isUpdate || isUpdateClients || isUpdateService)
                {
                    HamburgerMenuOptionItemUpdateControlCenterIsVisible = true;
                }
            }

            // Start arguments run before the timers start. "-restart" can therefore shut the
            // application down before any timer runs.
            await processCommandLineArgs(_commandLineArgs);
            _applicationTimer.Start();
            _checkForNewVersions.Start();

            // "-settings" takes precedence over the update switch, and both unlock the window.
            // Only the default branch honours "-minimize".
            if (_commandLineArgs.Select(s => s.ToLower()).Contains("-settings"))
            {
                unlockControlCenter();
                HamburgerMenuSelectedIndex = (int)HamburgerMenuItems.Settings;
            }
            else if (_commandLineArgs.Select(s => s.ToLower()).Contains("-melzerx3000update"))
            {
                unlockControlCenter();
                HamburgerMenuSelectedIndex = (int)HamburgerMenuItems.X3000Update;
            }
            else
            {
                if (_commandLineArgs.Select(s => s.ToLower()).Contains("-minimize"))
                {
                    CurrentWindowState = WindowState.Minimized;
                }

                HamburgerMenuSelectedIndex = (int)HamburgerMenuItems.Dashboard;
            }
        }

        /// <summary>
        /// Enables every menu item, lets the window react, unlocks every dashboard tab and finally
        /// sets the shared flag. _tabViewModel must already exist.
        /// </summary>
        private void unlockControlCenter()
        {
            foreach (var item in HamburgerMenuIconItemCollection)
            {
                item.IsEnabled = true;
            }
            _view.OnControlCenterUnlock();

            foreach (TabItem tabItem in _tabViewModel.DashboardTabItems)
            {
                ((DashboardViewModel)tabItem.DataContext).IsLocked = false;
            }

            ConfigurationContainer.Instance.IsLocked = false;
        }

        /// <summary>
        /// Disables only the extras, settings and update items, leaving dashboard and information
        /// reachable. It then locks the window and every dashboard tab, and finally sets the shared
        /// flag.
        /// </summary>
        private void lockControlCenter()
        {
            HamburgerMenuIconItemCollection[(int)HamburgerMenuItems.Extras].IsEnabled = false;
            HamburgerMenuIconItemCollection[(int)HamburgerMenuItems.Settings].IsEnabled = false;
            HamburgerMenuIconItemCollection[(int)HamburgerMenuItems.X3000Update].IsEnabled = false;
            _view.OnControlCenterLock();

            foreach (TabItem tabItem in _tabViewModel.DashboardTabItems)
            {
                ((DashboardViewModel)tabItem.DataContext).IsLocked = true;
            }

            ConfigurationContainer.Instance.IsLocked = true;
        }

        internal void MainWindow_Closing(object sender, CancelEventArgs e)
        {
        }

        /// <summary>
        /// Receives the arguments of a later started instance. It waits in one-second steps while
        /// an earlier batch is still running, then runs the new batch and minimizes the window if
        /// asked.
        /// </summary>
        internal async void ProcessCommandLine(object sender, SecondInstanceStartedEventArgs e)
        {
            while (_processCommandsIsBusy)
            {
                await Task.Delay(1000);
            }

            await processCommandLineArgs(e.Args);

            if (e.Args.Select(s => s.ToLower()).Contains("-minimize"))
            {
                CurrentWindowState = WindowState.Minimized;
            }
        }

        /// <summary>
        /// Copies the index chosen in the view into the bound property. This is how -1 reaches the
        /// waits in lockUnlock and updateControlCenter.
        /// </summary>
        internal void HamburgerMenuChangeSelectedIndex(object sender, HamburgerMenuSelectedIndexChangedEventArgs e)
        {
            HamburgerMenuSelectedIndex = (int)e.Index;
        }
        #endregion
    }
}
