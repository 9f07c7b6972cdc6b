/*
 * Edits one Kassenverzeichnis's ControlCenterSettings together with the shared
 * ControlCenterConfiguration. Saving first reads param.ini from the chosen directory and stops
 * with a message if that fails. Otherwise the edited values, Lizenzname, TAUhrzeit and the PRSTART
 * path from param.ini, and the merged module list go into the settings. The configuration is saved
 * after that. The check command performs the same param.ini read and only reports its result.
 * Every error is both logged and shown in a dialog tied to this view model.
 */
using MahApps.Metro.Controls.Dialogs;
using NLog;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using X3000_ControlCenterCommon;
using X3000ControlCenterServer.Model.Global;

namespace X3000ControlCenterServer.ViewModel
{
    /// <summary>
    /// Einstellungen eines Kassenverzeichnisses und die Konfiguration des Control Centers.
    /// The view model keeps its own values and writes them into the settings and the
    /// configuration only on save; leaving the view drops what was not saved.
    /// </summary>
    public class SettingsViewModel : MVVMBase
    {
        #region Private Fields
        private static Logger logger = LogManager.GetLogger("ControlCenterLogger");

        /// <summary>
        /// Dialogs use this view model as their context, so the view must be registered as a dialog
        /// participant for MahApps to find it.
        /// </summary>
        private IDialogCoordinator _dialogCoordinator;
        /// <summary>
        /// The settings object being edited; only save writes to it.
        /// </summary>
        private ControlCenterSettings _settings;
        private bool _buttonKassenverzeichnisIsEnabled;
        private string _kassenverzeichnis;
        private bool _isMainDirectory;
        /// <summary>
        /// Both delays are kept as text and passed to the settings unchanged; nothing here checks
        /// that they are numbers.
        /// </summary>
        private string _delayMs;
        private string _delayStartMs;
        private string _x3000ServiceName;
        private bool _wkcSetup;
        private bool _fullscreen;
        private bool _unlockOnStartUp;
        private string _lockingPassword;
        #endregion

        #region Constructor
        public SettingsViewModel(ControlCenterSettings settings, bool isNewDirectory)
        {
            _dialogCoordinator = DialogCoordinator.Instance;
            _settings = settings;
            // Ein neues Kassenverzeichnis ist gleich bearbeitbar, sonst erst nach "Bearbeiten"
            ButtonKassenverzeichnisIsEnabled = isNewDirectory;

            // Commands are created before any binding reads them, because their setters raise no
            // change notification.
            SetupCommand();
            loadValues();
            // Read only here and not in loadValues, as that method's comment explains.
            LockingPassword = ConfigurationContainer.Instance.Configuration.LockingPassword;
        }
        #endregion

        #region Public Fields
        /// <summary>
        /// Kassenverzeichnis, Suchen, Prüfen und Hauptverzeichnis bearbeitbar
        /// </summary>
        public bool ButtonKassenverzeichnisIsEnabled { get { return _buttonKassenverzeichnisIsEnabled; } set { _buttonKassenverzeichnisIsEnabled = value; OnPropertyChanged("ButtonKassenverzeichnisIsEnabled"); } }

        /// <summary>
        /// Every setter raises PropertyChanged with its own name, so loadValues also refreshes the
        /// view.
        /// </summary>
        public string Kassenverzeichnis { get { return _kassenverzeichnis; } set { _kassenverzeichnis = value; OnPropertyChanged("Kassenverzeichnis"); } }

        public bool IsMainDirectory { get { return _isMainDirectory; } set { _isMainDirectory = value; OnPropertyChanged("IsMainDirectory"); } }

        /// <summary>
        /// Wartezeit in ms zwischen zwei Modulstarts
        /// </summary>
        public string DelayMs { get { return _delayMs; } set { _delayMs = value; OnPropertyChanged("DelayMs"); } }

        /// <summary>
        /// Wartezeit in ms vor dem ersten Start
        /// </summary>
        public string DelayStartMs { get { return _delayStartMs; } set { _delayStartMs = value; OnPropertyChanged("DelayStartMs"); } }

        public string X3000ServiceName { get { return _x3000ServiceName; } set { _x3000ServiceName = value; OnPropertyChanged("X3000ServiceName"); } }

        public bool WKCSetup { get { return _wkcSetup; } set { _wkcSetup = value; OnPropertyChanged("WKCSetup"); } }

        public bool Fullscreen { get { return _fullscreen; } set { _fullscreen = value; OnPropertyChanged("Fullscreen"); } }

        public bool UnlockOnStartUp { get { return _unlockOnStartUp; } set { _unlockOnStartUp = value; OnPropertyChanged("UnlockOnStartUp"); } }

