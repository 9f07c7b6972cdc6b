/*
 * Builds three parallel tab lists (dashboard, extras, settings) with one tab per entry in the
 * shared ConfigurationContainer.Instance.Settings list, and keeps the lists and that settings list
 * in step as directories are added or removed. The tab header is the directory's folder name, and
 * it is also part of the settings file name ControlCenterSettings{WSNR}{name}.xml. A null header
 * marks single-directory mode, where the one settings file has no name suffix. Going from one
 * directory to two renames the main file and names the first tabs. Going back to one renames the
 * file back and clears the headers.
 */
using MahApps.Metro.Controls.Dialogs;
using NLog;
using System;
using System.IO;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Collections.ObjectModel;
using System.Linq;
using X3000ControlCenterServer.View;
using X3000_ControlCenterCommon;
using X3000ControlCenterServer.Model.Global;


namespace X3000ControlCenterServer.ViewModel
{
	/// <summary>
	/// View model behind the directory tabs; its two commands are the only paths that change the
	/// tab collections after construction.
	/// </summary>
	class TabViewModel : MVVMBase
	{
		#region Fields

		/// <summary>
		/// Resolved by name, so it writes to whatever targets the "ControlCenterLogger"
		/// configuration defines.
		/// </summary>
		private static Logger logger = LogManager.GetLogger("ControlCenterLogger");

		/// <summary>
		/// Every message dialog is shown with this view model as its MahApps context, so the bound
		/// view must be registered for dialog participation.
		/// </summary>
		private IDialogCoordinator _dialogCoordinator = null;
		/// <summary>
		/// Written through the Selected*Tab properties by addDirectory; removeDirectory reads only
		/// the settings selection to decide what to delete.
		/// </summary>
		private System.Windows.Controls.TabItem _selectedDashboardTab;
		private System.Windows.Controls.TabItem _selectedExtrasTab;
		private System.Windows.Controls.TabItem _selectedSettingsTab;

		#endregion

		#region Constructors

		/// <summary>
		/// Commands are created first; then the settings list is seeded if empty, and one tab per
		/// setting is added to each list in the same order.
		/// </summary>
		public TabViewModel(IDialogCoordinator dialogCoordinator)
		{
			_dialogCoordinator = dialogCoordinator;
			DashboardTabItems = new ObservableCollection<TabItem>();
			ExtrasTabItems = new ObservableCollection<TabItem>();
			SettingsTabItems = new ObservableCollection<TabItem>();

			setupCommands();

			//Wenn der Dienst zum ersten Mal gestartet wird müssen die Einstellungen erstellt werden
			if (ConfigurationContainer.Instance.Settings.Count() == 0)
			{
				// First start: one settings object pointing at the unsuffixed file in the working
				// directory, e.g. with WSNR 7 it is ...\ControlCenterSettings7.xml.
				ConfigurationContainer.Instance.Settings.Add(new ControlCenterSettings(Directory.GetCurrentDirectory() + @"\ControlCenterSettings" + ConfigurationContainer.Instance.WSNR + ".xml"));
			}

			//Hauptverzeichnis immer zuerst anzeigen
			foreach (ControlCenterSettings item in ConfigurationContainer.Instance.Settings.OrderBy(x => !x.IsMainDirectory))
			{
				// OrderBy on !IsMainDirectory sorts false before true, so the main directory comes
				// first. Because OrderBy is stable, the rest keep their list order.
				string header = null;

				// A lone directory gets a null header, and so does an entry whose folder no longer
				// exists. removeDirectory refuses to act on a tab with a null header.
				if (Directory.Exists(item.Kassenverzeichnis) && ConfigurationContainer.Instance.Settings.Count() > 1)
				{
					DirectoryInfo directoryInfo = new DirectoryInfo(item.Kassenverzeichnis);
					header = directoryInfo.Name;
				}

				// The same header goes into all three lists, so the lists line up by index and can
				// be matched by header text.
				DashboardTabItems.Add(new TabItem() { Header = header, Content = new DashboardView(), DataContext = new DashboardViewModel(item) });
				ExtrasTabItems.Add(new TabItem() { Header = header, Content = new ExtrasView(), DataContext = new ExtrasViewModel(item) });
				// Tabs built here pass false to SettingsViewModel, while directories added at
				// runtime pass true.
				SettingsTabItems.Add(new TabItem() { Header = header, Content = new SettingsView(), DataContext = new SettingsViewModel(item, false) });
			}
		}

		#endregion

		#region Properties

