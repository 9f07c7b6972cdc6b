using NLog;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Threading;
using X3000_ControlCenterCommon;

namespace X3000ControlCenterServer.ViewModel
{
    /// <summary>
    /// Dashboard eines Kassenverzeichnisses: Module mit Laufstatus, Startreihenfolge, Rechner und
    /// benutzerdefinierte Anwendungen. Jede Änderung wird sofort in den Einstellungen gespeichert.
    /// </summary>
    public class DashboardViewModel : MVVMBase
    {
        #region Private Fields
        private static Logger logger = LogManager.GetLogger("ControlCenterLogger");

        private ControlCenterSettings _settings;
        private DispatcherTimer _timer;
        private bool _isLocked = true;
        private ObservableCollection<DashboardModulItem> _modulItems;
        private DashboardModulItem _selectedModulItem;
        private string _modulMachineName;
        private MachineItem _selectedMachine;
        private string _newMachineName;
        private CustomAppItem _selectedCustomApp;
        private CustomAppItem _editCustomApp;
        private int _editCustomAppIndex = -1;
        #endregion

        #region Public Fields
        /// <summary>
        /// Gesperrt: alle Bedienelemente zum Bearbeiten sind deaktiviert
        /// </summary>
        public bool IsLocked { get { return _isLocked; } set { _isLocked = value; OnPropertyChanged("IsLocked"); OnPropertyChanged("IsUnlocked"); } }

        public bool IsUnlocked { get { return !_isLocked; } }

        /// <summary>
        /// Module in Startreihenfolge mit Laufstatus
        /// </summary>
        public ObservableCollection<DashboardModulItem> ModulItems { get { return _modulItems; } set { _modulItems = value; OnPropertyChanged("ModulItems"); } }

        public DashboardModulItem SelectedModulItem
        {
            get { return _selectedModulItem; }
            set
            {
                _selectedModulItem = value;
                OnPropertyChanged("SelectedModulItem");
                ModulMachineName = value?.MachineName;
            }
        }

        /// <summary>
        /// Rechner des gewählten Moduls im Konfigurations-Flyout
        /// </summary>
        public string ModulMachineName { get { return _modulMachineName; } set { _modulMachineName = value; OnPropertyChanged("ModulMachineName"); } }

        /// <summary>
        /// Rechner des Verzeichnisses (Kopie, damit die Liste nach jeder Änderung neu angezeigt wird)
        /// </summary>
        public List<MachineItem> MachineItems { get { return _settings.MachineItems.ToList(); } }

        public MachineItem SelectedMachine { get { return _selectedMachine; } set { _selectedMachine = value; OnPropertyChanged("SelectedMachine"); } }

        public string NewMachineName { get { return _newMachineName; } set { _newMachineName = value; OnPropertyChanged("NewMachineName"); } }

        /// <summary>
        /// Benutzerdefinierte Anwendungen (Kopie, wie MachineItems)
        /// </summary>
        public List<CustomAppItem> CustomAppItems { get { return _settings.CustomAppItems.ToList(); } }

        public CustomAppItem SelectedCustomApp { get { return _selectedCustomApp; } set { _selectedCustomApp = value; OnPropertyChanged("SelectedCustomApp"); } }

        /// <summary>
        /// Eintrag, der im Flyout neu angelegt oder bearbeitet wird
        /// </summary>
        public CustomAppItem EditCustomApp { get { return _editCustomApp; } set { _editCustomApp = value; OnPropertyChanged("EditCustomApp"); OnPropertyChanged("EditCustomAppTypeIndex"); } }

        /// <summary>
        /// Index der Typauswahl: 0 Application, 1 Service
        /// </summary>
        public int EditCustomAppTypeIndex { get { return (int)_editCustomApp.Type; } set { _editCustomApp.Type = (CustomAppType)value; OnPropertyChanged("EditCustomAppTypeIndex"); } }
        #endregion

        #region Commands
        public RelayCommand SortUpCmd { get; set; }
        public RelayCommand SortDownCmd { get; set; }
        public RelayCommand SortDefaultCmd { get; set; }
        public RelayCommand SaveModulConfigCmd { get; set; }
        public RelayCommand AddMachineCmd { get; set; }
        public RelayCommand RemoveMachineCmd { get; set; }
        public RelayCommand AddCustomAppCmd { get; set; }
        public RelayCommand EditCustomAppCmd { get; set; }
        public RelayCommand SaveCustomAppCmd { get; set; }
        public RelayCommand CancelCustomAppCmd { get; set; }
        public RelayCommand DeleteCustomAppCmd { get; set; }
        #endregion

