/*
 * Backs the extras view. It exposes bound state for autostart and scheduled reboot, plus commands
 * that launch helper programs from the configured Kassenverzeichnis, open ini and log files, start
 * and stop the Windows service, rebuild a SQLite file and create desktop shortcuts. SetupCommand,
 * called from the constructor, wires each RelayCommand to one private callback. extrasWindowLoaded
 * has to run before the save callbacks, because it fills the flags, times and frequency that they
 * later read back from the two scheduled tasks and the install directory. Both save callbacks
 * replace their task by deleting it and registering a new one under the same fixed name. Long
 * service waits run on pool threads while MahApps progress and message dialogs are shown on one
 * cached main window.
 */
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using Microsoft.Win32.TaskScheduler;
using NLog;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Principal;
using System.ServiceProcess;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Forms;
using X3000_ControlCenterCommon;
using X3000_ControlCenterFunction;
using X3000ControlCenterServer.Model.Enum;
using X3000ControlCenterServer.Model.Global;
using Application = System.Windows.Application;
using Task = System.Threading.Tasks.Task;

namespace X3000ControlCenterServer.ViewModel
{
    /// <summary>
    /// Every property setter calls OnPropertyChanged even when the value is unchanged, so each
    /// assignment made by a callback refreshes its binding.
    /// </summary>
    public class ExtrasViewModel : MVVMBase
    {
        #region Private Fields
        /// <summary>
        /// Settings handed to the constructor. The callbacks read the install directory, license
        /// name, service name, module items and WKCSetup switch from it each time they run; none of
        /// these is cached in this class.
        /// </summary>
        private ControlCenterSettings _settings;
        private bool _isDemoversion;
        private bool _isAutostartEnabled;
        private bool _isAutostartStartAll;
        private bool _isAutostartStartLokal;
        private bool _isRebootEnabled;
        private DateTime? _taTime;
        private DateTime? _rebootTime;
        /// <summary>
        /// Backing field of RebootFrequency. Only Daily, Weekly and Monthly map to distinct
        /// scheduler triggers. Any other value is saved and loaded as a daily trigger.
        /// </summary>
        private eRebootFrequency _rebootFrequenzy;
        private eRebootDayOfWeek _rebootDayOfWeek;
        /// <summary>
        /// Set by extrasWindowLoaded. It is true only when X3000.exe exists in neither the install
        /// directory nor its wkcsetup subfolder.
        /// </summary>
        private bool _SOLIniIsVisible;
        /// <summary>
        /// Set true by extrasWindowLoaded when an install executable exists and param.ini reads
        /// POSTGRESQL under SQL/DATENBANK. It is set false only when no install executable is
        /// found.
        /// </summary>
        private bool _DBToolsIsVisible;
        #endregion

        #region Public Fields
        /// <summary>
        /// True when the license name starts with "Demoversion". The comparison is case-sensitive
        /// and uses the current culture, and the value is recomputed on every load.
        /// </summary>
        public bool IsDemoversion { get { return _isDemoversion; } set { _isDemoversion = value; OnPropertyChanged("IsDemoversion"); } }

        /// <summary>
        /// Ist der Autostart aktiviert
        /// </summary>
        public bool IsAutostartEnabled { get { return _isAutostartEnabled; } set { _isAutostartEnabled = value; OnPropertyChanged("IsAutostartEnabled"); } }

        /// <summary>
        /// Nach dem Neustart -startall senden
        /// </summary>
        public bool IsAutostartStartAll { get { return _isAutostartStartAll; } set { _isAutostartStartAll = value; OnPropertyChanged("IsAutostartStartAll"); } }

        /// <summary>
        /// Nach dem Neustart -s senden
        /// </summary>
        public bool IsAutostartStartLokal { get { return _isAutostartStartLokal; } set { _isAutostartStartLokal = value; OnPropertyChanged("IsAutostartStartLokal"); } }

        /// <summary>
        /// Ist der Neustart aktiviert
        /// </summary>
        public bool IsRebootEnabled { get { return _isRebootEnabled; } set { _isRebootEnabled = value; OnPropertyChanged("IsRebootEnabled"); } }

        /// <summary>
        /// Uhrzeit der TA-Maintenance
        /// </summary>
        public DateTime? TATime { get { return _taTime; } set { _taTime = value; OnPropertyChanged("TATime"); } }

        /// <summary>
        /// Uhrzeit des Neustarts
        /// </summary>
        public DateTime? RebootTime { get { return _rebootTime; } set { _rebootTime = value; OnPropertyChanged("RebootTime"); } }

        /// <summary>
        /// Frequenz des Neustarts
        /// </summary>
        public eRebootFrequency RebootFrequency { get { return _rebootFrequenzy; } set { _rebootFrequenzy = value; OnPropertyChanged("RebootFrequency"); } }

        /// <summary>
        /// Wochentag des wöchentlichen Neustarts
        /// </summary>
        public eRebootDayOfWeek RebootDayOfWeek { get { return _rebootDayOfWeek; } set { _rebootDayOfWeek = value; OnPropertyChanged("RebootDayOfWeek"); } }

        /// <summary>
        /// Mirrors the install check in extrasWindowLoaded. It is true only when no X3000.exe was
        /// found.
        /// </summary>
        public bool SOLIniIsVisible { get { return _SOLIniIsVisible; } set { _SOLIniIsVisible = value; OnPropertyChanged("SOLIniIsVisible"); } }

        /// <summary>
        /// Only extrasWindowLoaded assigns this, and it depends on both the install check and the
        /// database entry in param.ini.
        /// </summary>
        public bool DBToolsIsVisible { get { return _DBToolsIsVisible; } set { _DBToolsIsVisible = value; OnPropertyChanged("DBToolsIsVisible"); } }
        #endregion

        #region Commands
        /// <summary>
        /// Runs extrasWindowLoaded, which fills the autostart and reboot properties that
        /// SaveAutostartSettingsCmd and SaveRebootSettingsCmd read back.
        /// </summary>
        public RelayCommand ExtrasWindowLoadedCmd { get; set; }

        /// <summary>
        /// Runs createLinks, which hands the module list and install directory to
        /// ControlCenter.CreateIcons.
        /// </summary>
        public RelayCommand CreateIconsCmd { get; set; }

        /// <summary>
        /// Runs createStartLinks. It creates up to three fixed desktop shortcuts and skips each one
        /// whose .lnk file already exists.
        /// </summary>
        public RelayCommand CreateStartIconsCmd { get; set; }

        /// <summary>
        /// Runs killProcesses, which asks for confirmation before calling X3000.KillAllProcesses.
        /// </summary>
        public RelayCommand KillProcessesCmd { get; set; }

        /// <summary>
        /// The start, stop and restart commands all need a non-empty X3000ServiceName, and each
        /// service operation they call is given a 60-second limit.
        /// </summary>
        public RelayCommand StartX3000ServiceCmd { get; set; }

        public RelayCommand StopX3000ServiceCmd { get; set; }

        /// <summary>
        /// Restart is a stop followed by a start. Each step has its own limit, so it can wait up to
        /// twice as long as start or stop alone.
        /// </summary>
        public RelayCommand RestartX3000ServiceCmd { get; set; }

        /// <summary>
        /// Runs startModuleinstellungen, which prefers X3000Moduleinstellungen.exe and falls back
        /// to Moduleinstellungen.exe.
        /// </summary>
        public RelayCommand StartModuleinstellungenCmd { get; set; }

        /// <summary>
        /// Runs repairSQLite. It rebuilds a chosen .sqlite file inside a separate SQLiteRepair
        /// directory and does not replace the selected file.
        /// </summary>
        public RelayCommand SqliteRepairCmd { get; set; }

        /// <summary>
        /// Runs openParamIni, which opens param.ini from the install directory itself. The wkcsetup
        /// subfolder is never used for it.
        /// </summary>
        public RelayCommand OpenParaminiCmd { get; set; }

        /// <summary>
        /// Runs openMobileInterfacesIni, which opens the file under the mobileinterfaces subfolder
        /// of the install directory.
        /// </summary>
        public RelayCommand OpenMobileInterfacesIniCmd { get; set; }

        /// <summary>
        /// Runs openOrdermanSolIni, which opens orderman.ini under the ordermansol subfolder of the
        /// install directory.
        /// </summary>
        public RelayCommand OpenOrdermanSOLIniCmd { get; set; }

