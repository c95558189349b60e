using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using Castor.Telemetry;
using Device;
using Shared;
using WindowsPhonePCApp.Framework;
using WindowsPhonePCApp.Localization;
using WindowsPhonePCApp.Services;
using WindowsPhonePCApp.ViewModels;

namespace WindowsPhonePCApp
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        private const int ApplicationReturnCodeAlreadyRunning = 1;
        /// <summary>
        /// The mutex is named, so every instance in the session shares it. Only the process that
        /// creates it gets initial ownership, and it is never released here.
        /// </summary>
        private static readonly Mutex SingleInstanceMutex = new Mutex(true, @"FA98BDAC-FD2D-419A-92D5-1D6F3BCED20E");
        private readonly LogService logService;
        /// <summary>
        /// This is set only after every registration succeeds. OnExit resolves services only when
        /// it is true.
        /// </summary>
        private bool servicesRegistered;

        public App()
        {
            this.logService = new LogService();
        }

        protected override void OnExit(ExitEventArgs e)
        {
            // a second instance leaves before it registers any service
            if (!this.servicesRegistered)
            {
                base.OnExit(e);
                return;
            }

            // The log service is shut down last, after the services resolved before it.
            Dependency.Resolve<IAppInstallService>().Close();
            Dependency.Resolve<IUpdateService>().StopUpdateListener();
            this.logService.Shutdown();
            base.OnExit(e);
        }

        /// <summary>
        /// This logs and swallows every UI-thread exception so the app keeps running. A failure
        /// while logging is swallowed too, so this handler never throws.
        /// </summary>
        private void OnDispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            try
            {
                this.logService.Error(e.Exception);
            }
            catch
            {
            }

            e.Handled = true;
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            try
            {
                // A second instance stops here. HasRunningInstance has already requested shutdown,
                // and no service is registered yet.
                if (HasRunningInstance())
                {
                    base.OnExit(null);
                    return;
                }

                #region Register Services

                Dependency.RegisterType<IAppInstallService, AppInstallService>(true);
                Dependency.RegisterType<IUpdateService, UpdateService>(true);
                Dependency.RegisterType<ISettingService, SettingService>(true);
                Dependency.RegisterType<IAppStoreService, AppStoreService>(true);
                Dependency.RegisterType<IAppRepositoryService, AppRepositoryService>(true);
                Dependency.RegisterType<IDeviceService, DeviceService>(true);
                Dependency.RegisterType<IAppDownloadService, AppDownloadService>(true);
                Dependency.RegisterType<IViewService, ViewService>(true);
                Dependency.RegisterType<ISerializationService, SerializationService>(true);
                Dependency.RegisterInstance(Application.Current.Dispatcher);
                Dependency.RegisterInstance<ILogService>(logService);
                Dependency.RegisterInstance<IDeviceManager>(DeviceManager.CreateInstance());
                // This is set after the last registration, so a failure partway through leaves it
                // false.
                this.servicesRegistered = true;
                #endregion

                // The culture is set before the main window is shown, so its strings use the
                // user's culture.
                Strings.Culture = Thread.CurrentThread.CurrentCulture;
                
                // Ensure we have the app's default downloads directory set
                var setting = Dependency.Resolve<ISettingService>();
                // A null or empty folder is replaced with the default. The download service builds
                // its file paths from this folder.
                if (string.IsNullOrEmpty(setting.GetAppDefaultFolder()))
                {
                    setting.SetAppDefaultFolder(SettingHelper.GetDefaultDirectoryForApplication());
                }
                this.logService.Start();
                Dependency.Resolve<IViewService>().Show<MainWindowViewModel>();
                // If we are running we want the window to be displayed
                Utility.NativeMethods.SetForegroundWindow(Process.GetCurrentProcess().MainWindowHandle);
            }
            catch (Exception ex)
            {
                // A startup failure shuts the app down before the UI exception handler and the
                // update listener are attached.
                logService.Error(ex);
                Application.Current.Shutdown();
                return;
            }

            // Exception handling for ignore exceptions in UI Thread
            this.Dispatcher.UnhandledException += new DispatcherUnhandledExceptionEventHandler(OnDispatcherUnhandledException);
            // This is reached only once startup has succeeded.
            Dependency.Resolve<IUpdateService>().StartUpdateListener();
            this.logService.TelemetryLog("clientOs", Environment.OSVersion.ToString(), TelemetryEvents.Startup);
            base.OnStartup(e);
        }

        /// <summary>
        /// The zero timeout makes the check immediate. The creating process already owns the mutex,
        /// so its wait succeeds and this returns false. Otherwise, this asks the app to shut down
        /// with code 1 and returns true.
        /// </summary>
        private bool HasRunningInstance()
        {
            // See if we can create the mutex, if we can't someone else has it so we have another instance running
            if (SingleInstanceMutex.WaitOne(TimeSpan.Zero, true) == false)
            {
                // search for a running instance of the launcher
                var thisProc = Process.GetCurrentProcess();
                // This skips the current process and any instance that has no main window yet. If
                // none is found, this instance still exits.
                var otherInstance = Process.GetProcessesByName(thisProc.ProcessName).FirstOrDefault(p => p.Id != thisProc.Id && p.MainWindowHandle != System.IntPtr.Zero);
                if (otherInstance != null)
                {
                    var mainWindowHandle = otherInstance.MainWindowHandle;
                    if (mainWindowHandle != System.IntPtr.Zero)
                    {
                        // check if the window is hidden or minimized
                        if (Utility.NativeMethods.IsIconic(mainWindowHandle))
                        {
                            // the window is hidden so try to restore it before setting focus.
                            Utility.NativeMethods.ShowWindow(mainWindowHandle, Utility.NativeMethods.ShowWindowEnum.Restore);
                        }

                        // set user focus to the other window
                        Utility.NativeMethods.SetForegroundWindow(mainWindowHandle);
                    }
                }
                // exit with a return code that lets the calling process know we're already running. this keeps us from firing up
                // multiple instances from the tray when someone double clicks us.
                Application.Current.Shutdown(ApplicationReturnCodeAlreadyRunning);
                return true;
            }
            return false;
        }
    }
}
