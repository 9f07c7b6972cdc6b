using System;
using Microsoft.Win32.TaskScheduler;

namespace X3000_ControlCenterFunction
{
    /// <summary>
    /// Legt Aufgaben im Stammordner der Windows-Aufgabenplanung an und löscht sie
    /// </summary>
    public class TaskSchedulerClient : IDisposable
    {
        private readonly TaskService _taskService = new TaskService();

        /// <summary>
        /// Registriert die Aufgabe (XML-Definition) unter name im Stammordner; eine vorhandene wird ersetzt
        /// </summary>
        public void Create(string name, string xmlText)
        {
            // Die Aufgaben starten das ControlCenter mit Oberfläche, daher in der Sitzung des angemeldeten Benutzers
            _taskService.RootFolder.RegisterTask(name, xmlText, TaskCreation.CreateOrUpdate, null, null, TaskLogonType.InteractiveToken);
        }

        /// <summary>
        /// Löscht die Aufgabe name aus dem Stammordner
        /// </summary>
        public void Delete(string name)
        {
            _taskService.RootFolder.DeleteTask(name);
        }

        public void Dispose()
        {
            _taskService.Dispose();
        }
    }
}