        /// <summary>
        /// Set by the view's password box (PasswordBox.Password cannot be data-bound)
        /// </summary>
        public string LockingPassword { get { return _lockingPassword; } set { _lockingPassword = value; OnPropertyChanged("LockingPassword"); } }
        #endregion

        #region Commands
        public RelayCommand SaveCmd { get; set; }

        public RelayCommand SearchKassenverzeichnisCmd { get; set; }

        public RelayCommand CheckKassenverzeichnisCmd { get; set; }
        #endregion

        #region Callbacks
        /// <summary>
        /// Callback für "Speichern" Button: param.ini einlesen, Einstellungen und Konfiguration speichern
        /// </summary>
        /// <param name="obj"></param>
        private async void save(object obj)
        {
            // This is the same read as in checkKassenverzeichnis. An ErrorNumber of -1 is reported
            // as a missing file and any other nonzero value as a read error. Both end the save
            // before anything is written.
            clsReadParam param = new clsReadParam(Kassenverzeichnis + @"\param.ini");
            if (param.ErrorNumber == -1)
            {
                logger.Error("Datei nicht vorhanden: " + Kassenverzeichnis + @"\param.ini");
                await _dialogCoordinator.ShowMessageAsync(this, "Fehler!", "Dieses Kassenverzeichnis enthält keine param.ini" +
                                                                             "\nKassenverzeichnis: " + Kassenverzeichnis +
                                                                             "\n\nEinstellungen wurden nicht gespeichert!");
                return;
            }
            else if (param.ErrorNumber != 0)
            {
                logger.Error("Fehler beim Auslesen der Datei " + Kassenverzeichnis + @"\param.ini | Message: " + param.ErrorMessage);
                await _dialogCoordinator.ShowMessageAsync(this, "Fehler!", "param.ini konnte nicht ausgelesen werden" +
                                                                             "\nPfad: " + Kassenverzeichnis + @"\param.ini" +
                                                                             "\nFehler: " + param.ErrorMessage +
                                                                             "\n\nEinstellungen wurden nicht gespeichert!");
                return;
            }

            _settings.Kassenverzeichnis = Kassenverzeichnis;
            _settings.IsMainDirectory = IsMainDirectory;
            _settings.DelayMs = DelayMs;
            _settings.DelayStartMs = DelayStartMs;
            _settings.X3000ServiceName = X3000ServiceName;
            _settings.WKCSetup = WKCSetup;
            // These three values come from param.ini, not from the view, so each save refreshes
            // them from the file.
            _settings.Lizenzname = param.Lizenzname;
            _settings.TAUhrzeit = param.TAUhrzeit;
            _settings.PRSTARTDirectory = param.PRSTARTPfad;
            _settings.ModulItems = MergeModulItems(_settings.ModulItems, param.ModulItems);
            _settings.Save();

            // A failed settings save is reported but does not stop the configuration save below.
            if (_settings.ErrorNumber != 0)
            {
                logger.Error("Einstellungen wurden nicht gespeichert | Message: " + _settings.ErrorMessage);
                await _dialogCoordinator.ShowMessageAsync(this, "Fehler!", "Einstellungen konnten nicht gespeichert werden" +
                                                                             "\nFehler: " + _settings.ErrorMessage);
            }

            // The configuration object is shared through ConfigurationContainer, so these values
            // change in memory for every reader even when the file save fails.
            ControlCenterConfiguration configuration = ConfigurationContainer.Instance.Configuration;
            configuration.Fullscreen = Fullscreen;
            configuration.UnlockOnStartUp = UnlockOnStartUp;
            // The password comes from the view's password box through the setter, not from
            // loadValues.
            configuration.LockingPassword = LockingPassword;
            configuration.Save();

            if (configuration.ErrorNumber != 0)
            {
                logger.Error("ControlCenterConfiguration" + ConfigurationContainer.Instance.WSNR + ".xml konnte nicht gespeichert werden | Message: " + configuration.ErrorMessage);
                await _dialogCoordinator.ShowMessageAsync(this, "Fehler!", "ControlCenterConfiguration" + ConfigurationContainer.Instance.WSNR + ".xml konnte nicht gespeichert werden" +
                                                                             "\nFehler: " + configuration.ErrorMessage);
            }
        }

        /// <summary>
        /// Callback für "Kassenverzeichnis suchen" Button
        /// </summary>
        /// <param name="obj"></param>
        private void searchKassenverzeichnis(object obj)
        {
            using (System.Windows.Forms.FolderBrowserDialog ofdKassenordner = new System.Windows.Forms.FolderBrowserDialog())
            {
                // Without the new-folder button, only existing folders can be picked.
                ofdKassenordner.ShowNewFolderButton = false;

                // The start folder is the current directory if it exists, else C:\X3000, else the
                // drive root.
                if (Directory.Exists(Kassenverzeichnis))
                {
                    ofdKassenordner.SelectedPath = Kassenverzeichnis;
                }
                else if (Directory.Exists(@"C:\X3000"))
                {
                    ofdKassenordner.SelectedPath = @"C:\X3000";
                }
                else
                {
                    ofdKassenordner.SelectedPath = @"C:\";
                }

                // Abbrechen lässt das Kassenverzeichnis unverändert
                if (ofdKassenordner.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    Kassenverzeichnis = ofdKassenordner.SelectedPath;
                }
            }
        }