        /// <summary>
        /// Runs openDBTools, which launches X3000DatenbankTools.exe from the install directory, or
        /// from its wkcsetup subfolder when WKCSetup is set.
        /// </summary>
        public RelayCommand OpenDBToolsCmd { get; set; }

        /// <summary>
        /// Runs saveAutostartSettings, which rebuilds the logon task from IsAutostartEnabled,
        /// IsAutostartStartAll and IsAutostartStartLokal.
        /// </summary>
        public RelayCommand SaveAutostartSettingsCmd { get; set; }

        /// <summary>
        /// Runs saveRebootSettings, which rebuilds the reboot task from IsRebootEnabled,
        /// RebootTime, RebootFrequency and RebootDayOfWeek.
        /// </summary>
        public RelayCommand SaveRebootSettingsCmd { get; set; }

        /// <summary>
        /// OpenLOGCmd runs openLog for this program's own log file. OpenUpdateLOGCmd runs
        /// openUpdateLog, which picks the newer of two update logs.
        /// </summary>
        public RelayCommand OpenLOGCmd { get; set; }
        public RelayCommand OpenUpdateLOGCmd { get; set; }

        /// <summary>
        /// Runs startFiskalTools, the only launcher here that asks for an elevated start.
        /// </summary>
        public RelayCommand StartFiskalToolsCmd { get; set; }
        #endregion

        /// <summary>
        /// Read once, when the class is first used. Every dialog in this class is shown on this
        /// window, and the "as" cast leaves it null if the main window is not a MetroWindow at that
        /// moment.
        /// </summary>
        private static MetroWindow _mainWindow = Application.Current.MainWindow as MetroWindow;
        /// <summary>
        /// Named logger shared by all instances. Callbacks log starts at Info and failures at Error
        /// or Warn.
        /// </summary>
        private static NLog.Logger logger = LogManager.GetLogger("ControlCenterLogger");
        /// <summary>
        /// Only stores the settings and creates the commands. No file, service or scheduler access
        /// happens until a command runs.
        /// </summary>
        public ExtrasViewModel(ControlCenterSettings settings)
        {
            _settings = settings;
            SetupCommand();
        }

        #region Callbacks
        /// <summary>
        /// Callback für Autostart/Neustart/Icons erstellen
        /// </summary>
        /// <param name="obj"></param>
        public void extrasWindowLoaded(object obj)
        {
            // Only reads state here: file checks decide which ini and tool buttons show, and the
            // two named scheduled tasks decide the autostart and reboot fields. Nothing is created
            // or deleted.
            logger.Info("****Extras******");
            // Prüfen ob Demoversion?
            IsDemoversion = _settings.Lizenzname.StartsWith("Demoversion");
            // TA-Updatezeit holen
            TATime = _settings.TAUhrzeit;
            // Ist Kasseinstallation vorhanden -> INI-Files
            if (File.Exists(Path.Combine(_settings.Kassenverzeichnis, "X3000.exe")) ||
                File.Exists(Path.Combine(_settings.Kassenverzeichnis, "wkcsetup", "X3000.exe")))
            {
                // Kassen-Inst. -> SOL-INI nicht anzeigen
                SOLIniIsVisible = false;
                // param.ini is read only after one of the two X3000.exe locations has been found,
                // and it is always taken from the install directory itself, even when the exe was
                // found in wkcsetup.
                IniFile paramIni = new IniFile(Path.Combine(_settings.Kassenverzeichnis, "param.ini"));
                // Exact, case-sensitive match. A different value, for example lower-case
                // "postgresql", leaves DBToolsIsVisible with whatever value it already had.
                if (paramIni.ReadValue("SQL", "DATENBANK") == "POSTGRESQL")
                {
                    DBToolsIsVisible = true;
                }
            }
            else
            {
                // Keine Kassen-Inst. -> SOL-INI anzeigen
                SOLIniIsVisible = true;
                // In the no-install case the database tools are hidden regardless of any param.ini
                // content.
                DBToolsIsVisible = false;
            }
            // Autostart und Reboot ermitteln
            using (TaskService ts = new TaskService())
            {
                // The name must match the one saveAutostartSettings registers. A null result means
                // autostart is off, and the three autostart flags are then left as they were.
                Microsoft.Win32.TaskScheduler.Task task = ts.GetTask("X3000ControlCenter-Server Task");
                // Autostart-Aufgabe
                if (task != null)
                {
                    // Autostart steht auf Aktiv
                    IsAutostartEnabled = true;
                    // The cast expects the first action to be an ExecAction, which is the only
                    // action saveAutostartSettings adds. Its argument string holds the start
                    // switch.
                    ExecAction a = (ExecAction)task.Definition.Actions.First();
                    // -startall is tested first because the string "-startall" also contains "-s".
                    // For example, "2 -minimize -startall" would otherwise set the local flag.
                    // With neither switch present, both flags keep their previous values.
                    if (a.Arguments.Contains("-startall"))
                    {
                        IsAutostartStartAll = true;
                    }
                    else if (a.Arguments.Contains("-s"))
                    {
                        IsAutostartStartLokal = true;
                    }
                }
                // The same variable is reused for the reboot task, looked up under the name
                // saveRebootSettings registers.
                task = ts.GetTask("X3000ControlCenter-Server Reboot Task");
                if (task != null)
                {
                    // Reboot steht auf Aktiv
                    IsRebootEnabled = true;
                    // Only the first trigger is read; saveRebootSettings adds exactly one per
                    // task.
                    Microsoft.Win32.TaskScheduler.Trigger t = task.Definition.Triggers.First();
                    // StartBoundary holds the date on which the task was saved plus the chosen
                    // time. Saving again uses only its time of day, so the stored date does not
                    // carry over.
                    RebootTime = t.StartBoundary;
                    // Maps the scheduler trigger type back to the enum that saveRebootSettings
                    // switches on, so a load followed by a save keeps the same kind of trigger.
                    switch (t.TriggerType)
                    {
                        case TaskTriggerType.Daily:
                            RebootFrequency = eRebootFrequency.Daily;
                            break;
                        case TaskTriggerType.Weekly:
                            RebootFrequency = eRebootFrequency.Weekly;
                            // The cast is valid because the type is Weekly. A trigger set to
                            // several weekdays is shown as Montag, through the converter's
                            // fallback.
                            RebootDayOfWeek = convertToRebootDayOfWeek(((WeeklyTrigger)t).DaysOfWeek);
                            break;
                        case TaskTriggerType.Monthly:
                            RebootFrequency = eRebootFrequency.Monthly;
                            break;
                        // Any other trigger type, such as a logon or boot trigger, is shown as
                        // Daily, and saving then writes a daily trigger.
                        default:
                            RebootFrequency = eRebootFrequency.Daily;
                            break;
                    }
                }
                else
                {
                    // With RebootTime cleared, saveRebootSettings refuses to save until a time has
                    // been picked again.
                    IsRebootEnabled = false;
                    RebootTime = null;
                }
            }
        }

        /// <summary>
        /// Konvertiert den Wochentag der Aufgabenplanung auf einen eRebootDayOfWeek Typ
        /// </summary>
        /// <param name="daysOfWeek"></param>
        /// <returns></returns>
        private eRebootDayOfWeek convertToRebootDayOfWeek(DaysOfTheWeek daysOfWeek)
        {
            // DaysOfTheWeek is a flags enum, so only single-day values hit a case. For example,
            // Monday|Friday matches none and returns the Montag fallback below.
            switch (daysOfWeek)
            {
                case DaysOfTheWeek.Monday:
                    return eRebootDayOfWeek.Montag;
                case DaysOfTheWeek.Tuesday:
                    return eRebootDayOfWeek.Dienstag;
                case DaysOfTheWeek.Wednesday:
                    return eRebootDayOfWeek.Mittwoch;
                case DaysOfTheWeek.Thursday:
                    return eRebootDayOfWeek.Donnerstag;
                case DaysOfTheWeek.Friday:
                    return eRebootDayOfWeek.Freitag;
                case DaysOfTheWeek.Saturday:
                    return eRebootDayOfWeek.Samstag;
                case DaysOfTheWeek.Sunday:
                    return eRebootDayOfWeek.Sonntag;
            }

            // Fallback for empty or combined day sets; it keeps the weekly selection valid instead
            // of throwing.
            return eRebootDayOfWeek.Montag;
        }