		/// <summary>
		/// Parallel collections: index i in each list belongs to the same settings object, and
		/// removeDirectory depends on this when it uses index 0.
		/// </summary>
		public ObservableCollection<TabItem> DashboardTabItems { get; set; }
		public ObservableCollection<TabItem> ExtrasTabItems { get; set; }
		public ObservableCollection<TabItem> SettingsTabItems { get; set; }

		public System.Windows.Controls.TabItem SelectedDashboardTab
		{
			get { return _selectedDashboardTab; }
			set
			{
				// Raises the change event even when the value does not change; addDirectory sets
				// this to switch the view to a newly created tab.
				_selectedDashboardTab = value;
				OnPropertyChanged("SelectedDashboardTab");
			}
		}

		public System.Windows.Controls.TabItem SelectedExtrasTab
		{
			get { return _selectedExtrasTab; }
			set
			{
				_selectedExtrasTab = value;
				OnPropertyChanged("SelectedExtrasTab");
			}
		}

		public System.Windows.Controls.TabItem SelectedSettingsTab 
		{
			get { return _selectedSettingsTab; }
			set
			{
				_selectedSettingsTab = value;
				OnPropertyChanged("SelectedSettingsTab");
			}
		}

		/// <summary>
		/// Bound by the view; instances are created in setupCommands during construction.
		/// </summary>
		public RelayCommand AddDirectoryCmd { get; set; }
		public RelayCommand DeleteDirectoryCmd { get; set; }

		#endregion

		#region Methods

