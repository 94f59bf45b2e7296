/*
 * Starts the application as a single instance. The static constructor prepares the data directory
 * and file logging before Main runs. Main then either builds the services, the main form and the
 * global hotkey and enters the message loop, or, when another instance already holds the named
 * mutex, asks that instance's window to show itself. The hotkey toggles the main form's visibility
 * and can be rebound through BindHotKey, which releases a previous, different key first. On exit,
 * plugins are unloaded and a registered hotkey is unregistered.
 */
#region Using Directives
using System;
using System.Windows.Forms;
using System.Threading;
using System.ComponentModel;
using UI.Controls;
using UI.CustomForms;
using UI.Utilities;
using log4net;
using System.Runtime.InteropServices;
#endregion 

namespace UI
{
    /// <summary>
    /// Initializing class for the Obbevel application.
    /// </summary>
    static class Program
    {
        #region Class Members
        private static readonly ILog log = log4net.LogManager.GetLogger("Program");

        private static Hotkey globalHotKey;
        private static CommandLineForm cmdLineForm;
        #endregion

        static Program()
        {
            // The data directory must exist before ConfigureLog points the file appender at a file
            // inside it.
            PathHelper.PrepareDataDir();
            ConfigureLog();
        }

        /// <summary>
        /// log4net writes to a log file in the data directory.
        /// </summary>
        private static void ConfigureLog()
        {
            log4net.Layout.PatternLayout layout = new log4net.Layout.PatternLayout("%date [%thread] %-5level %logger - %message%newline");
            log4net.Appender.FileAppender appender = new log4net.Appender.FileAppender();
            appender.File = System.IO.Path.Combine(PathHelper.DataDir, "obbevel.log");
            appender.Layout = layout;
            appender.ActivateOptions();
            log4net.Config.BasicConfigurator.Configure(appender);
        }

        #region Public Methods

        [DllImport("user32", EntryPoint = "PostMessage")]
        public static extern bool PostMessage(IntPtr hwnd, // handle to destination window
                                              int msg, // message
                                              IntPtr wparam, // first message parameter
                                              IntPtr lparam // second message parameter
                                              );

        /// <summary>
        /// With a null class name, FindWindow matches a top-level window by its title alone; Main
        /// uses this to find the running instance's window.
        /// </summary>
        [DllImport("user32", EntryPoint = "FindWindow")]
        public static extern IntPtr FindWindow(String lpClassName, String lpWindowName);

        #endregion

    #region Entry Point
        [STAThread]
        public static void Main(string[] args)
        {
            log.Info("Application started");

            string os = Environment.OSVersion.VersionString;
            string clr = Environment.Version.ToString();
            log.InfoFormat("Using .NET {0} on {1}", clr, os);

            try
            {
                bool onlyInstance;
                // The mutex is requested with initial ownership, and onlyInstance is true only
                // when this call created it. The using block keeps the mutex alive until the
                // message loop returns, so later launches find it taken.
                using (Mutex mutex = new Mutex(true, GlobalConstants.MUTEX_GUID, out onlyInstance))
                {
                    if (onlyInstance)
                    {
                        DateTime start = DateTime.Now;

                        // Application configuration
                        Application.EnableVisualStyles();
                        Application.SetCompatibleTextRenderingDefault(false);
                        Application.ApplicationExit += OnApplicationExit;
                        Application.ThreadException += OnThreadException;

                        // Initialize services
                        GlobalServices.Instance.PluginService.ReloadPlugins();

                        // Create main form
                        cmdLineForm = new CommandLineForm();
                        // Other code reaches the main form through the registry, so it is stored
                        // right after construction. BindHotKey uses the cmdLineForm field, which
                        // is already set at this point.
                        GlobalServices.Instance.FormRegistry.CommandLineForm = cmdLineForm;

                        // Configure global hotkey
                        KeySettings keySettings = GlobalServices.Instance.ProgramSettings.KeySettings;
                        BindHotKey(keySettings.ToHotkey());

                        log.DebugFormat("Application has been initialized in {0} ms", (DateTime.Now - start).TotalMilliseconds);

                        // With /MINIMIZED as the first argument, the message loop runs without a
                        // main form, so no window is shown at start even though the form and its
                        // hotkey exist.
                        if (args.Length > 0 && "/MINIMIZED".Equals(args[0]))
                        {
                            Application.Run(); // hide the MainForm 
                        }
                        else
                        {
                            Application.Run(cmdLineForm); // show MainForm 
                        }
                    }
                    else
                    {
                      IntPtr handle = FindWindow(null, GlobalConstants.APPLICATION_NAME);
                        // A second launch starts no UI: it posts WM_SHOWME to the window titled
                        // with the application name and returns, releasing its mutex handle.
                        PostMessage(handle,  CommandLineForm.WM_SHOWME, IntPtr.Zero, IntPtr.Zero);   
                    }
                }

            }
            catch (Exception ex)
            {
                log.Error("Unhandled exception occured while initializing the application", ex);
                // The error is logged, then rethrown with its own stack trace so the process still
                // fails.
                throw;
            }
        }
        #endregion
        #region Private Methods

        // Application exit event handler
        private static void OnApplicationExit(Object sender, EventArgs e)
        {
            // Unload the plugins.
            GlobalServices.Instance.PluginService.UnloadPlugins();

            // Cleanup the global hotkey
            if (globalHotKey.Registered)
            {
                // Unregisters the hot key with Windows.
                globalHotKey.Unregister();
            }
            log.Info("Application is about to exit now\r\n\r\n");
        }

        // Global exception handler
        private static void OnThreadException(Object sender, ThreadExceptionEventArgs e)
        {
            // UI-thread exceptions are only logged here; because this handler is attached, Windows
            // Forms shows no default error dialog for them.
            log.Error("Unhandled exception has been thrown from the UI thread", e.Exception);
        }
        #endregion

        public static void BindHotKey(Hotkey hotkey)
        {
            // The previous hotkey is released before it is replaced, but only when a different
            // object is passed in.
            if (globalHotKey != null && hotkey != globalHotKey)
            {
                globalHotKey.Unregister();
                log.DebugFormat("The hotkey {0} has been unregistered", globalHotKey);
            }

            globalHotKey = hotkey;

            // Each press toggles the main form, so cmdLineForm must be assigned before any hotkey
            // is bound.
            globalHotKey.Pressed += new HandledEventHandler(delegate(object o, HandledEventArgs e)
            {
                cmdLineForm.ToggleVisibility();
            });

            // On success the form is told which hotkey is active. Otherwise only a warning is
            // logged, and the field still holds the unregistered hotkey, which OnApplicationExit
            // checks through Registered.
            if (globalHotKey.CanBeRegistered(cmdLineForm))
            {
                globalHotKey.Register(cmdLineForm);
                cmdLineForm.UpdateHotkeyInfo(globalHotKey);
                log.DebugFormat("The hotkey {0} has been registered successfully", globalHotKey);
            }
            else
            {
                log.Warn("Cannot register a hotkey!");
            }
        }
    }
}