        /// <summary>
        /// Callback für "Moduleinstellungen" Button
        /// </summary>
        /// <param name="obj"></param>
        private async void startModuleinstellungen(object obj)
        {
            // Same directory rule as openDBTools and startFiskalTools: WKCSetup appends the
            // wkcsetup subfolder, so D:\App becomes D:\App\wkcsetup.
            string kassendir = _settings.Kassenverzeichnis;
            if (_settings.WKCSetup)
            {
                kassendir += "\\wkcsetup";
            }
            try
            {
                ProcessStartInfo psi = new ProcessStartInfo();
                // The fallback name is not checked. If neither exe exists, Process.Start throws
                // and the catch logs the error and shows a dialog.
                if (System.IO.File.Exists(kassendir + "\\X3000Moduleinstellungen.exe"))
                {
                    psi.FileName = kassendir + "\\X3000Moduleinstellungen.exe";
                }
                else
                {
                    psi.FileName = kassendir + "\\Moduleinstellungen.exe";
                }
                // Starts the program with its own folder as working directory rather than this
                // process's current directory.
                psi.WorkingDirectory = kassendir;
                Process.Start(psi);
            }
            catch (Exception ex)
            {
                // The exception is logged in full, but the dialog shows only a fixed text without
                // the exception message.
                logger.Error(ex, "Moduleinstellungen konnten nicht gestartet werden");
                await DialogManager.ShowMessageAsync(_mainWindow, "Fehler!",
                                                     "Moduleinstellungen konnten nicht gestartet werden...");
            }
        }

        /// <summary>
        /// Callback für "Öffne param.ini" Button
        /// </summary>
        /// <param name="obj"></param>
        private void openParamIni(object obj)
        {
            // The path is built by string concatenation, so a Kassenverzeichnis that ends in a
            // backslash yields a doubled separator.
            logger.Info("Open " + _settings.Kassenverzeichnis + "\\param.ini");
            try
            {
                // Opens the file by passing its path to Process.Start. Any failure is only logged;
                // the user sees no dialog.
                Process.Start(_settings.Kassenverzeichnis + "\\param.ini");
            }
            catch
            {
                logger.Error("Param.ini konnte nicht geöffnet werden | Pfad: " + _settings.Kassenverzeichnis + "\\param.ini");
            }
        }

        /// <summary>
        /// Callback für "Öffne mobileinterfaces.ini" Button
        /// </summary>
        /// <param name="obj"></param>
        private void openMobileInterfacesIni(object obj)
        {
            logger.Info("Open " + _settings.Kassenverzeichnis + "\\mobileinterfaces\\mobileinterfaces.ini");

            try
            {
                // Same pattern as openParamIni, with the file in the mobileinterfaces subfolder.
                // Failures are only logged.
                Process.Start(_settings.Kassenverzeichnis + "\\mobileinterfaces\\mobileinterfaces.ini");
            }
            catch
            {
                logger.Error("mobileinterfaces.ini konnte nicht geöffnet werden | Pfad: " + _settings.Kassenverzeichnis + "\\mobileinterfaces\\mobileinterfaces.ini");
            }
        }

        /// <summary>
        /// Callback für "Öffne orderman.ini" Button
        /// </summary>
        /// <param name="obj"></param>
        private void openOrdermanSolIni(object obj)
        {
            logger.Info("Open " + _settings.Kassenverzeichnis + "\\ordermansol\\orderman.ini");

            try
            {
                // Same pattern as openParamIni, with the file in the ordermansol subfolder.
                // Failures are only logged.
                Process.Start(_settings.Kassenverzeichnis + "\\ordermansol\\orderman.ini");
            }
            catch
            {
                logger.Error("orderman.ini konnte nicht geöffnet werden | Pfad: " + _settings.Kassenverzeichnis + "\\ordermansol\\orderman.ini");
            }
        }

        /// <summary>
        /// Callback für "Öffne X3000DatenbankTools" Button
        /// </summary>
        /// <param name="obj"></param>
        private void openDBTools(object obj)
        {
            string kassendir = _settings.Kassenverzeichnis;
            if (_settings.WKCSetup)
            {
                kassendir += "\\wkcsetup";
            }
            // Unlike openParamIni, this honours WKCSetup and looks in the wkcsetup subfolder.
            logger.Info("Open " + kassendir + "\\X3000DatenbankTools.exe");
            try
            {
                ProcessStartInfo psi = new ProcessStartInfo();
                psi.FileName = kassendir + "\\X3000DatenbankTools.exe";
                psi.WorkingDirectory = kassendir;
                // No elevation is requested here, and failures reach only the log, with no dialog.
                Process.Start(psi);
            }
            catch
            {
                logger.Error("X3000DatenbankTools.exe konnte nicht geöffnet werden | Pfad: " + kassendir + "\\X3000DatenbankTools.exe");
            }

        }

        /// <summary>
        /// Callback für X3000 Service - START (Windows Service Control - start)
        /// </summary>
        /// <param name="obj"></param>
        private async void startX3000Service(object obj)
        {
            // An empty service name counts as "not installed" and returns before any progress
            // dialog opens.
            if (String.IsNullOrEmpty(_settings.X3000ServiceName))
            {
                await DialogManager.ShowMessageAsync(_mainWindow, "Fehler bei 'X3000Service - Start'", "X3000Service wurde noch nicht installiert!");
                return;
            }

            // Turns off show and hide animations for the progress dialog and for both result
            // messages, which all reuse this settings object.
            var dialogSettings = new MetroDialogSettings()
            {
                AnimateShow = false,
                AnimateHide = false
            };

            ProgressDialogController progressDialogController = await DialogManager.ShowProgressAsync(_mainWindow,
                                                                                                      "X3000Service - Start",
                                                                                                      "Bitte warten, X3000Service wird gestartet...",
                                                                                                      settings: dialogSettings);
            // The service call reports no progress, so the bar is set to indeterminate for the
            // whole wait.
            progressDialogController.SetIndeterminate();

            // The wait runs on a pool thread, so the UI thread is not blocked during the
            // up-to-60-second service operation.
            await Task.Run(async () =>
            {
                try
                {
                    await ServiceManager.StartServiceAsync(_settings.X3000ServiceName, 60); // bis zu 1 Minuten auf den Start warten

                    // Dialogs must be shown on the UI thread. Dispatcher.Invoke with an async
                    // lambda returns that lambda's Task, and awaiting it means the finally block
                    // closes the progress dialog only after the message task has completed.
                    await Application.Current.Dispatcher.Invoke(async () =>
                    {
                        await DialogManager.ShowMessageAsync(_mainWindow, "X3000Service - Start", "X3000Service wurde gestartet", settings: dialogSettings);
                    });
                }
                catch (Exception ex)
                {
                    await Application.Current.Dispatcher.Invoke(async () =>
                    {
                        // The exception message is added to the dialog text on a new line after a
                        // fixed prefix.
                        await DialogManager.ShowMessageAsync(_mainWindow, "Fehler bei 'X3000Service - Start'", "X3000Service konnte nicht gestartet werden." + Environment.NewLine + "Fehler: " + ex.Message, settings: dialogSettings);
                    });
                }
                finally
                {
                    // Runs on both success and failure, so the progress dialog is closed after
                    // either message.
                    await progressDialogController?.CloseAsync();
                }
            });
        }

