/*
 * Starts the WPF application, allows one running copy per logon session and passes file paths
 * between copies. OnStartup checks library versions and shows a splash screen on its own STA
 * thread. A second copy writes its first argument into session-named shared memory and exits; the
 * first copy's change handler opens that path if it ends in ".rov". OnStartup then connects GUI
 * callbacks to the API environment, and OnAppStartup_UpdateThemeName checks the licence, builds
 * the main window, logs into the default server and shows the window. splash_, memText, running_
 * and alreadyRunning_ are fields shared by these handlers, so the order in which each is set
 * matters.
 */
namespace quasanix.purifier.gui
{
    using DevExpress.Xpf.Core;

    using quasanix.msparser;
    using static quasanix.msparser.ms_http_client;
    using quasanix.purifier_api;
    using quasanix.purifier_api.config;
    using quasanix.purifier_api.distillerdata;
    using quasanix.purifier_api.errors;
    using quasanix.purifier_api.internalclasses;
    using quasanix.purifier_api.settings;
    using quasanix.purifier_api.Utils;
    using quasanix.purifier.gui.Dialogs;
    using quasanix.purifier.gui.resources;
    using quasanix.purifier.gui.Utilities;
    using quasanix.purifier.gui.settings;
    using PurifierApiExtensionMethods;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Linq;
    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Markup;
    using System.Windows.Threading;
    using System.Threading;
    using quasanix.purifier_api.tasks;
    using System.Threading.Tasks;

    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Allows referencing of the splash screen.
        /// </summary>
        internal DynamicSplashScreen SplashScreen
        {
            get
            {
                // Null when the splash thread was never started, which happens when another copy
                // is already running in this session.
                return splash_;
            }
        }

        /// <summary>
        /// Set to true only in mainWindow_Loaded, once the main window has finished loading.
        /// </summary>
        internal bool MainWindowShown { get; set; }

