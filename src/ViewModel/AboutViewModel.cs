using MahApps.Metro.Controls.Dialogs;
using System;
using System.Reflection;
using X3000ControlCenterServer.Model.Global;

namespace X3000ControlCenterServer.ViewModel
{
    /// <summary>
    /// Seite "Information": Name und Version des Programms, WSNR und Name dieses PCs
    /// </summary>
    public class AboutViewModel : MVVMBase
    {
        #region Public Fields
        public string AppName { get; } = Assembly.GetExecutingAssembly().GetName().Name;

        public string AppVersion { get; } = Assembly.GetExecutingAssembly().GetName().Version.ToString();

        public string WSNR { get { return ConfigurationContainer.Instance.WSNR; } }

        public string MachineName { get; } = Environment.MachineName;
        #endregion

        /// <summary>
        /// The page shows no dialogs; the coordinator is taken like on the other pages.
        /// </summary>
        public AboutViewModel(IDialogCoordinator dialogCoordinator)
        {
        }
    }
}
