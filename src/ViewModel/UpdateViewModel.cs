/*
 * Runs the page that updates the till software in every configured till directory. The constructor
 * copies the update options from the shared configuration and starts loading the portal's version
 * list without waiting for it, and settingsClosed writes the options back. updateStart allows only
 * one run at a time. It gets one package, either by downloading a portal version or by using a
 * local zip, and then updates the directories one after another. It reports progress per directory
 * and overall, collects the directories that failed and shows them in a single dialog, while an
 * exception ends the whole run with an error dialog.
 */
using MahApps.Metro.Controls.Dialogs;
using NLog;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using X3000_ControlCenterFunction;
using X3000_ControlCenterUpdate;
using X3000ControlCenterServer.Model.Global;

namespace X3000ControlCenterServer.ViewModel
{
    /// <summary>
    /// Seite "PELRIVEX X3000 Update": aktualisiert die Kassensoftware aller Kassenverzeichnisse
    /// </summary>
    public class UpdateViewModel : MVVMBase
    {
        #region Private Fields
        private IDialogCoordinator _dialogCoordinator;
        /// <summary>
        /// True for the whole run of updateStart, so that a second trigger returns at once instead
        /// of starting a parallel update.
        /// </summary>
        private bool _updateIsRunning;
        /// <summary>
        /// Starts as an empty list, so the Versions.Count check in updateStart works even before
        /// the portal has answered.
        /// </summary>
        private List<string> _versions = new List<string>();
        private string _selectedVersion;
        private bool _updateDownload;
        private string _updateDownloadPath;
        private bool _autoUpdate;
        private DateTime? _autoUpdateTime;
        private double _specificProgress;
        private double _overallProgress;

        private static Logger logger = LogManager.GetLogger("ControlCenterLogger");
        #endregion

        #region Public Fields
        /// <summary>
        /// Versionen der Kassensoftware, die das Portal anbietet
        /// </summary>
        public List<string> Versions { get { return _versions; } set { _versions = value; OnPropertyChanged("Versions"); } }

        public string SelectedVersion { get { return _selectedVersion; } set { _selectedVersion = value; OnPropertyChanged("SelectedVersion"); } }

        /// <summary>
        /// true: Paket vom Portal, false: zip aus UpdateDownloadPath
        /// </summary>
        public bool UpdateDownload { get { return _updateDownload; } set { _updateDownload = value; OnPropertyChanged("UpdateDownload"); } }

        public string UpdateDownloadPath { get { return _updateDownloadPath; } set { _updateDownloadPath = value; OnPropertyChanged("UpdateDownloadPath"); } }

        public bool AutoUpdate { get { return _autoUpdate; } set { _autoUpdate = value; OnPropertyChanged("AutoUpdate"); } }

        public DateTime? AutoUpdateTime { get { return _autoUpdateTime; } set { _autoUpdateTime = value; OnPropertyChanged("AutoUpdateTime"); } }

        /// <summary>
        /// Fortschritt im aktuellen Kassenverzeichnis (Prozent)
        /// </summary>
        public double SpecificProgress { get { return _specificProgress; } set { _specificProgress = value; OnPropertyChanged("SpecificProgress"); } }

        /// <summary>
        /// Anteil der fertigen Kassenverzeichnisse (Prozent)
        /// </summary>
        public double OverallProgress { get { return _overallProgress; } set { _overallProgress = value; OnPropertyChanged("OverallProgress"); } }
        #endregion

        #region Commands
        public RelayCommand SettingsClosedCmd { get; set; }

        public RelayCommand UpdateStartCmd { get; set; }
        #endregion

        public UpdateViewModel(IDialogCoordinator dialogCoordinator)
        {
            _dialogCoordinator = dialogCoordinator;

            // The options are copied into the bindable properties; edits on the page stay local
            // until settingsClosed writes them back.
            var config = ConfigurationContainer.Instance.Configuration;
            UpdateDownload = config.UpdateDownload;
            UpdateDownloadPath = config.UpdateDownloadPath;
            AutoUpdate = config.AutoUpdate;
            AutoUpdateTime = config.AutoUpdateTime;

            SettingsClosedCmd = new RelayCommand(settingsClosed);
            UpdateStartCmd = new RelayCommand(updateStart);

            // The task is discarded, so the constructor does not wait for the portal. Versions is
            // filled later through its setter, which notifies the binding. loadVersions catches
            // errors from the request itself.
            _ = loadVersions();
        }