        /// <summary>
        /// Callback für X3000 Service - STOP (Windows Service Control - stop)
        /// </summary>
        /// <param name="obj"></param>
        private async void stopX3000Service(object obj)
        {
            // Same guard as the start callback: an empty service name stops here with a message.
            if (String.IsNullOrEmpty(_settings.X3000ServiceName))
            {
                await DialogManager.ShowMessageAsync(_mainWindow, "Fehler bei 'X3000Service - Stop'", "X3000_Service wurde noch nicht installiert!");
                return;
            }

            var dialogSettings = new MetroDialogSettings()
            {
                AnimateShow = false,
                AnimateHide = false
            };


            ProgressDialogController progressDialogController = await DialogManager.ShowProgressAsync(_mainWindow,
                                                                                                      "X3000Service - Stop",
                                                                                                      "Bitte warten, X3000Service wird beendet...",
                                                                                                      settings: dialogSettings);
            progressDialogController.SetIndeterminate();

            await Task.Run(async () =>
            {
                try
                {
                    // Same structure as startX3000Service, but the call is StopServiceAsync with
                    // the same 60-second limit.
                    await ServiceManager.StopServiceAsync(_settings.X3000ServiceName, 60); // bis zu 1 Minuten auf das Stoppen warten

                    await Application.Current.Dispatcher.Invoke(async () =>
                    {
                        await DialogManager.ShowMessageAsync(_mainWindow, "X3000Service - Stop", "X3000Service wurde beendet", settings: dialogSettings);
                    });
                }
                catch (Exception ex)
                {
                    await Application.Current.Dispatcher.Invoke(async () =>
                    {
                        // The failure text includes the exception message, just as in the start
                        // callback.
                        await DialogManager.ShowMessageAsync(_mainWindow, "Fehler bei 'X3000Service - Stop'", "X3000Service konnte nicht beendet werden." + Environment.NewLine + "Fehler: " + ex.Message, settings: dialogSettings);
                    });
                }
                finally
                {
                    await progressDialogController?.CloseAsync();
                }
            });
        }

        /// <summary>
        /// Callback für X3000 Service - RESTART (Windows Service Control - restart)
        /// </summary>
        /// <param name="obj"></param>
        private async void restartX3000Service(object obj)
        {
            // Same guard as start and stop. Nothing is touched when no service name is configured.
            if (String.IsNullOrEmpty(_settings.X3000ServiceName))
            {
                await DialogManager.ShowMessageAsync(_mainWindow, "Fehler bei 'X3000Service - Restart'", "X3000_Service wurde noch nicht installiert!");
                return;
            }

            var dialogSettings = new MetroDialogSettings()
            {
                AnimateShow = false,
                AnimateHide = false
            };

            ProgressDialogController progressDialogController = await DialogManager.ShowProgressAsync(_mainWindow,
                                                                                                      "X3000Service - Restart",
                                                                                                      "Bitte warten, X3000Service wird neu gestartet...",
                                                                                                      settings: dialogSettings);
            progressDialogController.SetIndeterminate();
            await Task.Run(async () =>
            {
                try
                {

                    // Stop and start run in sequence, each with its own 60-second limit. If the
                    // stop throws, the start is skipped and the catch reports the restart as
                    // failed.
                    await ServiceManager.StopServiceAsync(_settings.X3000ServiceName, 60);
                    await ServiceManager.StartServiceAsync(_settings.X3000ServiceName, 60); // bis zu 1 Minuten auf den Start warten

                    await Application.Current.Dispatcher.Invoke(async () =>
                    {
                        await DialogManager.ShowMessageAsync(_mainWindow, "X3000Service - Restart", "X3000Service wurde neu gestartet", settings: dialogSettings);
                    });
                }
                catch (Exception ex)
                {
                    await Application.Current.Dispatcher.Invoke(async () =>
                    {
                        await DialogManager.ShowMessageAsync(_mainWindow, "Fehler bei 'X3000Service - Restart'", "X3000Service konnte nicht neu gestartet werden." + Environment.NewLine + "Fehler: " + ex.Message, settings: dialogSettings);
                    });
                }
                finally
                {
                    await progressDialogController?.CloseAsync();
                }
            });
        }