		/// <summary>
		/// Flow: check that the single main settings file is saved, pick and validate a folder,
		/// reject duplicates, rename the main file if this makes two directories, then save a new
		/// settings file and add one tab to each list.
		/// </summary>
		private async void addDirectory(object obj)
		{
			//Wenn die Einstellungsdatei vom Hauptverzeichnis nicht geschrieben wurder.
			//Dann werden die Einstellungen nicht beim neuen Verzeichnis reingeschrieben
			if (ConfigurationContainer.Instance.Settings.Count() == 1)
			{
				ControlCenterSettings settings = ConfigurationContainer.Instance.Settings.First();
				// Re-reading from disk judges what is saved, not unsaved edits in memory.
				settings.Read();

				// ErrorNumber -1 gets only the save prompt; any other nonzero value is logged
				// together with the reader's message.
				if (settings.ErrorNumber == -1)
				{
					await _dialogCoordinator.ShowMessageAsync(this, "Warnung!", "Bitte zuerst aktuelle Einstellungen speichern");
					return;
				}
				else if (settings.ErrorNumber != 0)
				{
					logger.Error("ControlCenterSettings" + ConfigurationContainer.Instance.WSNR + ".xml konnte nicht eingelesen werden | Message: " + settings.ErrorMessage);
					await _dialogCoordinator.ShowMessageAsync(this, "Warnung!", "ControlCenterSettings" + ConfigurationContainer.Instance.WSNR + ".xml konnte nicht eingelesen werden " +
										 "\nMessage: " + settings.ErrorMessage + "\n\nBitte zuerst aktuelle Einstellungen speichern!");
					return;
				}
				else
				{
					// A file that reads cleanly still counts as unsaved if it lacks the directory,
					// any module items or the delay.
					if (string.IsNullOrEmpty(settings.Kassenverzeichnis) || settings.ModulItems == null || settings.ModulItems.Count == 0 || string.IsNullOrEmpty(settings.DelayMs))
					{
						await _dialogCoordinator.ShowMessageAsync(this, "Warnung!", "Bitte zuerst aktuelle Einstellungen speichern");
						return;
					}
				}
			}

			System.Windows.Forms.FolderBrowserDialog ofdKassenordner = new System.Windows.Forms.FolderBrowserDialog();
			ofdKassenordner.ShowNewFolderButton = false;

			// This only sets where the dialog starts browsing; the user can still choose any
			// folder.
			if (Directory.Exists(@"C:\X3000"))
			{
				ofdKassenordner.SelectedPath = @"C:\X3000";
			}
			else
			{
				ofdKassenordner.SelectedPath = @"C:\";
			}

			// A cancelled dialog ends here; its SelectedPath would still hold the preset.
			if (ofdKassenordner.ShowDialog() != System.Windows.Forms.DialogResult.OK)
			{
				ofdKassenordner.Dispose();
				return;
			}
			string kassenverzeichnis = ofdKassenordner.SelectedPath;
			ofdKassenordner.Dispose();

			//Wenn kein Verzeichnis gewählt wurde
			if (string.IsNullOrEmpty(kassenverzeichnis))
			{
				logger.Error("Gewähltes Verzeichnis ist nicht vorhanden");
				return;
			}

			// Only the exact string "C:\" is compared, so the root of another drive passes this
			// check.
			if (kassenverzeichnis == @"C:\")
			{
				logger.Error(@"Kassenverzeichnis kann nicht ""C:"" sein");
				await _dialogCoordinator.ShowMessageAsync(this, "Fehler!", "Das Kassenverzeichnis darf nicht " + @"""C:\""" + " sein");
				return;
			}

			if (!Directory.Exists(kassenverzeichnis))
			{
				logger.Error("Kassenverzeichnis: " + kassenverzeichnis + " existiert nicht");
				await _dialogCoordinator.ShowMessageAsync(this, "Fehler!", "Das Kassenverzeichnis existiert nicht");
				return;
			}

			// The folder must hold a param.ini that can be read. Only -1 (missing) and -2 (read
			// error) stop the add; any other value lets it go on.
			clsReadParam param = new clsReadParam(kassenverzeichnis + @"\param.ini");
			if (param.ErrorNumber == -1)
			{
				logger.Error("Datei nicht vorhanden: " + kassenverzeichnis + @"\param.ini");
				await _dialogCoordinator.ShowMessageAsync(this, "Fehler!", "Dieses Kassenverzeichnis enthält keine param.ini" +
									 "\nKassenverzeichnis: " + kassenverzeichnis);
				return;
			}
			else if (param.ErrorNumber == -2)
			{
				logger.Error("Fehler beim Auslesen der Datei " + kassenverzeichnis + @"\param.ini");
				await _dialogCoordinator.ShowMessageAsync(this, "Fehler!", "param.ini konnte nicht ausgelesen werden" +
									 "\nPfad: " + kassenverzeichnis + @"\param.ini");
				return;
			}

			DirectoryInfo kassenverzeichnisInfo = new DirectoryInfo(kassenverzeichnis);
			// Only the last path segment is used, e.g. C:\X3000\Kasse2 gives "Kasse2". Two folders
			// with the same name under different parents map to the same file, and the File.Exists
			// check below rejects the second.
			string tabname = kassenverzeichnisInfo.Name;

			//Wenn dieses Verzeichnis schon im Control Center angelegt wurde
			if (File.Exists(Directory.GetCurrentDirectory() + @"\ControlCenterSettings" + ConfigurationContainer.Instance.WSNR + tabname + ".xml"))
			{
				logger.Error("Dieses Verzeichnis ist bereits vorhanden");
				await _dialogCoordinator.ShowMessageAsync(this, "Fehler!", "Das Verzeichnis ist bereits vorhanden" +
									 "\nPfad: " + kassenverzeichnis);
				return;
			}

			//Wenn bisher nur das Hauptverzeichnis vorhanden ist
			if (ConfigurationContainer.Instance.Settings.Count == 1)
			{
				//Hauptverzeichnis von ControlCenterSettings.xml in ControlCenterSettings{WSNR}{Hauptverzeichnis}.xml umbennenen
				ControlCenterSettings settings = ConfigurationContainer.Instance.Settings.First();
				// Single-to-multi switch: the main file gets its folder name as suffix, so both
				// directories follow the same naming scheme.
				string mainkassenverzeichnis = "";

				try
				{
					// DirectoryInfo throws on a null or empty path, so a main setting without a
					// directory stops the add here, before any file changes.
					DirectoryInfo mainkassenverzeichnisInfo = new DirectoryInfo(settings.Kassenverzeichnis);
					mainkassenverzeichnis = mainkassenverzeichnisInfo.Name;
				}
				catch
				{
					logger.Error("ControlCenterSettings konnte nicht umbennant werden, da das Kassenverzeichnis" + @" nicht bekannt ist");
					await _dialogCoordinator.ShowMessageAsync(this, "Fehler!", "ControlCenterSettings konnte nicht umbennant werden, da das Kassenverzeichnis" +
										 @" nicht bekannt ist");
					return;
				}

				//Wenn der gewählte Pfad der selbe ist wie vom Hauptpfad
				if (tabname == mainkassenverzeichnis)
				{
					logger.Error("Dieses Verzeichnis ist bereits vorhanden");
					await _dialogCoordinator.ShowMessageAsync(this, "Fehler!", "Das Verzeichnis ist bereits vorhanden" +
										 "\nPfad: " + kassenverzeichnis);
					return;
				}

				try
				{
					// File.Move throws if the target already exists, and the catch then stops the
					// add.
					File.Move(Directory.GetCurrentDirectory() + @"\ControlCenterSettings" + ConfigurationContainer.Instance.WSNR + ".xml",
						 Directory.GetCurrentDirectory() + @"\ControlCenterSettings" + ConfigurationContainer.Instance.WSNR + mainkassenverzeichnis + ".xml");
				}
				catch (Exception ex)
				{
					logger.Error(ex, "ControlCenterSettings konnte nicht umbennant werden");
					
					await _dialogCoordinator.ShowMessageAsync(this, "Fehler!", "ControlCenterSettings konnte nicht umbennant werden"
						 + "\nFehler: " + ex.Message);
					return;
				}

				// Points the object at the renamed file so that later Save and Read calls use the
				// new name.
				settings.ChangeFilename(Directory.GetCurrentDirectory() + @"\ControlCenterSettings" + ConfigurationContainer.Instance.WSNR + mainkassenverzeichnis + ".xml");

				// A failed reload is only reported; the add continues with the values already in
				// memory.
				settings.Read();
				if (settings.ErrorNumber != 0)
				{
					await _dialogCoordinator.ShowMessageAsync(this, "Fehler!", "ControlCenterSettings" + ConfigurationContainer.Instance.WSNR + ".xml konnte nicht geladen werden"
										 + "\nFehler: " + settings.ErrorMessage);
					logger.Error("ControlCenterSettings" + ConfigurationContainer.Instance.WSNR + ".xml konnte nicht eingelesen werden | Message: " + settings.ErrorMessage);
				}

				//Main Einstellungen in die Liste umbennenen
				DashboardTabItems.First().Header = mainkassenverzeichnis;
				// In single mode the one existing tab is at index 0 of each list, and First()
				// selects it.
				ExtrasTabItems.First().Header = mainkassenverzeichnis;
				SettingsTabItems.First().Header = mainkassenverzeichnis;
			}

			// Only the directory is set before the first save; other values are left at whatever
			// the settings class starts with.
			ControlCenterSettings neueEinstellungen = new ControlCenterSettings(Directory.GetCurrentDirectory() + @"\ControlCenterSettings" + ConfigurationContainer.Instance.WSNR + tabname + ".xml");
			neueEinstellungen.Kassenverzeichnis = kassenverzeichnis;
			neueEinstellungen.Save();

			// A failed save is only logged, and the tab is still added.
			if (neueEinstellungen.ErrorNumber != 0)
			{
				logger.Error("Einstellungen wurden nicht gespeichert | Message: " + neueEinstellungen.ErrorMessage);
			}

			// Lock state is copied from the container only for dashboards created here, not in the
			// constructor.
			DashboardTabItems.Add(new TabItem() { Header = tabname, Content = new DashboardView(), DataContext = new DashboardViewModel(neueEinstellungen) { IsLocked = ConfigurationContainer.Instance.IsLocked } });
			ExtrasTabItems.Add(new TabItem() { Header = tabname, Content = new ExtrasView(), DataContext = new ExtrasViewModel(neueEinstellungen) });
			SettingsTabItems.Add(new TabItem() { Header = tabname, Content = new SettingsView(), DataContext = new SettingsViewModel(neueEinstellungen, true) { ButtonKassenverzeichnisIsEnabled = true} });
			// The settings object is added last, after all three tabs, so removeDirectory finds it
			// by folder name.
			ConfigurationContainer.Instance.Settings.Add(neueEinstellungen);

			//Den TabItem auswählen das gerade erstellt wurde
			SelectedDashboardTab = DashboardTabItems.Last();
			// Selecting the new tabs also makes the settings tab the target of a following delete.
			SelectedExtrasTab = ExtrasTabItems.Last();
			SelectedSettingsTab = SettingsTabItems.Last();
		}

		/// <summary>
		/// Kassendateiverzeichnis aus Liste und Einstellungsdatei löschen.
		/// Wenn nur noch ein Tab vorhanden ist wird ControlCenterSettings{WSNR}{tabname}.xml in ControlCenterSettings{WSNR}.xml umbennant
		/// und die Tabnamen geleert.
		/// </summary>
		/// <param name="obj"></param>
		private async void removeDirectory(object obj)
		{
			// Default focus on "Nein" keeps a quick Enter press from confirming the deletion.
			MetroDialogSettings mds = new MetroDialogSettings()
			{
				AffirmativeButtonText = "Ja",
				NegativeButtonText = "Nein",
				AnimateHide = false,
				DefaultButtonFocus = MessageDialogResult.Negative
			};

			// The header is used as the key for the file name, the tabs and the settings entry.
			// A single unnamed tab (Header null) is the only directory and stays in place.
			if (_selectedSettingsTab?.Header == null)
			{
				return;
			}
			// The header text is the key for the file name, the tab matching and the settings
			// match below.
			string selectedTabName = _selectedSettingsTab.Header.ToString();

			//Betroffene Kassendatei löschen
			if (await _dialogCoordinator.ShowMessageAsync(this, "Warnung!", "Wollen Sie das Kassenverzeichniss " + @"""" + selectedTabName + @""" wirklich löschen?", MessageDialogStyle.AffirmativeAndNegative, mds) == MessageDialogResult.Negative)
			{
				return;
			}

			try
			{
				// A missing file is not an error. A failed delete returns before any tab or
				// setting is removed, so the lists stay unchanged.
				if (File.Exists(Directory.GetCurrentDirectory() + @"\ControlCenterSettings" + ConfigurationContainer.Instance.WSNR + selectedTabName + ".xml"))
				{
					File.Delete(Directory.GetCurrentDirectory() + @"\ControlCenterSettings" + ConfigurationContainer.Instance.WSNR + selectedTabName + ".xml");
				}
			}
			catch (Exception ex)
			{
				logger.Error(ex, "ControlCenterSettings" + ConfigurationContainer.Instance.WSNR + selectedTabName + ".xml konnte nicht gelöscht werden");
				
				await _dialogCoordinator.ShowMessageAsync(this, "Fehler!", "ControlCenterSettings" + ConfigurationContainer.Instance.WSNR + selectedTabName + ".xml konnte nicht gelöscht werden" +
									 "\nFehler: " + ex.Message);
				return;
			}

			//Entsprechende Einträge in den Collections löschen
			DashboardTabItems.Remove(DashboardTabItems.Where(t => t.Header.ToString() == selectedTabName).First());
			// Each list removes the first tab whose header matches; First() throws if none
			// matches.
			ExtrasTabItems.Remove(ExtrasTabItems.Where(t => t.Header.ToString() == selectedTabName).First());
			SettingsTabItems.Remove(SettingsTabItems.Where(t => t.Header.ToString() == selectedTabName).First());
			// Settings are matched by folder name ignoring case, and every match is removed, e.g.
			// header "Kasse2" removes a setting for D:\kasse2.
			ConfigurationContainer.Instance.Settings.RemoveAll(s => new DirectoryInfo(s.Kassenverzeichnis).Name.ToLower() == selectedTabName.ToLower());

			//Wenn nur noch ein Kassenverzeichnis übrig ist
			if (ConfigurationContainer.Instance.Settings.Count() == 1)
			{
				//ControlCenterSettings{WSNR}{selectedTabItem}.xml in ControlCenterSettings{WSNR}.xml umbennen
				try
				{
					// After the removal the remaining directory is at index 0. Its file is renamed
					// back to the unsuffixed name, and any failure is ignored.
					File.Move(Directory.GetCurrentDirectory() + @"\ControlCenterSettings" + ConfigurationContainer.Instance.WSNR + SettingsTabItems[0].Header.ToString() + ".xml",
						 Directory.GetCurrentDirectory() + @"\ControlCenterSettings" + ConfigurationContainer.Instance.WSNR + ".xml");
				}
				catch { }

				//Das setting anpassen und speichern
				ControlCenterSettings settings = ConfigurationContainer.Instance.Settings.First();

				// Re-pointed to the unsuffixed name whether or not the move worked, then read back
				// from there.
				settings.ChangeFilename(Directory.GetCurrentDirectory() + @"\ControlCenterSettings" + ConfigurationContainer.Instance.WSNR + ".xml");

				settings.Read();
				if (settings.ErrorNumber != 0)
				{
					await _dialogCoordinator.ShowMessageAsync(this, "Fehler!", "ControlCenterSettings" + ConfigurationContainer.Instance.WSNR + ".xml konnte nicht geladen werden"
										 + "\nFehler: " + settings.ErrorMessage);
					logger.Error("ControlCenterSettings" + ConfigurationContainer.Instance.WSNR + ".xml konnte nicht eingelesen werden | Message: " + settings.ErrorMessage);
				}

				//Tabname leeren
				DashboardTabItems[0].Header = null;
				ExtrasTabItems[0].Header = null;
				SettingsTabItems[0].Header = null;
			}
		}

		/// <summary>
		/// Runs in the constructor before any tabs are built, so both commands exist when the view
		/// binds.
		/// </summary>
		private void setupCommands()
		{
			AddDirectoryCmd = new RelayCommand(addDirectory);
			DeleteDirectoryCmd = new RelayCommand(removeDirectory);
		}

		#endregion
	}
}