        protected override void OnStartup(StartupEventArgs e)
        {
            string errStr;
            // Each version check returns false and puts a message in errStr. The first failure
            // shows that message and shuts down before any splash screen, shared memory or window
            // exists.
            if (!PurifierGUISettings.CheckRoverLibVersion(out errStr))
            {
                MessageBox.Show(errStr, Purifier.TXT_MASCOT_DISTILLER);
                Application.Current.Shutdown();
                return;
            }

            if (!quasanix.purifier_api.Settings.Versions.CheckMDROVersion(out errStr))
            {
                MessageBox.Show(errStr, Purifier.TXT_MASCOT_DISTILLER);
                Application.Current.Shutdown();
                return;
            }

            if (!PurifierGUISettings.CheckPurifierAPIVersion(out errStr))
            {
                MessageBox.Show(errStr, Purifier.TXT_MASCOT_DISTILLER);
                Application.Current.Shutdown();
                return;
            }

            // The count includes this process, so 1 means no other copy is running in this
            // session. Copies in other logon sessions are not counted.
            Process proc = Process.GetCurrentProcess();
            int processCount = Process.GetProcesses().Where(p => p.ProcessName == proc.ProcessName
                &&                                             p.SessionId == proc.SessionId).Count();

            if (!alreadyRunning_ && processCount < 2)
            {
                // show splash screen as the first thing we do
                splashSet_ = new ManualResetEvent(false);
                // The splash window gets its own STA thread and dispatcher, so it can repaint
                // while this thread does blocking startup work.
                Thread splashThread = new Thread(new ThreadStart(showSplashScreen));
                splashThread.SetApartmentState(ApartmentState.STA);
                // As a background thread it does not keep the process alive after the main thread
                // ends.
                splashThread.IsBackground = true;
                splashThread.Name = "Splash Screen";
                splashThread.Start();
                // Blocks until showSplashScreen has assigned splash_ and signalled, so the later
                // uses of splash_ on this thread see the new window.
                splashSet_.WaitOne();
            }

            // The shared memory name includes the session id, so each logon session has its own
            // channel between the running copy and later copies. For session 3 the name is
            // "quasanix.PurifierGUIApplication.Environment.3".
            string sessionDependantEnvironment = string.Format("{0}.{1}", "quasanix.PurifierGUIApplication.Environment", proc.SessionId);
            
            // Turns on visual styles for the WinForms parts used by the application; this has to
            // happen before any WinForms control is created.
            System.Windows.Forms.Application.EnableVisualStyles();
            System.Windows.Forms.Application.SetCompatibleTextRenderingDefault(false);

            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;

            // Bring the original version of Distiller that was already running 
            // to the foreground on screen with the new data
            if (processCount > 1)
            {
                // Stays true unless a command-line argument was written into shared memory, so a
                // plain second launch only reports that a copy is already running.
                bool showAlreadyRunningMessage = true;

                try
                {
                    // Send third party file to first instance of Distiller
                    if (Environment.GetCommandLineArgs().Length > 1)
                    {
                        // Opens the same 1024-byte region the first copy created. Index 0 of
                        // GetCommandLineArgs is the program path, so only the first real argument
                        // is passed on.
                        memText = new MemoryMappedText(sessionDependantEnvironment, 1024L);
                        if (memText.IsValid)
                        {
                            memText.Text = Environment.GetCommandLineArgs()[1];
                            showAlreadyRunningMessage = false;
                        }
                        else
                        {
                            MessageBox.Show(memText.ErrorHander.getLastErrorString());
                        }
                    }
                }
                catch (Exception exp)
                {
                    MessageBox.Show("Error: " + exp.Message);
                }

                if (showAlreadyRunningMessage)
                {
                    MessageBox.Show(Purifier.TXT_ALREADY_RUNNING, Purifier.TXT_MASCOT_DISTILLER);
                }

                // OnAppStartup_UpdateThemeName does nothing while this flag is set. Returning
                // before base.OnStartup also means this copy never raises the Startup event.
                alreadyRunning_ = true;
                Application.Current.Shutdown();
                return;
            }

            try
            {
                // The first copy creates the observable form of the region, and
                // cmdArgumentsChanged runs when a later copy writes to it. A failure here is only
                // reported, so startup continues and memText may stay null.
                memText = new ObservableMemoryMappedText(sessionDependantEnvironment, 1024L);
                (memText as ObservableMemoryMappedText).PropertyChanged += cmdArgumentsChanged;
            }
            catch (Exception exp)
            {
                MessageBox.Show("Error: " + exp.Message);
            }

            splash_.SplashMessage = Purifier.IDS_SPLASH_INITIALISING;

            try
            {
                // Set some defaults
                ApplicationThemeHelper.ApplicationThemeName = "Office2007Silver";
            }
            catch (Exception)
            {
                // Requires ApplicationThemeName to be set as Core of Executable
                // has not yet been loaded
            }

            // These delegates let the API layer ask the GUI for missing parameters, confirmations,
            // questions, clipboard text and messages. They are set before any window or API work
            // starts, so every callback finds a handler.
            PurifierApiEnvironment.MissingTextParametersHelper = GUIUtils.ObtainMissingTextFormatParameters;
            PurifierApiEnvironment.InconsistentIMProjectParametersHandler = GUIUtils.ConfirmReplaceInconsistentIMProjectParameters;
            PurifierApiEnvironment.InconsistentIMAddProjectHandler = GUIUtils.ConfirmReplaceInconsistentIMProjectParameters;
            PurifierApiEnvironment.ApplicationRefreshHandler = GUIUtils.HandlePurifierApiApplicationRefreshRequest;
            PurifierApiEnvironment.ApplicationVersionHelper = GUIUtils.GetApplicationVersion;
            PurifierApiEnvironment.MDROVerifiyFailedHelper = GUIUtils.MDROVerifyFailed;
            PurifierApiEnvironment.MissingRawDataFileHelper = GUIUtils.MissingRawDatafile;
            PurifierApiEnvironment.QuestionClient = GUIUtils.ShowQuestionDialog;
            PurifierApiEnvironment.GetClipboardStringContentsHelper = GUIUtils.GetClipboardStringContents;
            PurifierApiEnvironment.DisplayMessageToUserHelper = GUIUtils.DisplayAPIMessage;
            // Uses += rather than assignment; each registered temporary file is collected by
            // temporaryFileShutdownHandler and disposed in app_Exit.
            PurifierApiEnvironment.TemporaryFileForCleanupHelper += temporaryFileShutdownHandler;
            PurifierApiEnvironment.UsePurifierMDRODelegateForQuantlib = false;
            WorkerJobQueue.GetDefaultWorkerJobQueue().RunWorkerOnUIThreadHandler = GUIUtils.RunWorkerJobOnUIThread;
            
            Exit += app_Exit;

            // central event handler for :all: Windows
            EventManager.RegisterClassHandler(typeof(Window), Keyboard.KeyUpEvent, new KeyEventHandler(keyUp), true);

            // Clean the Report folders in open database task
            var task = Task.Factory.StartNew(() => FileUtils.CleanReportCaches());
            
            // base.OnStartup raises the Startup event, so Startup handlers only run after all the
            // setup above is done.
            base.OnStartup(e);
        }