        /// <summary>
        /// Callback für "SQLite Repair" Button
        /// </summary>
        /// <param name="obj"></param>
        private async void repairSQLite(object obj)
        {
            // clsReadParam signals problems through ErrorNumber. -1 is treated as a missing
            // param.ini and -2 as a read error; any other value lets the repair continue.
            clsReadParam paramReader = new clsReadParam(_settings.Kassenverzeichnis + "\\param.ini");
            if (paramReader.ErrorNumber == -1)
            {
                await DialogManager.ShowMessageAsync(_mainWindow, "Fehler bei 'SQLite Repair'", "Datei param.ini ist nicht vorhanden\nPfad: " + _settings.Kassenverzeichnis + "\\param.ini");
                return;
            }

            if (paramReader.ErrorNumber == -2)
            {
                await DialogManager.ShowMessageAsync(_mainWindow, "Fehler bei 'SQLite Repair'", "Fehler beim Lesen der param.ini\nPfad: " + _settings.Kassenverzeichnis + "\\param.ini");
                return;
            }

            string sqlitePath = String.Empty;
            // Datei zum bearbeiten wählen
            OpenFileDialog dlg = new OpenFileDialog();
            // The file dialog opens in the SQLite path configured in param.ini, or in the install
            // directory when that entry is empty.
            if (String.IsNullOrEmpty(paramReader.FiskalPfadSqlite))
            {
                dlg.InitialDirectory = _settings.Kassenverzeichnis;
            }
            else
            {
                dlg.InitialDirectory = paramReader.FiskalPfadSqlite;
            }
            dlg.Filter = "sqlite files (*.sqlite)|*.sqlite";

            // Makes the dialog refuse names of files or folders that do not exist, so a returned
            // file normally exists when the check below runs.
            dlg.CheckFileExists = true;
            dlg.CheckPathExists = true;

            // ShowDialog is modal and blocks the UI thread until the user chooses. Any result
            // other than OK aborts the repair with a message.
            if (dlg.ShowDialog() == DialogResult.OK)
            {
                sqlitePath = dlg.FileName;
            }
            else
            {
                await DialogManager.ShowMessageAsync(_mainWindow, "Fehler bei 'SQLite Repair'", "Es wurde keine Datei ausgewählt. SQLite-Repair wird abgebrochen");
                return;
            }

            // check sqlite file
            if (!File.Exists(sqlitePath))
            {
                // A second existence check covers the file disappearing between the dialog and
                // this point.
                logger.Warn("Pfad Sqlite Pfad: \"" + sqlitePath + "\" wurde nicht gefunden");
                await DialogManager.ShowMessageAsync(_mainWindow, "Fehler bei 'SQLite Repair'", "Das ausgewählte SQLite-File ist nicht vorhanden\nPfad: " + sqlitePath);
                return;
            }

            // check for started fiskaltrust-service
            ServiceController fiskaltrustservice = null;
            try
            {
                // Looks for an installed service named with a fixed prefix plus the
                // FiskalCashboxID from param.ini. With no match the variable stays null, and the
                // later stop and restart steps are skipped.
                fiskaltrustservice = ServiceController.GetServices().Where(s => s.ServiceName == "fiskaltrust-" + paramReader.FiskalCashboxID).FirstOrDefault();
            }
            catch (Exception ex)
            {
                logger.Error(ex, "Fiskaltrustdienst konnte nicht ermittelt werden");
                // An exception while listing services aborts the repair before any dialog or file
                // change.
                await DialogManager.ShowMessageAsync(_mainWindow, "Fehler bei 'SQLite Repair'", "Fiskaltrustdienst konnte nicht ermittelt werden.\nSQLite-Repair wird abgebrochen");
                return;
            }

            string progressDialogMessage = "Bitte warten, SQLite Repair beginnt in kürze...";
            // The message text grows step by step. Each stage appends a line and sends the whole
            // text again, so the dialog shows a running log of the repair.
            ProgressDialogController controller = await DialogManager.ShowProgressAsync(_mainWindow, "Sqlite Repair", progressDialogMessage);
            controller.SetIndeterminate();

            // stop fiskaltrust-Dienst if running
            if (fiskaltrustservice != null)
            {
                progressDialogMessage = progressDialogMessage + "\nFiskaltrustdienst \"" + fiskaltrustservice.ServiceName + "\" wird beendet...";
                controller.SetMessage(progressDialogMessage);

                // The stop runs on a pool thread and returns a bool instead of throwing, so the
                // code below, back on the UI thread, can close the progress dialog and abort.
                bool stopped = await Task.Run(async () =>
                {
                    try
                    {
                        await ServiceManager.StopServiceAsync(fiskaltrustservice.ServiceName, 60); // bis zu 1 Minuten auf das Stoppen warten
                        return true;
                    }
                    catch (Exception ex)
                    {
                        logger.Error(ex, "Fiskaltrustdienst konnte nicht gestoppt werden");
                        await Application.Current.Dispatcher.Invoke(async () =>
                        {
                            await DialogManager.ShowMessageAsync(_mainWindow, "Fehler bei 'SQLite Repair'", "Fiskaltrustdienst konnte nicht gestoppt werden.\nSQLite-Repair wird abgebrochen");
                        });
                        return false;
                    }
                });

                // If the stop failed, the error message has already been shown inside the lambda,
                // so only the progress dialog is closed here.
                if (!stopped)
                {
                    await controller.CloseAsync();
                    return;
                }
            }

            // create SQLite-Repair-Directory
            string repairDir = Directory.GetParent(Directory.GetCurrentDirectory()).FullName + "\\SQLiteRepair";
            // repairDir is the parent of the current directory plus SQLiteRepair. For example, a
            // current directory of D:\App\Server gives D:\App\SQLiteRepair.
            progressDialogMessage = progressDialogMessage + "\nOrdner \"" + repairDir + "\" wird erstellt...";
            controller.SetMessage(progressDialogMessage);
            try
            {
                // Any earlier repair directory is deleted with all of its contents, so the output
                // of a previous repair is lost when a new one starts.
                if (Directory.Exists(repairDir))
                {
                    Directory.Delete(repairDir, true);
                }
                // A copy of the selected database, named original.sqlite, and sqlite3.exe from the
                // current directory are placed here. Both commands below use this as working
                // directory and name the copies by bare file name.
                Directory.CreateDirectory(repairDir);
                // copy broken sqlite file
                File.Copy(sqlitePath, repairDir + "\\original.sqlite");

                // copy sqlite3
                File.Copy(Directory.GetCurrentDirectory() + "\\sqlite3.exe", repairDir + "\\sqlite3.exe");
            }
            catch (Exception ex)
            {
                // Closes the progress dialog, then logs and reports. Each failure path below uses
                // the same close, log, report order.
                await controller.CloseAsync();
                logger.Error(ex, "Fehler beim Kopieren (Funktion SQLite-Repair)");
                await DialogManager.ShowMessageAsync(_mainWindow, "Fehler bei 'SQLite Repair'", "SQLite-Datei konnte nicht ins Repair-Verzeichnis kopiert werden.\nSQLite-Repair wird abgebrochen");
                return;
            }

            // .dump - run SQLite
            try
            {
                progressDialogMessage = progressDialogMessage + "\nSQLite dump ausführen...";
                controller.SetMessage(progressDialogMessage);
                // Pipes the .dump command into sqlite3 and writes its SQL output to repariert.sql.
                // cmd.exe is needed because the pipe and the > redirection are shell syntax; /C
                // ends cmd when the command finishes.
                string strCmdText = @"/C echo .dump | sqlite3 original.sqlite > repariert.sql";
                Process process = new Process();
                process.StartInfo.FileName = "cmd.exe";
                process.StartInfo.Arguments = strCmdText;
                process.StartInfo.WorkingDirectory = repairDir;
                process.Start();
                // Polls HasExited once per second. The sleep runs on a pool thread through
                // StartNew, so the UI thread only awaits. The exit code is not read.
                while (!process.HasExited)
                {
                    // warten bis Prozess fertig
                    await Task.Factory.StartNew(() =>
                    {
                        System.Threading.Thread.Sleep(1000);
                    });
                }
                // The Process object is released once the dump has finished. repariert.sql is the
                // only output the next step depends on.
                process.Dispose();
            }
            catch (Exception ex)
            {
                await controller.CloseAsync();
                logger.Error(ex, "Datenbank Dump konnte nicht ausgeführt werden (Funktion SQLite-Repair)");
                await DialogManager.ShowMessageAsync(_mainWindow, "Fehler bei 'SQLite Repair'", "Datenbank Dump konnte nicht ausgeführt werden.\nSQLite-Repair wird abgebrochen");
                return;
            }

            // -init - run SQLite
            try
            {
                progressDialogMessage = progressDialogMessage + "\nSQLite-File neu erstellen...";
                controller.SetMessage(progressDialogMessage);
                // Replays repariert.sql into a new file, neu.sqlite, through -init. The trailing
                // .exit ends sqlite3 after the script instead of waiting for interactive input.
                string strCmdText = @"/C sqlite3.exe -init repariert.sql neu.sqlite .exit";
                Process process = new Process();
                process.StartInfo.FileName = "cmd.exe";
                process.StartInfo.Arguments = strCmdText;
                process.StartInfo.WorkingDirectory = repairDir;
                process.Start();
                // Same one-second polling as for the dump, so the rebuild has to finish before the
                // result check below.
                while (!process.HasExited)
                {
                    // warten bis Prozess fertig
                    await Task.Factory.StartNew(() =>
                    {
                        System.Threading.Thread.Sleep(1000);
                    });
                }
                process.Dispose();
            }
            catch (Exception ex)
            {
                await controller.CloseAsync();
                logger.Error(ex, "SQLite-File konnte nicht erstellt werden (Funktion SQLite-Repair)");
                await DialogManager.ShowMessageAsync(_mainWindow, "Fehler bei 'SQLite Repair'", "SQLite-File konnte nicht neu erstellt werden.\nSQLite-Repair wird abgebrochen");
                return;
            }

            // check for result neu.sqlite
            progressDialogMessage = progressDialogMessage + "\nSQLite Repair wird beendet...";
            controller.SetMessage(progressDialogMessage);
            // Success is judged only by neu.sqlite existing. It is renamed to the selected file's
            // name; for example, picking D:\Data\store.sqlite leaves
            // D:\App\SQLiteRepair\store.sqlite beside original.sqlite.
            if (File.Exists(repairDir + "\\neu.sqlite"))
            {
                File.Move(repairDir + "\\neu.sqlite", repairDir + "\\" + Path.GetFileName(sqlitePath));
                // The intermediate dump is removed only on success. On failure it stays in
                // repairDir with original.sqlite.
                if (File.Exists(repairDir + "\\repariert.sql"))
                {
                    File.Delete(repairDir + "\\repariert.sql");
                }
                await controller.CloseAsync();
                // The message names the rebuilt file and its directory, because the selected
                // database itself is not overwritten.
                await DialogManager.ShowMessageAsync(_mainWindow, "SQLite Repair", "SQLite-Repair erfolgreich!\nRepariertes Sqlite-File: " + Path.GetFileName(sqlitePath) + "\nVerzeichnis: " + repairDir);
            }
            else
            {
                await controller.CloseAsync();
                // With no rebuilt file the repair stops here, and the service that was stopped is
                // not offered a restart.
                logger.Error("neu.sqlite nicht vorhanden (Funktion SQLite-Repair)");
                await DialogManager.ShowMessageAsync(_mainWindow, "Fehler bei 'SQLite Repair'", "Neu erstelltes SQLite-File ist nicht vorhanden\nSQLite-Repair wird abgebrochen");
                return;
            }

            // ask for fiskaltrust-start if stopped
            if (fiskaltrustservice != null)
            {
                // ServiceController caches Status, so Refresh is needed to read the state after
                // the stop above.
                fiskaltrustservice.Refresh();
            }
            // The restart question is asked only when the service was found and is now stopped. If
            // it was never found, nothing further happens.
            if (fiskaltrustservice != null && fiskaltrustservice.Status == ServiceControllerStatus.Stopped)
            {
                // ask for fiskaltrust-service start
                var fiskallogsettings = new MetroDialogSettings()
                {
                    AffirmativeButtonText = "Ja",
                    NegativeButtonText = "Nein",
                    AnimateHide = true,
                    AnimateShow = false,
                    DefaultButtonFocus = MessageDialogResult.Affirmative
                };
                var result = await DialogManager.ShowMessageAsync(_mainWindow,
                                    "Fiskaltrust - Start",
                                    "Soll der Fiskaltrust-Dienst wieder gestartet werden?",
                                    MessageDialogStyle.AffirmativeAndNegative, fiskallogsettings);
                // Only an explicit Ja starts the service again. Nein or any other result leaves it
                // stopped.
                if (result == MessageDialogResult.Affirmative)
                {
                    // The start runs on a pool thread. On failure the error is logged and shown,
                    // and the return only leaves the lambda, which is the last step anyway.
                    await Task.Run(async () =>
                    {
                        try
                        {
                            await ServiceManager.StartServiceAsync(fiskaltrustservice.ServiceName, 60); // bis zu 1 Minuten auf den Start warten
                        }
                        catch (Exception ex)
                        {
                            logger.Error(ex, "Fiskaltrustdienst konnte nicht gestartet werden");
                            await Application.Current.Dispatcher.Invoke(async () =>
                            {
                                await DialogManager.ShowMessageAsync(_mainWindow, "Fehler bei 'Fiskaltrust - Start'", "Fiskaltrustdienst konnte nicht gestartet werden.\nSQLite-Repair wird abgebrochen");
                            });
                            return;
                        }
                    });
                }
            }


        }

