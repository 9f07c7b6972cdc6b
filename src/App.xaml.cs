/*
 * Starts the server process: it takes the WSNR from the command line, points the NLog file log at
 * a WSNR-specific file and allows one running instance per WSNR through a named mutex. A later
 * start with the same WSNR sends its arguments to the running instance over a named pipe of the
 * same name, then exits. The first instance listens on that pipe in a background task and hands
 * each batch of arguments to the main window on the UI thread. ReleaseSingleInstance lets a
 * restarted process take over the name before this one ends.
 */
using System;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using NLog;
using NLog.Config;
using NLog.Targets;
using X3000ControlCenterServer.Model.EventArgs;
using X3000ControlCenterServer.Model.Global;

namespace X3000ControlCenterServer
{
    /// <summary>
    /// Programmstart: WSNR, Logbuch, eine Instanz je WSNR, Hauptfenster.
    /// </summary>
    public partial class App : Application
    {
        private static Logger logger = LogManager.GetLogger("ControlCenterLogger");
        private static Mutex _singleInstanceMutex;

        #region Start
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            string[] args = e.Args;

            // Die WSNR ist das erste Argument, wenn es nicht mit '-' beginnt (Autostart/Neustart-Aufgaben)
            string wsnr = args.Length > 0 && !args[0].StartsWith("-") ? args[0] : string.Empty;
            // For example, arguments "2 -minimize" give WSNR "2", so the mutex and pipe are named
            // "X3000ControlCenterServer2" and the log file "ControlCenterServer2.log". A first
            // argument "-minimize" leaves the WSNR empty.
            ConfigurationContainer.Instance.WSNR = wsnr;

            // Configured before the first log call, so every startup message lands in the
            // WSNR-specific file.
            setupLogging(wsnr);

            string instanceName = "X3000ControlCenterServer" + wsnr;
            // Kept in a static field, so ownership lasts for the whole process; the same name is
            // reused as the pipe name.
            _singleInstanceMutex = new Mutex(false, instanceName);
            bool isFirstInstance;

            try
            {
                // A zero timeout tests without blocking; true means this thread now owns the
                // mutex.
                isFirstInstance = _singleInstanceMutex.WaitOne(0);
            }
            catch (AbandonedMutexException)
            {
                // The previous owner ended without releasing the mutex. The wait still grants
                // ownership to this thread, so this start counts as the first.
                isFirstInstance = true;
            }

            if (!isFirstInstance)
            {
                logger.Info("X3000ControlCenter-Server läuft bereits, Argumente werden übergeben | Args: " + string.Join(" ", args));
                // A failed handover is only logged, and this instance still exits.
                sendArgsToFirstInstance(instanceName, args);
                _singleInstanceMutex.Dispose();
                _singleInstanceMutex = null;
                Shutdown();
                // Shutdown does not end this method, so the return keeps the second instance from
                // opening a window.
                return;
            }

            // Callbacks queued by the listener run only after this handler returns, by which time
            // MainWindow is already set.
            listenForSecondInstance(instanceName);

            logger.Info("**** X3000ControlCenter-Server gestartet | Args: " + string.Join(" ", args) + " ****");

            MainWindow mainWindow = new MainWindow(args);
            MainWindow = mainWindow;
            mainWindow.Show();
        }

        private static void setupLogging(string wsnr)
        {
            var config = new LoggingConfiguration();
            var fileTarget = new FileTarget("logfile")
            {
                FileName = $@"{Directory.GetCurrentDirectory()}\ControlCenterServer{wsnr}.log",
                Layout = "${longdate} | ${level:uppercase=true} | ${message} ${exception:format=tostring}"
            };

            config.AddTarget(fileTarget);
            // Only Info through Fatal are written; Debug and Trace messages are dropped. Assigning
            // LogManager.Configuration replaces any configuration loaded earlier.
            config.AddRule(LogLevel.Info, LogLevel.Fatal, fileTarget);
            LogManager.Configuration = config;
        }
        #endregion

        #region Eine Instanz je WSNR
        /// <summary>
        /// Gibt die Sperre frei, damit ein neu gestarteter X3000ControlCenter-Server (Funktionen.Restart) starten kann.
        /// </summary>
        internal static void ReleaseSingleInstance()
        {
            if (_singleInstanceMutex != null)
            {
                // ReleaseMutex must run on the thread that acquired the mutex, which is the UI
                // thread that ran Application_Startup. The null check makes repeated calls do
                // nothing.
                _singleInstanceMutex.ReleaseMutex();
                _singleInstanceMutex.Dispose();
                _singleInstanceMutex = null;
            }
        }

        private static void sendArgsToFirstInstance(string pipeName, string[] args)
        {
            try
            {
                using (var client = new NamedPipeClientStream(".", pipeName, PipeDirection.Out))
                {
                    // Waits up to 5 seconds for the first instance's listener to accept the
                    // connection.
                    client.Connect(5000);

                    using (var writer = new StreamWriter(client))
                    {
                        // Arguments are joined by '\n'. Disposing the writer flushes and closes
                        // the pipe, which lets ReadToEnd in the first instance finish.
                        writer.Write(string.Join("\n", args));
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex, "Argumente konnten nicht an den laufenden X3000ControlCenter-Server übergeben werden");
            }
        }

        private void listenForSecondInstance(string pipeName)
        {
            Task.Run(() =>
            {
                while (true)
                {
                    // A fresh server instance is created for each connection. Allowing the maximum
                    // instance count lets a new one open while the previous one is still being
                    // disposed.
                    using (var server = new NamedPipeServerStream(pipeName, PipeDirection.In, NamedPipeServerStream.MaxAllowedServerInstances))
                    {
                        try
                        {
                            server.WaitForConnection();

                            using (var reader = new StreamReader(server))
                            {
                                // Reads until the client closes. Empty entries are dropped, so an
                                // empty argument is lost and one containing '\n' arrives as
                                // several.
                                string[] args = reader.ReadToEnd().Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
                                // The window may only be used on the UI thread, so the handling is
                                // queued to the dispatcher.
                                Dispatcher.BeginInvoke(new Action(() => onSecondInstanceStarted(args)));
                            }
                        }
                        catch (Exception ex)
                        {
                            // A failure ends only this connection; the loop then opens a new
                            // server instance.
                            logger.Error(ex, "Argumente eines zweiten Starts konnten nicht gelesen werden");
                        }
                    }
                }
            });
        }

        private void onSecondInstanceStarted(string[] args)
        {
            logger.Info("Zweiter Start | Args: " + string.Join(" ", args));

            MainWindow mainWindow = (MainWindow)MainWindow;

            // Beim Minimieren wird das Fenster versteckt; mit -minimize bleibt es verborgen
            if (!args.Select(s => s.ToLower()).Contains("-minimize"))
            {
                mainWindow.Show();
                // Show alone does not undo a minimized state, so the window is also set back to
                // Normal.
                mainWindow.WindowState = WindowState.Normal;
            }

            // The window receives the arguments in every case, including when it stays hidden.
            mainWindow.OnSecondInstanceStarted(new SecondInstanceStartedEventArgs { Args = args });
        }
        #endregion
    }
}