        #region Callbacks
        /// <summary>
        /// Callback beim Schließen der Update-Optionen: Optionen in der Konfiguration speichern
        /// </summary>
        /// <param name="obj"></param>
        private void settingsClosed(object obj)
        {
            // Writes back all four options and saves the configuration, so the next construction
            // of this page and the timer see the same values.
            var config = ConfigurationContainer.Instance.Configuration;
            config.UpdateDownload = UpdateDownload;
            config.UpdateDownloadPath = UpdateDownloadPath;
            config.AutoUpdate = AutoUpdate;
            config.AutoUpdateTime = AutoUpdateTime;
            config.Save();

            // A non-zero ErrorNumber means the save failed. This is only logged; the page keeps
            // the edited values.
            if (config.ErrorNumber != 0)
            {
                logger.Error($@"ControlCenterConfiguration{ConfigurationContainer.Instance.WSNR}.xml konnte nicht gespeichert werden | Message: {config.ErrorMessage}");
            }
        }

        /// <summary>
        /// Callback für "Update starten" Button (und GlobalApplicationTimer)
        /// </summary>
        /// <param name="obj"></param>
        private async void updateStart(object obj)
        {
            // The flag is checked and set before the first await, so a second call on the UI
            // thread sees it. The finally block clears it again, also after the early returns and
            // after exceptions.
            if (_updateIsRunning)
            {
                return;
            }
            _updateIsRunning = true;
            // GlobalApplicationTimer schaltet das automatische Update vor dem Start in der Konfiguration ab
            AutoUpdate = ConfigurationContainer.Instance.Configuration.AutoUpdate;
            // Both bars are reset so that a previous run's 100 % does not show while the package
            // is being prepared.
            SpecificProgress = 0;
            OverallProgress = 0;
            Update.X3000Log("PELRIVEX X3000 Update gestartet");

            try
            {
                string zipFile;
                if (UpdateDownload)
                {
                    // War das Portal beim Aufbau der Seite nicht erreichbar, die Versionen jetzt laden
                    if (Versions.Count == 0)
                    {
                        await loadVersions();
                    }
                    // Without a user choice, the highest version is taken by numeric comparison,
                    // so "2.10.0" beats "2.9.0", although a plain string sort would rank "2.9.0"
                    // first. Strings that cannot be parsed sort as 0.0.0.0.
                    string version = SelectedVersion ?? Versions.OrderByDescending(v => { Version parsed; return Version.TryParse(v, out parsed) ? parsed : new Version(0, 0, 0, 0); }).FirstOrDefault();
                    // This is empty when the portal still returned no versions, and then nothing
                    // is touched.
                    if (string.IsNullOrEmpty(version))
                    {
                        Update.X3000Log("PELRIVEX X3000 Update abgebrochen: keine Version vom Portal verfügbar");
                        await _dialogCoordinator.ShowMessageAsync(this, "Fehler bei 'PELRIVEX X3000 Update'", "Es ist keine Version vom PELRIVEX Portal verfügbar.\nUpdate wird abgebrochen");
                        return;
                    }
                    // The package is fetched once and the same file is used for every directory
                    // below.
                    zipFile = await Update.X3000DownloadAsync(version);
                }
                else
                {
                    // The local package is checked before any directory is changed, so a wrong
                    // path aborts cleanly.
                    if (!File.Exists(UpdateDownloadPath))
                    {
                        Update.X3000Log($"PELRIVEX X3000 Update abgebrochen: Datei {UpdateDownloadPath} ist nicht vorhanden");
                        await _dialogCoordinator.ShowMessageAsync(this, "Fehler bei 'PELRIVEX X3000 Update'", $"Das Update-Paket ist nicht vorhanden\nPfad: {UpdateDownloadPath}\nUpdate wird abgebrochen");
                        return;
                    }
                    zipFile = UpdateDownloadPath;
                }

                // Only settings that name a till directory take part. If there are none, the loop
                // is skipped and the success message is shown with OverallProgress left at 0.
                var directories = ConfigurationContainer.Instance.Settings.Where(x => !string.IsNullOrEmpty(x.Kassenverzeichnis)).Select(x => x.Kassenverzeichnis).ToList();
                var notUpdated = new List<string>();
                // Progress<int> is created on the UI thread, so its callback sets SpecificProgress
                // there even when the report comes from another thread.
                var progress = new Progress<int>(p => SpecificProgress = p);

                for (int i = 0; i < directories.Count; i++)
                {
                    // The directories run in sequence. A false result marks one directory as not
                    // updated, and the loop continues with the next one. An exception instead
                    // jumps to the catch and skips the remaining directories.
                    if (!await Update.X3000Async(directories[i], zipFile, progress))
                    {
                        notUpdated.Add(directories[i]);
                    }
                    // Counts finished directories rather than successful ones. For example, with 4
                    // directories the bar shows 25, 50, 75 and 100.
                    OverallProgress = (i + 1) * 100.0 / directories.Count;
                }

                // The result is written to the update log, and a failure is also written to the
                // program log, before the user sees the dialog.
                if (notUpdated.Count == 0)
                {
                    Update.X3000Log("PELRIVEX X3000 Update erfolgreich beendet");
                    await _dialogCoordinator.ShowMessageAsync(this, "PELRIVEX X3000 Update", "PELRIVEX X3000 Update wurde erfolgreich beendet");
                }
                else
                {
                    Update.X3000Log("PELRIVEX X3000 Update beendet, nicht aktualisiert: " + string.Join(", ", notUpdated));
                    logger.Warn("PELRIVEX X3000 Update: nicht alle Anwendungen konnten beendet werden | Verzeichnisse: " + string.Join(", ", notUpdated));
                    await _dialogCoordinator.ShowMessageAsync(this, "Fehler bei 'PELRIVEX X3000 Update'", "Es konnten nicht alle Anwendungen beendet werden, folgende Verzeichnisse wurden nicht aktualisiert:\n" +
                                                                    string.Join("\n", notUpdated) + "\nFür weitere Informationen bitte Logbuch prüfen.");
                }
            }
            catch (Exception ex)
            {
                // The exception is logged in full in the program log, while the update log and the
                // dialog get only its message.
                logger.Error(ex, "Fehler bei 'PELRIVEX X3000 Update'");
                Update.X3000Log("PELRIVEX X3000 Update mit Fehler beendet: " + ex.Message);
                await _dialogCoordinator.ShowMessageAsync(this, "Fehler bei 'PELRIVEX X3000 Update'", "PELRIVEX X3000 konnte nicht aktualisiert werden" + Environment.NewLine + $"Fehler: {ex.Message}" + "\nFür weitere Informationen bitte Logbuch prüfen.");
            }
            finally
            {
                _updateIsRunning = false;
            }
        }
        #endregion

        #region private Methods
        /// <summary>
        /// Versionen der Kassensoftware (Produkt 1) vom Portal holen, wenn es antwortet
        /// </summary>
        private async Task loadVersions()
        {
            var portal = new PelrivexPortalIF();
            // When the portal does not answer, Versions keeps its current content, and updateStart
            // tries again when it needs a version.
            if (!portal.IsAlive)
            {
                logger.Warn("PELRIVEX Portal ist nicht erreichbar, PELRIVEX X3000 Versionen konnten nicht geladen werden");
                return;
            }

            try
            {
                // Assigning through the property notifies the version selection on the page.
                Versions = await portal.GetVersions(1);
            }
            catch (Exception ex)
            {
                logger.Error(ex, "PELRIVEX X3000 Versionen konnten nicht geladen werden");
            }
        }
        #endregion
    }
}