        /// <summary>
        /// Callback für "Fiskal-Tools" Button
        /// </summary>
        /// <param name="obj"></param>
        private async void startFiskalTools(object obj)
        {
            // Prefers X3000FiskalTools.exe in the install directory, or in wkcsetup, and falls
            // back to RKSV_Tools.exe.
            string kassendir = _settings.Kassenverzeichnis;
            string toolName = "X3000FiskalTools.exe";
            if (_settings.WKCSetup)
            {
                kassendir += "\\wkcsetup";
            }
            if (!System.IO.File.Exists(kassendir + "\\" + toolName))
            {
                // The fallback name is not checked for existence; a missing file surfaces as an
                // exception in Process.Start below.
                toolName = "RKSV_Tools.exe";
            }
            try
            {
                ProcessStartInfo psi = new ProcessStartInfo();
                psi.FileName = kassendir + "\\" + toolName ;
                psi.WorkingDirectory = kassendir;
                // The runas verb requests an elevated start. Any exception from Process.Start,
                // including a refused start, is caught below.
                psi.Verb = "runas";
                Process.Start(psi);
            }
            catch (Exception ex)
            {
                // Here the dialog is shown before the error is logged, the reverse of the order in
                // startModuleinstellungen.
                await DialogManager.ShowMessageAsync(_mainWindow, "Fehler!",
                                                     "Fiskal-Tools konnten nicht gestartet werden...");
                logger.Error(ex, "Fiskal-Tools konnten nicht gestartet werden");
            }
        }

        /// <summary>
        /// Create Shortcuts for "Start-Exe", Autostart and Modulelinks on Desktop
        /// </summary>
        /// <param name="obj"></param>
        private void createLinks(object obj)
        {
            // All shortcut work is delegated. Exceptions from CreateIcons are not caught here, so
            // the info line is written only when it returns normally.
            ControlCenter.CreateIcons(_settings.ModulItems, _settings.Kassenverzeichnis);
            logger.Info("Create Shortcuts completed");
        }

        /// <summary>
        /// Callback für "Start Links erstellen" Button
        /// </summary>
        /// <param name="obj"></param>
        private void createStartLinks(object obj)
        {
            // All three shortcuts are written to the current user's desktop folder.
            var desktopDir = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
            try
            {
                // Creates a COM object from a fixed CLSID and uses it through dynamic. Its
                // CreateShortcut and Save calls are resolved at run time, so a missing member
                // surfaces as an exception in the catch below.
                Type shellType = Type.GetTypeFromCLSID(new Guid("72C24DD5-D70A-438B-8A42-98424B88AFB8"));
                dynamic shell = Activator.CreateInstance(shellType);

                // X3000ControlCenter-Server.lnk
                string shortcut = desktopDir + "\\X3000ControlCenter-Server.lnk";
                // An existing shortcut is never overwritten or updated; only missing ones are
                // created. A changed target therefore takes effect only after the old .lnk has
                // been deleted.
                if (!System.IO.File.Exists(shortcut))
                {
                    dynamic lnk = shell.CreateShortcut(shortcut);
                    lnk.Description = "X3000ControlCenter-Server";
                    lnk.WorkingDirectory = "C:\\MFSERVER\\X3000ControlCenterServer";
                    // All three shortcuts use the same fixed executable path and working
                    // directory. They differ only in file name, description and arguments.
                    lnk.TargetPath = "C:\\MFSERVER\\X3000ControlCenterServer\\X3000ControlCenterServer.exe";
                    lnk.Arguments = String.Empty;
                    lnk.Save();
                    logger.Info("Verknüpfung X3000ControlCenterServer wurde erstellt");
                }

                // X3000 start.lnk
                shortcut = desktopDir + "\\PELRIVEX X3000 START.lnk";
                // The start shortcut passes -startall, the same switch the autostart task can add
                // and that extrasWindowLoaded detects.
                if (!System.IO.File.Exists(shortcut))
                {
                    dynamic lnk = shell.CreateShortcut(shortcut);
                    lnk.Description = "PELRIVEX X3000 Start";
                    lnk.WorkingDirectory = "C:\\MFSERVER\\X3000ControlCenterServer";
                    lnk.TargetPath = "C:\\MFSERVER\\X3000ControlCenterServer\\X3000ControlCenterServer.exe";
                    lnk.Arguments = "-startall -minimize";
                    lnk.Save();
                    logger.Info("Verknüpfung PELRIVEX X3000 START wurde erstellt");
                }

                // X3000 stopp.lnk
                shortcut = desktopDir + "\\PELRIVEX X3000 STOPP.lnk";
                // Same existence check as the two shortcuts above. Each one is checked on its own,
                // so the missing ones are still created.
                if (!System.IO.File.Exists(shortcut))
                {
                    dynamic lnk = shell.CreateShortcut(shortcut);
                    lnk.Description = "PELRIVEX X3000 Stop";
                    lnk.WorkingDirectory = "C:\\MFSERVER\\X3000ControlCenterServer";
                    lnk.TargetPath = "C:\\MFSERVER\\X3000ControlCenterServer\\X3000ControlCenterServer.exe";
                    // "-endall" is the stop switch that pairs with "-startall" on the start shortcut.
                    lnk.Arguments = "-endall -minimize";
                    lnk.Save();
                    logger.Info("Verknüpfung PELRIVEX X3000 STOPP wurde erstellt");
                }
            }
            catch (Exception ex)
            {
                // An exception on one shortcut skips the ones after it. It is only logged, with no
                // dialog.
                logger.Error(ex, "ControlCenter Verknüpfungen konnten nicht erstellt werden");
            }
        }

        /// <summary>
        /// Callback für PELRIVEX X3000 Beenden Button
        /// </summary>
        /// <param name="obj"></param>
        private async void killProcesses(object obj)
        {
            // Warnung ausgeben
            var settings = new MetroDialogSettings()
            {
                AffirmativeButtonText = "Ja",
                NegativeButtonText = "Nein",
                DefaultButtonFocus = MessageDialogResult.Affirmative
            };

            // Only an explicit Negative result cancels. Any other result continues to the kill.
            var result = await DialogManager.ShowMessageAsync(_mainWindow,
                                    "Warnung",
                                    "Wollen Sie wirklich alle Pelrivex X3000 Anwendungen auf diesem PC beenden?",
                                    MessageDialogStyle.AffirmativeAndNegative, settings);

            if (result == MessageDialogResult.Negative)
            {
                return;
            }

            // PELRIVEX X3000 beenden
            X3000.KillAllProcesses();
            // Reuses the confirmation settings for the final message. That message shows only the
            // affirmative button, now labelled OK, and fades out on close.
            settings.AffirmativeButtonText = "OK";
            settings.AnimateShow = false;
            settings.AnimateHide = true;

            await DialogManager.ShowMessageAsync(_mainWindow,
                                    "PELRIVEX X3000 - Stop",
                                    "Alle PELRIVEX X3000 Anwendungen wurden beendet", settings: settings);
        }