        /// <summary>
        /// A single delegate that other code may assign; keyUp forwards every window's key-up to it
        /// and does nothing while it is null.
        /// </summary>
        internal KeyEventHandler KeyEventHandler;

        private void keyUp(object sender, KeyEventArgs e)
        {
            if (KeyEventHandler != null)
            {
                KeyEventHandler(sender, e);
            }
        }

        private MemoryMappedText memText { get; set; }

        /// <summary>
        /// Acts only when the main window has loaded, the text is not blank, it ends in ".rov" in
        /// any letter case, and an application object exists. For example, "D:\runs\Sample1.ROV"
        /// lowercases to end in ".rov" and is opened. Text that arrives before running_ is true is
        /// ignored and left in the region.
        /// </summary>
        private void cmdArgumentsChanged(object sender, PropertyChangedEventArgs e)
        {
            string commandLines = memText.Text;
            if (running_ &&
                !commandLines.IsNullOrWhiteSpace() &&
                commandLines.ToLower().EndsWith(".rov") &&
                PurifierGUISettings.PurifierApplication != null)
            {
                PurifierGUISettings.PurifierApplication.OpenExistingProject(memText.Text);
                // Clears the region after opening. If this write raises the change event again,
                // the blank text fails the check and nothing is reopened.
                memText.Text = "";
            }
        }

        /// <summary>
        /// Called by the API for each temporary file it creates. The set is created on first use
        /// and holds each file once.
        /// </summary>
        private void temporaryFileShutdownHandler(TemporaryFile tempFile)
        {
            if (tempFiles_ == null)
            {
                tempFiles_ = new HashSet<TemporaryFile>();
            }

            if (!tempFiles_.Contains(tempFile))
            {
                tempFiles_.Add(tempFile);
            }
        }

        private static Dictionary<int, PurifierMainWindow> sessionApplications_ = new Dictionary<int, PurifierMainWindow>();

        /// <summary>
        /// Disposes every collected temporary file and swallows each file's exception, so one
        /// failure does not stop the remaining files or the disposals after the loop.
        /// </summary>
        private void app_Exit(System.Object sender_, ExitEventArgs eventArgs_)
        {
            // clean up
            if (tempFiles_ != null)
            {
                foreach (TemporaryFile tmpFle in tempFiles_)
                {
                    try
                    {
                        tmpFle.Dispose();
                    }
                    catch
                    {
                    }
                }
            }

            PurifierApiEnvironment.UpdateServer.Dispose();

            if (splash_ != null)
            {
                splash_.LoadingCompleted();
            }

            if (memText != null)
            {
                memText.Dispose();
            }
        }