        public DashboardViewModel(ControlCenterSettings settings)
        {
            _settings = settings;
            _editCustomApp = new CustomAppItem();
            SetupCommand();

            _timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
            _timer.Tick += (s, e) => refreshModulItems();
            refreshModulItems();
            StartTimer();
        }

        #region Public Methods
        public void StartTimer()
        {
            _timer.Start();
        }

        public void StopTimer()
        {
            _timer.Stop();
        }
        #endregion

        #region Callbacks
        /// <summary>
        /// Callback für "Nach oben" Button
        /// </summary>
        private void sortUp(object obj)
        {
            moveModul(-1);
        }

        /// <summary>
        /// Callback für "Nach unten" Button
        /// </summary>
        private void sortDown(object obj)
        {
            moveModul(1);
        }

        /// <summary>
        /// Callback für "Standard" Button: Reihenfolge der param.ini, die Rechner der Module bleiben erhalten, neue laufen auf diesem Rechner
        /// </summary>
        private void sortDefault(object obj)
        {
            clsReadParam param = new clsReadParam(_settings.Kassenverzeichnis + "\\param.ini");
            if (param.ErrorNumber != 0)
            {
                logger.Error("param.ini konnte nicht ausgelesen werden | Pfad: " + _settings.Kassenverzeichnis + "\\param.ini | Message: " + param.ErrorMessage);
                return;
            }

            foreach (ModulItem item in param.ModulItems)
            {
                ModulItem oldItem = _settings.ModulItems.FirstOrDefault(m => m.ModulName == item.ModulName && m.WsNr == item.WsNr);
                item.MachineName = oldItem != null ? oldItem.MachineName : Environment.MachineName;
            }

            _settings.ModulItems = param.ModulItems;
            saveSettings();
            refreshModulItems();
        }

        /// <summary>
        /// Callback für "Speichern" Button im Flyout des Moduls
        /// </summary>
        private void saveModulConfig(object obj)
        {
            if (SelectedModulItem == null)
            {
                return;
            }

            SelectedModulItem.MachineName = ModulMachineName;
            saveSettings();
        }

        /// <summary>
        /// Callback für "Rechner hinzufügen" Button
        /// </summary>
        private void addMachine(object obj)
        {
            if (string.IsNullOrEmpty(NewMachineName))
            {
                return;
            }

            _settings.MachineItems.Add(new MachineItem { MachineName = NewMachineName });
            NewMachineName = string.Empty;
            saveSettings();
            OnPropertyChanged("MachineItems");
        }

        /// <summary>
        /// Callback für "Rechner entfernen" Button
        /// </summary>
        private void removeMachine(object obj)
        {
            if (SelectedMachine == null)
            {
                return;
            }

            _settings.MachineItems.Remove(SelectedMachine);
            saveSettings();
            OnPropertyChanged("MachineItems");
        }

        /// <summary>
        /// Callback für "Hinzufügen" Button der benutzerdefinierten Anwendungen
        /// </summary>
        private void addCustomApp(object obj)
        {
            _settings.CustomAppItems.Add(takeEditCustomApp());
            saveSettings();
            OnPropertyChanged("CustomAppItems");
        }

        /// <summary>
        /// Callback für "Bearbeiten" Button: eine Kopie des gewählten Eintrags wird bearbeitet
        /// </summary>
        private void editCustomApp(object obj)
        {
            if (SelectedCustomApp == null)
            {
                return;
            }

            _editCustomAppIndex = _settings.CustomAppItems.IndexOf(SelectedCustomApp);
            EditCustomApp = new CustomAppItem
            {
                Type = SelectedCustomApp.Type,
                Name = SelectedCustomApp.Name,
                FileName = SelectedCustomApp.FileName,
                WorkingDirectory = SelectedCustomApp.WorkingDirectory,
                Arguments = SelectedCustomApp.Arguments,
                ServiceName = SelectedCustomApp.ServiceName,
                HostName = SelectedCustomApp.HostName,
                IsActive = SelectedCustomApp.IsActive
            };
        }

        /// <summary>
        /// Callback für "Speichern" Button: ersetzt den bearbeiteten Eintrag
        /// </summary>
        private void saveCustomApp(object obj)
        {
            int index = _editCustomAppIndex;
            CustomAppItem item = takeEditCustomApp();
            if (index < 0 || index >= _settings.CustomAppItems.Count)
            {
                return;
            }

            _settings.CustomAppItems[index] = item;
            saveSettings();
            OnPropertyChanged("CustomAppItems");
        }

