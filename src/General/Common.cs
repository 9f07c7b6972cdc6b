/*
 * Starts a list of program modules in list order. Modules for this computer run as local
 * processes; modules assigned to another computer get a start file written into the
 * Kassenverzeichnis. A module on a computer missing from machineItems is skipped with a warning.
 * The delay is inserted only between modules that are actually started, and the progress dialog
 * shows each step.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using MahApps.Metro.Controls.Dialogs;
using NLog;
using X3000_ControlCenterCommon;

namespace X3000ControlCenterServer.General
{
    public static class Common
    {
        private static Logger logger = LogManager.GetLogger("ControlCenterLogger");

        /// <summary>
        /// Startet die Module in ihrer Reihenfolge: Module dieses PCs direkt, Module anderer PCs aus MachineItems
        /// über start{ModulName}{WsNr}.bew mit dem Rechnernamen. Zwischen zwei Modulen wird delayMs gewartet.
        /// </summary>
        public static async Task StartAll(ProgressDialogController controller, int delayMs, List<ModulItem> modulItems, List<MachineItem> machineItems, string kassenverzeichnis)
        {
            bool isFirst = true;

            foreach (var modulItem in modulItems)
            {
                // An empty or null MachineName means this computer; names are compared ignoring
                // case.
                bool isLokal = string.IsNullOrEmpty(modulItem.MachineName) || modulItem.MachineName.ToLower() == Environment.MachineName.ToLower();

                if (!isLokal && !machineItems.Any(m => m.MachineName?.ToLower() == modulItem.MachineName.ToLower()))
                {
                    logger.Warn($"{modulItem.ModulName} {modulItem.WsNr}: Rechner {modulItem.MachineName} ist nicht in der Liste der Rechner");
                    // A skipped module neither starts anything nor costs a delay.
                    continue;
                }

                // For example, three modules where the second is skipped wait delayMs only once,
                // before the third.
                if (!isFirst)
                {
                    await Task.Delay(delayMs);
                }
                isFirst = false;

                if (isLokal)
                {
                    controller.SetMessage($"Starte {modulItem.ModulName} {modulItem.WsNr}");
                    logger.Info($"Starte {kassenverzeichnis}\\{modulItem.ModulName}.exe {modulItem.WsNr}");

                    // Runs {kassenverzeichnis}\{ModulName}.exe with WsNr as its only argument. An
                    // exception from Process.Start ends the loop and leaves the later modules
                    // unstarted.
                    Process.Start(new ProcessStartInfo($@"{kassenverzeichnis}\{modulItem.ModulName}.exe", modulItem.WsNr)
                    {
                        WorkingDirectory = kassenverzeichnis
                    });
                }
                else
                {
                    controller.SetMessage($"Starte {modulItem.ModulName} {modulItem.WsNr} auf {modulItem.MachineName}");
                    logger.Info($"Schreibe start{modulItem.ModulName}{modulItem.WsNr}.bew für {modulItem.MachineName}");

                    // Overwrites an existing file of the same name; the file holds only the target
                    // computer's name.
                    File.WriteAllText($@"{kassenverzeichnis}\start{modulItem.ModulName}{modulItem.WsNr}.bew", modulItem.MachineName);
                }
            }
        }
    }
}