        /// <summary>
        /// Repeats app_Exit's cleanup apart from the temporary files, then shows a failure message
        /// and logs the exception when there is one. The cleanup has to happen here first, because
        /// Environment.FailFast ends the process at once without raising Exit or running
        /// finalizers.
        /// </summary>
        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            PurifierApiEnvironment.UpdateServer.Dispose();

            if (splash_ != null)
            {
                splash_.LoadingCompleted();
            }

            if (memText != null)
            {
                memText.Dispose();
                memText = null;
            }

            MessageBox.Show(ErrorCodes_e.Failure.GetErrorString(), "Mascot Distiller", MessageBoxButton.OK, MessageBoxImage.Hand);

            if ((e != null) && (e.ExceptionObject is Exception))
            {
                PurifierApiEnvironment.LoggingMonitor.LogException(e.ExceptionObject as Exception, ms_loggingmonitor.Source_e.MascotDistiller, PurifierApiEnvironment.IsLogExceptionStackTrace);
            }

            if ((e != null) && (e.ExceptionObject is Exception))
            {
                Environment.FailFast(ErrorCodes_e.Failure.GetErrorString(), e.ExceptionObject as Exception);
            }
            else
            {
                Environment.FailFast(ErrorCodes_e.Failure.GetErrorString());
            }
        }

        /// <summary>
        /// Has a Startup signature and does all the licence, window and login work. It does nothing
        /// in a copy that found another already running.
        /// </summary>
        private void OnAppStartup_UpdateThemeName(object sender, StartupEventArgs e)
        {
            if (!alreadyRunning_)
            {
                ApplicationThemeHelper.UpdateApplicationThemeName();

                bool viewOnly;
                bool fatalError;
                string errors;

                bool showLicencingDialog = false;
                // If the first licence check fails, the licence is saved and checked once more.
                // The dialog is needed when the save fails in view-only mode, when the second
                // check fails, or when the last check reported a fatal error.
                if (!PurifierApiEnvironment.CheckLicence(out errors, out viewOnly, out fatalError))
                {
                    // save it, probably doing away with serial number etc, and try check it one more
                    if (!PurifierApiEnvironment.SaveLicence(true, false))
                    {
                        if (viewOnly)
                        {
                            // failed to save
                            showLicencingDialog = true;
                        }
                    }
                    else if (!PurifierApiEnvironment.CheckLicence(out errors, out viewOnly, out fatalError))
                    {
                        showLicencingDialog = true;
                    }
                }

                if (!showLicencingDialog && fatalError)
                {
                    showLicencingDialog = true;
                }

                // make sure all framework elements get loaded first
                MainWindow = new PurifierMainWindow();
                // Subscribed before Show, so mainWindow_Loaded is what closes the splash and sets
                // running_.
                MainWindow.Loaded += mainWindow_Loaded;

                // When the new window reports itself invalid, the splash is closed and the
                // application shuts down before any login is tried.
                if (!(MainWindow as PurifierMainWindow).IsValid)
                {
                    // this shuts down the application, don't want to log in
                    splash_.LoadingCompleted();
                    Application.Current.Shutdown();
                    return;
                }

                DistillerData2 dd = PurifierApiEnvironment.RSTPreferences;
                if (dd.isValid())
                {
                    if (dd.DefaultMascotServer.IsPublicWebsite)
                    {
                        // A value of 0, which is also the default when the value is missing, means
                        // the warning has not been dismissed yet.
                        if (RegistryHelper.ReadInt("Settings",
                                                "DontDisplayPubWebWarning", 0) == 0)
                        {
                            splash_.SplashMessage = string.Empty;
                            DismissableDlg pubWebMessage = new DismissableDlg(
                                "DontDisplayPubWebWarning",
                                DismissableDlg.DismissableDlgMode_e.YesNo)
                            {
                                WindowStartupLocation = WindowStartupLocation.CenterScreen,
                                Message = Purifier.TXT_USING_PUBLIC_WEBSITE,
                                Topmost = true
                            };

                            // Only an explicit Yes (true) opens the servers dialog; false or null
                            // skips it.
                            bool? wantToChangeWebSites = pubWebMessage.DoShowDialog();
                            if (wantToChangeWebSites == true)
                            {
                                PurifierApiGUIHelper.HandleExternalServersDialog(MainWindow as PurifierMainWindow, true);
                            }
                        }
                    }

                    splash_.SplashMessage = string.Format(Purifier.IDH_LOGGING_INTO_MASCOT, dd.DefaultMascotServer.Host);
                    LoginResultCode loginResultCode = dd.DefaultMascotServer.LoginToServer();
                    // On a failed login, the main window's logon method is given the server and
                    // the result code cast to int.
                    if (loginResultCode != LoginResultCode.Success)
                    {
                        (MainWindow as PurifierMainWindow).LogOnToMascotServer(dd.DefaultMascotServer, null, true, false, (int)loginResultCode);
                    }

                    if (dd.DefaultMascotServer.Connection == null)
                    {
                        dd.DefaultMascotServer.LoginToServer();
                    }

                    if (dd.DefaultMascotServer.Connection.LastLoginResultCode == LoginResultCode.Success)
                    {
                        splash_.SplashMessage = string.Format(Purifier.IDH_GETTING_CONFIG_FROM, dd.DefaultMascotServer.Host);

                        MascotConfigFiles configFiles = new MascotConfigFiles(dd, PurifierApiEnvironment.XmlSchemaDirectory);

                        // A failure to fetch the parameters is shown as a warning, and startup
                        // carries on.
                        if (configFiles.GetParams(1, true, false) ==
                            MascotConfigFiles.ConfigFileSources_e.Failure)
                        {
                            GUIUtils.DisplayWarningMessage(configFiles.getLastErrorString(), true);
                        }
                    }
                }

                if (showLicencingDialog)
                {
                    splash_.SplashMessage = string.Empty;
                    // The cancel button reads as view-only mode when the licence check allowed
                    // only viewing, and as continue otherwise.
                    LicensingDlg licence = new LicensingDlg
                    {
                        WindowStartupLocation = WindowStartupLocation.CenterScreen,
                        Message = errors,
                        CancelButtonText = viewOnly ? purifier.gui.resources.Purifier.IDH_VIEWONLYMODE : purifier.gui.resources.Purifier.IDS_CONTINUE,
                        Topmost = true,
                        MonitorClipboard = true
                    };

                    licence.ShowDialog();
                }

                splash_.SplashMessage = string.Empty;
                // The splash is raised both before and after Show so it stays above the new main
                // window until Loaded closes it.
                splash_.BringToFront();
                MainWindow.Show();
                splash_.BringToFront();
            }
        }

        /// <summary>
        /// Runs once the main window has loaded. It ends the splash, sets running_ so
        /// cmdArgumentsChanged starts acting on shared-memory text, and then calls the window's
        /// final checks.
        /// </summary>
        private void mainWindow_Loaded(object sender_, RoutedEventArgs eventArgs_)
        {
            if (splash_ != null)
            {
                splash_.LoadingCompleted();
            }
            running_ = true;
            MainWindowShown = true;
            (MainWindow as PurifierMainWindow).RunFinalChecks();
        }
        
        private bool alreadyRunning_ = false;
        private bool running_ = false;
        private ManualResetEvent splashSet_;
        private DynamicSplashScreen splash_;

        private HashSet<TemporaryFile> tempFiles_;

        /// <summary>
        /// Runs on the splash thread started in OnStartup.
        /// </summary>
        private void showSplashScreen()
        {
            splash_ = new DynamicSplashScreen();
            splash_.Show();
            // Signalled only after the window is created and shown, so the waiting startup thread
            // sees splash_ assigned.
            splashSet_.Set();

            // Can not do WPF SplashScreens: see http://msdn.microsoft.com/en-us/library/system.windows.threading.dispatcher.run%28v=vs.110%29.aspx
            Dispatcher.Run();
        }

        private object stdInLock_ = new object();
    }
}