        /// <summary>
        /// Callback für "Abbrechen" Button: verwirft die Eingaben
        /// </summary>
        private void cancelCustomApp(object obj)
        {
            takeEditCustomApp();
        }

        /// <summary>
        /// Callback für "Löschen" Button
        /// </summary>
        private void deleteCustomApp(object obj)
        {
            takeEditCustomApp();
            if (SelectedCustomApp == null)
            {
                return;
            }

            _settings.CustomAppItems.Remove(SelectedCustomApp);
            saveSettings();
            OnPropertyChanged("CustomAppItems");
        }
        #endregion

        #region private Methods
        /// <summary>
        /// Commands instanzieren
        /// </summary>
        private void SetupCommand()
        {
            SortUpCmd = new RelayCommand(sortUp);
            SortDownCmd = new RelayCommand(sortDown);
            SortDefaultCmd = new RelayCommand(sortDefault);
            SaveModulConfigCmd = new RelayCommand(saveModulConfig);
            AddMachineCmd = new RelayCommand(addMachine);
            RemoveMachineCmd = new RelayCommand(removeMachine);
            AddCustomAppCmd = new RelayCommand(addCustomApp);
            EditCustomAppCmd = new RelayCommand(editCustomApp);
            SaveCustomAppCmd = new RelayCommand(saveCustomApp);
            CancelCustomAppCmd = new RelayCommand(cancelCustomApp);
            DeleteCustomAppCmd = new RelayCommand(deleteCustomApp);
        }

        /// <summary>
        /// Übernimmt die Liste aus den Einstellungen, wenn sie anderswo ersetzt wurde (z.B. von der
        /// Einstellungsseite), und aktualisiert den Laufstatus jedes Moduls.
        /// </summary>
        private void refreshModulItems()
        {
            if (ModulItems == null || !ModulItems.Select(m => m.Modul).SequenceEqual(_settings.ModulItems))
            {
                ModulItems = new ObservableCollection<DashboardModulItem>(_settings.ModulItems.Select(m => new DashboardModulItem(m)));
            }

            foreach (DashboardModulItem item in ModulItems)
            {
                item.IsRunning = item.Modul.IsRunning(_settings.PRSTARTDirectory);
            }
        }

        /// <summary>
        /// Verschiebt das gewählte Modul in der Startreihenfolge um offset Plätze
        /// </summary>
        private void moveModul(int offset)
        {
            if (SelectedModulItem == null)
            {
                return;
            }

            int index = _settings.ModulItems.IndexOf(SelectedModulItem.Modul);
            int newIndex = index + offset;
            if (index < 0 || newIndex < 0 || newIndex >= _settings.ModulItems.Count)
            {
                return;
            }

            _settings.ModulItems.RemoveAt(index);
            _settings.ModulItems.Insert(newIndex, SelectedModulItem.Modul);
            ModulItems.Move(index, newIndex);
            saveSettings();
        }

        /// <summary>
        /// Gibt den Eintrag des Flyouts zurück und leert die Eingaben
        /// </summary>
        private CustomAppItem takeEditCustomApp()
        {
            CustomAppItem item = EditCustomApp;
            // Ein Dienst wird unter seinem Dienstnamen angezeigt
            if (item.Type == CustomAppType.Service)
            {
                item.Name = item.ServiceName;
            }

            _editCustomAppIndex = -1;
            EditCustomApp = new CustomAppItem();
            return item;
        }

        private void saveSettings()
        {
            _settings.Save();
            if (_settings.ErrorNumber != 0)
            {
                logger.Error("Einstellungen konnten nicht gespeichert werden | Message: " + _settings.ErrorMessage);
            }
        }
        #endregion
    }

    /// <summary>
    /// Ein Modul in der Liste des Dashboards mit seinem Laufstatus
    /// </summary>
    public class DashboardModulItem : MVVMBase
    {
        private bool _isRunning;

        public DashboardModulItem(ModulItem modul)
        {
            Modul = modul;
        }

        public ModulItem Modul { get; private set; }

        public string MachineName { get { return Modul.MachineName; } set { Modul.MachineName = value; OnPropertyChanged("MachineName"); } }

        public bool IsRunning { get { return _isRunning; } set { _isRunning = value; OnPropertyChanged("IsRunning"); } }
    }
}