        /// <summary>
        /// Callback für "Kassenverzeichnis prüfen" Button: ist die param.ini vorhanden und lesbar
        /// </summary>
        /// <param name="obj"></param>
        private async void checkKassenverzeichnis(object obj)
        {
            // Only reports the result; nothing is written.
            clsReadParam param = new clsReadParam(Kassenverzeichnis + @"\param.ini");
            if (param.ErrorNumber == -1)
            {
                await _dialogCoordinator.ShowMessageAsync(this, "Fehler!", "Dieses Kassenverzeichnis enthält keine param.ini" +
                                                                             "\nKassenverzeichnis: " + Kassenverzeichnis);
            }
            else if (param.ErrorNumber != 0)
            {
                await _dialogCoordinator.ShowMessageAsync(this, "Fehler!", "param.ini konnte nicht ausgelesen werden" +
                                                                             "\nPfad: " + Kassenverzeichnis + @"\param.ini" +
                                                                             "\nFehler: " + param.ErrorMessage);
            }
            else
            {
                await _dialogCoordinator.ShowMessageAsync(this, "Kassenverzeichnis prüfen", "param.ini ist vorhanden und konnte ausgelesen werden" +
                                                                                              "\nKassenverzeichnis: " + Kassenverzeichnis);
            }
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Nicht gespeicherte Änderungen verwerfen, wenn die Ansicht verlassen wird
        /// </summary>
        public void SettingsWindowUnloaded()
        {
            // Resets every edited value except LockingPassword, which loadValues leaves out.
            loadValues();
        }

        /// <summary>
        /// Module aus der param.ini übernehmen: bekannte Module behalten Rechner und Reihenfolge,
        /// neue Module kommen ans Ende und laufen auf diesem Rechner, Module die nicht mehr in der param.ini stehen fallen weg.
        /// </summary>
        /// <param name="modulItems">Module der Einstellungen</param>
        /// <param name="paramModulItems">Module der param.ini</param>
        public static List<ModulItem> MergeModulItems(List<ModulItem> modulItems, List<ModulItem> paramModulItems)
        {
            // Modules are matched by ModulName and WsNr using case-sensitive comparison. Kept
            // items retain their MachineName and their order from the settings.
            List<ModulItem> result = modulItems.Where(m => paramModulItems.Any(p => p.ModulName == m.ModulName && p.WsNr == m.WsNr)).ToList();
            // The candidate list is fixed by ToList before anything is added, so a new key that
            // appears twice in param.ini is added twice. For example, settings A/1 on another
            // computer and B/1, with param.ini B/1 and C/2, give B/1 unchanged followed by C/2 on
            // this computer; A/1 is dropped.
            foreach (ModulItem newItem in paramModulItems.Where(p => !result.Any(m => m.ModulName == p.ModulName && m.WsNr == p.WsNr)).ToList())
            {
                // The param.ini item itself is changed and added, not a copy.
                newItem.MachineName = Environment.MachineName;
                result.Add(newItem);
            }
            // A new list is returned; save assigns it to the settings in place of the old one.
            return result;
        }
        #endregion

        #region private Methods
        /// <summary>
        /// Werte aus den Einstellungen und der Konfiguration laden. LockingPassword is left out:
        /// the view fills its password box only once, and the value must stay what the box shows.
        /// </summary>
        private void loadValues()
        {
            Kassenverzeichnis = _settings.Kassenverzeichnis;
            IsMainDirectory = _settings.IsMainDirectory;
            DelayMs = _settings.DelayMs;
            DelayStartMs = _settings.DelayStartMs;
            X3000ServiceName = _settings.X3000ServiceName;
            WKCSetup = _settings.WKCSetup;

            // These two values come from the shared configuration, the rest from the settings.
            Fullscreen = ConfigurationContainer.Instance.Configuration.Fullscreen;
            UnlockOnStartUp = ConfigurationContainer.Instance.Configuration.UnlockOnStartUp;
        }

        /// <summary>
        /// Commands instanzieren
        /// </summary>
        private void SetupCommand()
        {
            // Each command wraps one of the callbacks above, and all of them can always run.
            SaveCmd = new RelayCommand(save);
            SearchKassenverzeichnisCmd = new RelayCommand(searchKassenverzeichnis);
            CheckKassenverzeichnisCmd = new RelayCommand(checkKassenverzeichnis);
        }
        #endregion
    }
}
