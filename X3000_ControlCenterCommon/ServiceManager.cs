using System;
using System.ServiceProcess;
using System.Threading.Tasks;

namespace X3000_ControlCenterCommon
{
    /// <summary>
    /// Startet und beendet Windows-Dienste.
    /// </summary>
    public static class ServiceManager
    {
        /// <summary>
        /// Starts the service and waits until it runs; throws when it does not run within timeoutSeconds.
        /// </summary>
        public static Task StartServiceAsync(string serviceName, int timeoutSeconds)
        {
            return Task.Run(() =>
            {
                using (var service = new ServiceController(serviceName))
                {
                    if (service.Status == ServiceControllerStatus.Stopped)
                    {
                        service.Start();
                    }
                    service.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromSeconds(timeoutSeconds));
                }
            });
        }

        /// <summary>
        /// Stops the service and waits until it has stopped; throws when it has not stopped within timeoutSeconds.
        /// </summary>
        public static Task StopServiceAsync(string serviceName, int timeoutSeconds)
        {
            return Task.Run(() =>
            {
                using (var service = new ServiceController(serviceName))
                {
                    if (service.Status != ServiceControllerStatus.Stopped && service.Status != ServiceControllerStatus.StopPending)
                    {
                        service.Stop();
                    }
                    service.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromSeconds(timeoutSeconds));
                }
            });
        }
    }
}
