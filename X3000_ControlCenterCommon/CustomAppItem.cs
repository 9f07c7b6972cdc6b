using System.Diagnostics;
using System.Threading.Tasks;

namespace X3000_ControlCenterCommon
{
    /// <summary>
    /// Benutzerdefinierte Anwendung oder Dienst, der mit den Modulen gestartet wird.
    /// </summary>
    public class CustomAppItem
    {
        #region Properties
        public CustomAppType Type { get; set; }

        public string Name { get; set; }

        public string FileName { get; set; }

        public string WorkingDirectory { get; set; }

        public string Arguments { get; set; }

        public string ServiceName { get; set; }

        /// <summary>
        /// Rechner, auf dem die Anwendung gestartet wird (leer: jeder)
        /// </summary>
        public string HostName { get; set; }

        public bool IsActive { get; set; }
        #endregion

        #region Methods
        /// <summary>
        /// Application: starts FileName with Arguments in WorkingDirectory; Service: starts the
        /// Windows service and waits up to 60 seconds.
        /// </summary>
        public Task Start()
        {
            if (Type == CustomAppType.Service)
            {
                return ServiceManager.StartServiceAsync(ServiceName, 60);
            }

            Process.Start(new ProcessStartInfo(FileName, Arguments) { WorkingDirectory = WorkingDirectory });
            return Task.CompletedTask;
        }
        #endregion
    }
}