        /// <summary>
        /// Callback für Autostart speichern Button
        /// </summary>
        /// <param name="obj"></param>
        private async void saveAutostartSettings(object obj)
        {
            // Always deletes the existing task first, then creates a new one only when
            // IsAutostartEnabled is set. Clearing the flag and saving therefore removes autostart,
            // and a failed creation leaves no task at all.
            try
            {
                // Auf Vorhandensein der Aufgabe im Taskscheduler prüfen
                using (TaskService ts = new TaskService())
                {
                    Microsoft.Win32.TaskScheduler.Task task = ts.GetTask("X3000ControlCenter-Server Task");
                    if (task != null)
                    {
                        // Aufgabe löschen um neu zu erstellen
                        using (TaskSchedulerClient tscl = new TaskSchedulerClient())
                        {
                            // Deletion goes through TaskSchedulerClient by task name, not through
                            // the TaskService instance that found the task.
                            tscl.Delete(task.Name);
                        }
                        task.Dispose();
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex, "Autostart-Aufgabe konnte nicht gelöscht werden");
                await DialogManager.ShowMessageAsync(_mainWindow, "Fehler bei 'Autostart - Task'", "Autostart-Aufgabe konnte nicht gelöscht werden\nFehler: " + ex.Message);
                // If the delete fails, no new task is attempted, so the old task stays as it was.
                return;
            }

            // When autostart is disabled, the method ends after the delete; startup-folder
            // shortcuts are left untouched.
            if (IsAutostartEnabled)
            {
                // Definition erstellen für Autostart-Aufgabe
                try
                {
                    using (TaskService ts = new TaskService())
                    {
                        // Create a new task definition and assign properties
                        TaskDefinition td = ts.NewTask();
                        td.RegistrationInfo.Description = "X3000ControlCenter-Server Autostart Task";
                        td.RegistrationInfo.Author = "Pelrivex GmbH";
                        // The task runs as the user who saves it, at the limited run level, and
                        // fires when that same user logs on.
                        td.Principal.UserId = WindowsIdentity.GetCurrent().Name;
                        td.Principal.RunLevel = TaskRunLevel.LUA;

                        // logon trigger
                        LogonTrigger trig = new LogonTrigger
                        {
                            Enabled = true,
                            UserId = WindowsIdentity.GetCurrent().Name
                        };
                        td.Triggers.Add(trig);

                        // Create an action that will launch X3000ControlCenter-Server whenever the trigger fires
                        string argument = ConfigurationContainer.Instance.WSNR + " -minimize";
                        // The argument starts with ConfigurationContainer.Instance.WSNR and
                        // -minimize. For example, WSNR "2" with StartAll gives "2 -minimize
                        // -startall". StartAll wins if both flags are set, and extrasWindowLoaded
                        // reads the switch back from this string.
                        if (IsAutostartStartAll)
                        {
                            argument += " -startall";
                        }
                        else if (IsAutostartStartLokal)
                        {
                            argument += " -s";
                        }

                        // The executable and the working directory both come from the current
                        // directory at save time, so the task starts the copy this process was
                        // launched from.
                        td.Actions.Add(new ExecAction(Directory.GetCurrentDirectory() + "\\X3000ControlCenterServer.exe", argument, Directory.GetCurrentDirectory()));
                        // Both battery settings are cleared, so the task starts, and keeps
                        // running, on battery power.
                        td.Settings.StopIfGoingOnBatteries = false;
                        td.Settings.DisallowStartIfOnBatteries = false;
                        // Register the task in the root folder
                        using (TaskSchedulerClient tscl = new TaskSchedulerClient())
                        {
                            // The task is registered from the definition's XML under the fixed
                            // name that extrasWindowLoaded and the delete step look up.
                            tscl.Create("X3000ControlCenter-Server Task", td.XmlText);
                        }
                    }
                }
                catch (Exception ex)
                {
                    logger.Error(ex, "Autostart-Aufgabe konnte nicht angelegt werden");
                    await DialogManager.ShowMessageAsync(_mainWindow, "Fehler bei 'Autostart - Task'", "Autostart-Aufgabe konnte nicht erstellt werden\nFehler: " + ex.Message);
                }

                // Verknüpfungen aus Startup-Startordnern löschen
                try
                {
                    // Startup-folder shortcuts to the same exe are removed so the scheduled task
                    // remains the autostart. This step runs even if creating the task above
                    // failed.
                    ControlCenter.DeleteShortcutsFromStartupFolders("X3000ControlCenterServer.exe");
                }
                catch (Exception ex)
                {
                    logger.Error(ex, "Verknüpfungen konnten nicht aus dem Startup-Ordner entfernt werden. Bitte Startup-Ordner prüfen und Verknüpfungen löschen");
                    await DialogManager.ShowMessageAsync(_mainWindow, "Fehler bei 'Autostart - Task'", "Verknüpfungen konnten nicht aus dem Startup-Ordner entfernt werden. Bitte Startup-Ordner prüfen und Verknüpfungen löschen\nFehler: " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Callback für Neustart speichern Button
        /// </summary>
        /// <param name="obj"></param>
        private async void saveRebootSettings(object obj)
        {
            // A time is required even when reboot is being disabled, because this check comes
            // before the delete step.
            if (RebootTime == null)
            {
                await DialogManager.ShowMessageAsync(_mainWindow, "Fehler bei 'PC-Neustart - Task'", "Sie müssen zuerst eine Uhrzeit auswählen");
                return;
            }

            try
            {
                // Auf Vorhandensein der Aufgabe im Taskscheduler prüfen
                using (TaskService ts = new TaskService())
                {
                    // The name must match the one extrasWindowLoaded reads and the one registered
                    // below.
                    Microsoft.Win32.TaskScheduler.Task task = ts.GetTask("X3000ControlCenter-Server Reboot Task");
                    if (task != null)
                    {
                        // Aufgabe löschen um neu zu erstellen
                        using (TaskSchedulerClient tscl = new TaskSchedulerClient())
                        {
                            tscl.Delete(task.Name);
                        }
                        task.Dispose();
                    }

                }
            }
            catch (Exception ex)
            {
                logger.Error(ex, "Reboot-Aufgabe konnte nicht gelöscht werden");
                // If the delete fails, the method returns and the existing reboot task is left in
                // place.
                await DialogManager.ShowMessageAsync(_mainWindow, "Fehler bei 'PC-Neustart - Task'", "Neustart-Aufgabe konnte nicht gelöscht werden\nFehler: " + ex.Message);
                return;
            }

            // The backing field holds the same value as IsRebootEnabled. When reboot is disabled,
            // the task stays deleted and RebootTime is cleared below.
            if (_isRebootEnabled)
            {
                // Definition erstellen für Neustart-Aufgabe
                try
                {
                    using (TaskService ts = new TaskService())
                    {
                        // Create a new task definition and assign properties
                        TaskDefinition td = ts.NewTask();
                        td.RegistrationInfo.Description = "X3000ControlCenter-Server Reboot Task";
                        td.RegistrationInfo.Author = "Pelrivex GmbH";
                        td.Principal.UserId = WindowsIdentity.GetCurrent().Name;
                        td.Principal.RunLevel = TaskRunLevel.LUA;

                        // Create trigger
                        switch (RebootFrequency)
                        {
                            // Only the time of day is taken from RebootTime. StartBoundary becomes
                            // today's date plus that time, e.g. 03:30 picked on any day gives
                            // today at 03:30, with Kind set to Unspecified so no UTC or local
                            // marking is attached.
                            case eRebootFrequency.Daily:
                                // Trigger: Täglich - alle 1 Tage um RebootTime
                                DailyTrigger trig = new DailyTrigger(1); // Täglich
                                trig.Enabled = true;
                                trig.DaysInterval = 1; // Jeden 1. Tag
                                trig.StartBoundary = DateTime.SpecifyKind((DateTime.Now.Date + ((DateTime)RebootTime).TimeOfDay), DateTimeKind.Unspecified); // UhrZeit
                                td.Triggers.Add(trig);
                                break;
                            case eRebootFrequency.Weekly:
                                // Trigger: Wöchentlich - jeden <Wochentag> in Woche 1 um RebootTime
                                // The Sunday given to the constructor is replaced below by the
                                // chosen weekday.
                                WeeklyTrigger trigW = new WeeklyTrigger(DaysOfTheWeek.Sunday, 1); // Wöchentlich
                                trigW.Enabled = true;
                                // One-week interval: the trigger fires every week on the converted
                                // weekday.
                                trigW.WeeksInterval = 1; // Woche 1
                                // A RebootDayOfWeek value with no mapping falls back to Monday
                                // through convertToDaysOfWeek.
                                trigW.DaysOfWeek = convertToDaysOfWeek(RebootDayOfWeek); // Wochentag (z.B. Montag)
                                trigW.StartBoundary = DateTime.SpecifyKind((DateTime.Now.Date + ((DateTime)RebootTime).TimeOfDay), DateTimeKind.Unspecified); // UhrZeit
                                td.Triggers.Add(trigW);
                                break;
                            case eRebootFrequency.Monthly:
                                // Trigger: Monatlich - an allen Monaten am 1.Tag um RebootTime
                                // This trigger fires at RebootTime on the 1st day of every month.
                                MonthlyTrigger trigM = new MonthlyTrigger(1, MonthsOfTheYear.AllMonths);
                                trigM.Enabled = true;
                                trigM.MonthsOfYear = MonthsOfTheYear.AllMonths; // alle Monate
                                trigM.DaysOfMonth = new[] { 1 }; // am 1. des Monats
                                trigM.StartBoundary = DateTime.SpecifyKind((DateTime.Now.Date + ((DateTime)RebootTime).TimeOfDay), DateTimeKind.Unspecified); // UhrZeit
                                td.Triggers.Add(trigM);
                                break;
                            // Any frequency value not listed above is saved as the same daily
                            // trigger as the Daily case.
                            default:
                                // Trigger: Täglich - alle 1 Tage um RebootTime
                                DailyTrigger trig2 = new DailyTrigger(1); // Täglich
                                trig2.Enabled = true;
                                trig2.DaysInterval = 1; // Jeden 1. Tag
                                trig2.StartBoundary = DateTime.SpecifyKind((DateTime.Now.Date + ((DateTime)RebootTime).TimeOfDay), DateTimeKind.Unspecified); // UhrZeit
                                td.Triggers.Add(trig2);
                                break;
                        }

                        // Create an action that will launch X3000ControlCenter-Server whenever the trigger fires
                        string argument = ConfigurationContainer.Instance.WSNR + " -restart";
                        // The action runs this executable with WSNR followed by -restart, using
                        // the current directory at save time as both path and working directory.
                        td.Actions.Add(new ExecAction(Directory.GetCurrentDirectory() + "\\X3000ControlCenterServer.exe", argument, Directory.GetCurrentDirectory()));
                        // Lets the scheduler wake the machine for the run, and clears the battery
                        // settings as for the autostart task.
                        td.Settings.WakeToRun = true; // Aufwachen bei geplantem Start bzw. Wiederholung
                        td.Settings.StopIfGoingOnBatteries = false;
                        td.Settings.DisallowStartIfOnBatteries = false;
                        // Register the task in the root folder
                        using (TaskSchedulerClient tscl = new TaskSchedulerClient())
                        {
                            // The task is registered under the fixed name that extrasWindowLoaded
                            // and the delete step above look up.
                            tscl.Create("X3000ControlCenter-Server Reboot Task", td.XmlText);
                        }
                    }
                }
                catch (Exception ex)
                {
                    logger.Error(ex, "Reboot-Aufgabe konnte nicht angelegt werden");
                    await DialogManager.ShowMessageAsync(_mainWindow, "Fehler bei 'PC-Neustart - Task'", "Neustart-Aufgabe konnte nicht erstellt werden\nFehler: " + ex.Message);
                }
            }
            else
            {
                // Clearing the time makes the next save of a disabled reboot fail the null check
                // until a time is chosen again.
                RebootTime = null;
            }
        }

        /// <summary>
        /// Konvertiert eRebootDayOfWeek in DaysOfTheWeek (für Trigger)
        /// </summary>
        /// <param name="rebootDayOfWeek"></param>
        /// <returns></returns>
        private DaysOfTheWeek convertToDaysOfWeek(eRebootDayOfWeek rebootDayOfWeek)
        {
            // Inverse of convertToRebootDayOfWeek. An unmapped value falls back to Monday, which
            // matches the other converter's Montag fallback.
            switch (rebootDayOfWeek)
            {
                case eRebootDayOfWeek.Montag:
                    return DaysOfTheWeek.Monday;
                case eRebootDayOfWeek.Dienstag:
                    return DaysOfTheWeek.Tuesday;
                case eRebootDayOfWeek.Mittwoch:
                    return DaysOfTheWeek.Wednesday;
                case eRebootDayOfWeek.Donnerstag:
                    return DaysOfTheWeek.Thursday;
                case eRebootDayOfWeek.Freitag:
                    return DaysOfTheWeek.Friday;
                case eRebootDayOfWeek.Samstag:
                    return DaysOfTheWeek.Saturday;
                case eRebootDayOfWeek.Sonntag:
                    return DaysOfTheWeek.Sunday;
            }

            return DaysOfTheWeek.Monday;
        }

        /// <summary>
        /// Callback für Showbutton "X3000ControlCenter_Server Log"
        /// </summary>
        /// <param name="obj"></param>
        private void openLog(object obj)
        {
            logger.Info("Open X3000ControlCenter-Server Log");
            try
            {
                // The log file name is ControlCenterServer plus WSNR plus .log in the current
                // directory; for example, WSNR "2" gives ControlCenterServer2.log. Failures are
                // only logged.
                Process.Start(Directory.GetCurrentDirectory() + "\\ControlCenterServer" + ConfigurationContainer.Instance.WSNR + ".log");
            }
            catch
            {
                logger.Error("Logbuch konnte nicht geöffnet werden | Pfad: " + Directory.GetCurrentDirectory() + "\\ControlCenterServer" + ConfigurationContainer.Instance.WSNR + ".log");
            }
        }

        /// <summary>
        /// Callback für Showbutton "MELZERX3000_Update Log"
        /// </summary>
        /// <param name="obj"></param>
        private async void openUpdateLog(object obj)
        {
            logger.Info("Open PELRIVEX X3000 Update-Log");
            string logFilePath = String.Empty;
            FileInfo fi1 = new FileInfo(Directory.GetCurrentDirectory() + "\\update\\MELZERX3000_Update.log");
            // Two candidate locations: the update subfolder and the current directory itself.
            // Either, both or neither may exist.
            FileInfo fi2 = new FileInfo(Directory.GetCurrentDirectory() + "\\MELZERX3000_Update.log");
            // letzter Update-Lauf ist das richtige Log
            if (fi1.Exists && fi2.Exists)
            {
                // When both files exist, the newer LastWriteTime wins. With equal times, the file
                // in the current directory (fi2) is chosen.
                if (fi1.LastWriteTime > fi2.LastWriteTime)
                {
                    logFilePath = fi1.FullName;
                }
                else
                {
                    logFilePath = fi2.FullName;
                }
            }
            else if (fi1.Exists)
            {
                logFilePath = fi1.FullName;
            }
            else if (fi2.Exists)
            {
                logFilePath = fi2.FullName;
            }
            else
            {
                // Only the case where neither file exists gets a dialog. A failure to open an
                // existing file is only logged.
                await DialogManager.ShowMessageAsync(_mainWindow, "Fehler!", "Es ist kein Logbuch des letzten PELRIVEX X3000 Updates vorhanden");
                return;
            }            

            try
            {
                // The selected path is opened by passing it to Process.Start; an exception is
                // logged with that path.
                Process.Start(logFilePath);
            }
            catch
            {
                logger.Error("PELRIVEX X3000 Update-Log konnte nicht geöffnet werden | Pfad: " + logFilePath);
            }
        }
        #endregion

        #region private Methods
        /// <summary>
        /// Commands instanzieren
        /// </summary>
        private void SetupCommand()
        {
            // Each command gets only its execute callback, which receives the command parameter.
            // Several callbacks are async void, so their exceptions are not returned to the
            // command.
            ExtrasWindowLoadedCmd = new RelayCommand(extrasWindowLoaded);
            StartModuleinstellungenCmd = new RelayCommand(startModuleinstellungen);
            OpenParaminiCmd = new RelayCommand(openParamIni);
            OpenMobileInterfacesIniCmd = new RelayCommand(openMobileInterfacesIni);
            OpenOrdermanSOLIniCmd = new RelayCommand(openOrdermanSolIni);
            OpenDBToolsCmd = new RelayCommand(openDBTools);
            StartX3000ServiceCmd = new RelayCommand(startX3000Service);
            StopX3000ServiceCmd = new RelayCommand(stopX3000Service);
            RestartX3000ServiceCmd = new RelayCommand(restartX3000Service);
            SqliteRepairCmd = new RelayCommand(repairSQLite);
            StartFiskalToolsCmd = new RelayCommand(startFiskalTools);
            CreateIconsCmd = new RelayCommand(createLinks);
            CreateStartIconsCmd = new RelayCommand(createStartLinks);
            KillProcessesCmd = new RelayCommand(killProcesses);
            SaveAutostartSettingsCmd = new RelayCommand(saveAutostartSettings);
            SaveRebootSettingsCmd = new RelayCommand(saveRebootSettings);
            OpenLOGCmd = new RelayCommand(openLog);
            OpenUpdateLOGCmd = new RelayCommand(openUpdateLog);
        }

        #endregion
    }
}
