/*
 * Manages app install tasks on a PC: each task is downloaded to a local folder by five worker
 * threads and then copied to a connected phone by one transfer thread. Tasks pass between these
 * workers through two bounded queues. An observable collection holds every known task for the UI
 * and is saved and restored through the repository service. Each status change is made under that
 * task's own write lock, and the workers check the status again after each dequeue, so pausing or
 * removing a task only changes its status and the thread working on it finishes the job. Device
 * connectivity events and UI commands move tasks between states, and Close cancels the workers and
 * disposes the service once no task counts as running.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using System.Threading;
using System.Threading.Tasks;
using System.IO;
using Castor.Telemetry;
using Microsoft.Win32;
using WindowsPhonePCApp.Localization;
using WindowsPhonePCApp.Models;
using WindowsPhonePCApp.Utility;
using WindowsPhonePCApp.Services.Settings;

namespace WindowsPhonePCApp.Services
{
    /// <summary>
    /// Exposed to COM, and a full-trust permission demand is placed on the class, so code access
    /// security requires callers to hold full trust.
    /// </summary>
    [ComVisible(true)]
    [PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
    public sealed class AppInstallService : IAppInstallService, IDisposable
    {
        #region Private Fields

        /// <summary>
        /// Capacity passed to both the download queue and the transfer queue of install tasks.
        /// </summary>
        private const int queueSize = 100;
        /// <summary>
        /// Used three ways: as the number of download worker threads, as the capacity of the
        /// AppDownloadTask pool and as the number of holders put into that pool, so each download
        /// worker can hold one pool object at a time.
        /// </summary>
        private const int maxDownloadThread = 5;

        /// <summary>
        /// Guards only Dispose, which Close and each worker loop can call once they find no running
        /// task.
        /// </summary>
        private readonly object locker;
        private readonly IAppStoreService appStoreService;
        private readonly IAppRepositoryService appRepositoryService;
        private readonly ILogService logService;
        private readonly IDeviceService deviceService;
        private readonly IAppDownloadService appDownloadService;
        private readonly ISettingService settingService;
        /// <summary>
        /// Tasks waiting to be downloaded, taken by the five download loops. A worker drops any
        /// dequeued task whose status is no longer WaitForDownload, so entries left behind by a
        /// status change are skipped.
        /// </summary>
        private readonly BoundedBlockingQueue<AppInstallTask> appDownloadQueue;
        /// <summary>
        /// Tasks with a finished download waiting for the single transfer loop; filled by the
        /// download loops, Continue, Transfer and AddInstallTask, and cleared of a task when the
        /// device disconnects.
        /// </summary>
        private readonly BoundedBlockingQueue<AppInstallTask> appTransferQueue;
        /// <summary>
        /// Pool of reusable AppDownloadTask holders: a download worker takes one, sets its Task,
        /// runs the download and puts it back.
        /// </summary>
        private readonly BoundedBlockingQueue<AppDownloadTask> appDownloadTasks;
        /// <summary>
        /// Six background tasks: five download loops followed by one transfer loop, each matched by
        /// index with its source in tokenSources.
        /// </summary>
        private List<Task> threadTasks;
        private List<CancellationTokenSource> tokenSources;
        /// <summary>
        /// Task last matched to a transfer progress event, kept so that later events for the same
        /// file skip the name search.
        /// </summary>
        private AppInstallTask currentTransferTask;
        private bool clickButtonEnabled;
        /// <summary>
        /// Every known task, shown to the UI. Add, Remove and Contains run under a lock on this
        /// collection, while other readers iterate a ToList snapshot.
        /// </summary>
        private ObservableCollection<AppInstallTask> appInstallTasks;

        #endregion

        #region Events

        /// <summary>
        /// Raised with null event args, only when ClickButtonEnabled actually changes value.
        /// </summary>
        public event EventHandler ClickButtonEnabledChanged;

        #endregion

        #region Public Properties

        public bool ClickButtonEnabled
        {
            get { return clickButtonEnabled; }

            set
            {
                // Setting the value it already holds raises nothing, so two calls with false
                // notify once.
                if (clickButtonEnabled != value)
                {
                    clickButtonEnabled = value;
                    if (ClickButtonEnabledChanged != null)
                    {
                        ClickButtonEnabledChanged(this, null);
                    }
                }
            }
        }

        public ObservableCollection<AppInstallTask> AppInstallTasks
        {
            get
            {
                if (appInstallTasks == null)
                {
                    appInstallTasks =
                        new ObservableCollection<AppInstallTask>();
                }
                return appInstallTasks;
            }
        }

        #endregion

        #region Constructor & Destructor

        /// <summary>
        /// Constructor of AppInstallService
        /// </summary>
        /// <param name="appStoreService">IAppStoreService instance. Must not be null</param>
        /// <param name="appRepositoryService">IAppRepositoryService instance. Must not be null</param>
        /// <param name="deviceService">IDeviceService instance. Must not be null</param>
        /// <param name="appDownloadService">IAppDownloadService instance. Must not be null</param>
        /// <param name="settingService">ISettingService instance. Must not be null</param>   
        public AppInstallService(
            IAppStoreService appStoreService,
            IAppRepositoryService appRepositoryService,
            IDeviceService deviceService,
            IAppDownloadService appDownloadService,
            ISettingService settingService,
            ILogService logService)
        {
            locker = new object();
            // The button starts enabled; the batch commands below turn it off for the length of
            // their loop.
            clickButtonEnabled = true;

            // Every dependency is checked before anything is stored, any event is hooked or any
            // thread is started.
            Argument.Check(() => appStoreService).IsNotNull();
            Argument.Check(() => appRepositoryService).IsNotNull();
            Argument.Check(() => deviceService).IsNotNull();
            Argument.Check(() => appDownloadService).IsNotNull();
            Argument.Check(() => settingService).IsNotNull();
            Argument.Check(() => logService).IsNotNull();
            //Always initial logService at first place.
            this.logService = logService;

            this.appStoreService = appStoreService;
            this.appRepositoryService = appRepositoryService;
            this.deviceService = deviceService;
            this.appDownloadService = appDownloadService;
            this.settingService = settingService;

            this.currentTransferTask = null;

            // Every connectivity change re-evaluates all tasks against the new device state; see
            // ConnectDeviceChanged.
            this.deviceService.ConnectivityChanged += (sender, e) =>
                {
                    ConnectDeviceChanged();
                };
            // Progress events from the device are routed to whichever task matches the file name
            // in the event.
            this.deviceService.TransferProgressChanged += TransferProgressChanged;

            appInstallTasks = new ObservableCollection<AppInstallTask>();
            appDownloadQueue = new BoundedBlockingQueue<AppInstallTask>(queueSize);
            appTransferQueue = new BoundedBlockingQueue<AppInstallTask>(queueSize);
            // The pool is sized and filled to maxDownloadThread, so it starts full with five
            // holders.
            appDownloadTasks = new BoundedBlockingQueue<AppDownloadTask>(maxDownloadThread);
            for (int i = 0; i < maxDownloadThread; i++)
            {
                appDownloadTasks.Enqueue(new AppDownloadTask());
            }

            threadTasks = new List<Task>();
            tokenSources = new List<CancellationTokenSource>();
            // Starts the five download loops. tokenSource is declared inside the loop so each
            // lambda captures its own source; a variable declared outside the loop would be shared
            // by all five closures.
            for (int i = 0; i < maxDownloadThread; ++i)
            {
                CancellationTokenSource tokenSource = new CancellationTokenSource();
                // The token is also passed to StartNew, so a source cancelled before the task is
                // scheduled keeps that loop from running at all; once running, the loop only sees
                // cancellation at its while check.
                threadTasks.Add(Task.Factory.StartNew(() => { DownloadAppToLocal(tokenSource); }, tokenSource.Token));
                tokenSources.Add(tokenSource);
            }

            //start transfer thread
            CancellationTokenSource transferSource = new CancellationTokenSource();
            // There is one transfer loop only, so at most one task is copied to the device at a
            // time.
            threadTasks.Add(Task.Factory.StartNew(() => { TransferAppToDevice(transferSource); }, transferSource.Token));
            tokenSources.Add(transferSource);

            // Runs after the workers start. Restored tasks are only given statuses and are not
            // queued, so no restored task is worked on until it is continued or added again.
            InitializeTasks();
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Initialize AppInstallTasks from the app repository
        /// </summary>
        private void InitializeTasks()
        {
            // Restores the saved tasks. A task whose status counts as downloaded becomes
            // DownloadCompleted when a registered device is connected and DeviceNotReady
            // otherwise; any other status becomes Paused. For example, a task saved as
            // TransferFailed with no phone attached comes back as DeviceNotReady, and one saved as
            // Downloading comes back as Paused.
            List<AppInstallTask> cachedTasks = appRepositoryService.GetAppInstallTasks();
            foreach (AppInstallTask task in cachedTasks)
            {
                // Added under the collection lock because worker threads and UI commands change
                // the same collection.
                lock (appInstallTasks)
                {
                    appInstallTasks.Add(task);
                }

                AppInstallTaskWriteLock(() =>
                    {
                        if (IsAppTaskDownloadCompleted(task))
                        {
                            if (deviceService.GetDeviceState() == Device.DeviceState.RegisteredAndConnected)
                            {
                                task.Status = InstallTaskState.DownloadCompleted;
                            }
                            else
                            {
                                task.Status = InstallTaskState.DeviceNotReady;
                            }
                        }
                        else
                        {
                            task.Status = InstallTaskState.Paused;
                        }
                    }, task);
            }
        }

        /// <summary>
        /// Runs action while holding the task's write lock. The enter call is inside the try and
        /// the exit is guarded by IsWriteLockHeld, so the lock is released if action throws and no
        /// exit is tried if entering failed. Callers put queue changes and file deletion inside the
        /// action, so those steps run while other lock holders for that task wait.
        /// </summary>
        private void AppInstallTaskWriteLock(Action action, AppInstallTask task)
        {
            try
            {
                task.Locker.EnterWriteLock();
                action();
            }
            finally
            {
                if (task.Locker.IsWriteLockHeld)
                {
                    task.Locker.ExitWriteLock();
                }
            }
        }

        /// <summary>
        /// Membership test under the collection lock; worker threads use it to learn whether a task
        /// was removed while they were working on it.
        /// </summary>
        private bool ContainsTask(AppInstallTask appInstallTask)
        {
            lock (appInstallTasks)
            {
                return appInstallTasks.Contains(appInstallTask);
            }
        }

        /// <summary>
        /// Returns the first task whose Name equals fileName ignoring case (both sides lowered,
        /// then compared ordinally), or null when none matches.
        /// </summary>
        private AppInstallTask GetAppInstallTaskByFileName(string fileName)
        {
            AppInstallTask task = null;
            //ToList can copy collection to avoid InvalidOperationException
            foreach (AppInstallTask appInstallTask in appInstallTasks.ToList())
            {
                if (string.CompareOrdinal(appInstallTask.Name.ToLower(), fileName.ToLower()) == 0)
                {
                    task = appInstallTask;
                    break;
                }
            }
            return task;
        }

        /// <summary>
        /// Called when transfer task is updated, to update transfer task progress
        /// </summary>
        /// <param name="sender">
        /// Caller of TransferProgressChanged
        /// </param>
        /// <param name="e">
        /// TransferProgressChangedEventArgs
        /// </param>
        private void TransferProgressChanged(object sender, TransferProgressChangedEventArgs e)
        {
            // The cached task is reused while events keep naming the same file; a different name,
            // or no cached task yet, triggers the search. For example, events for a.xap and then
            // A.XAP both hit the cache, because names are compared lowercased.
            if (currentTransferTask == null || string.CompareOrdinal(currentTransferTask.Name.ToLower(), e.FileName.ToLower()) != 0)
            {
                currentTransferTask = GetAppInstallTaskByFileName(e.FileName);
            }

            if (currentTransferTask == null)
            {
                // An event naming a file that matches no task throws here, back to the code that
                // raised the event.
                throw new Exception("currentTransferTask");
            }

            // The progress value reported by the device is stored on the task as given.
            currentTransferTask.Progress = e.Progress;
        }

        /// <summary>
        /// Called when device is changed
        /// </summary>
        private void ConnectDeviceChanged()
        {
            // On connect, every task whose status counts as downloaded, TransferCompleted and
            // TransferFailed included, is reset to DownloadCompleted but not queued, so the user
            // starts the copy. A task in any other status keeps it.
            if (deviceService.GetDeviceState() == Device.DeviceState.RegisteredAndConnected)
            {
                foreach (var item in appInstallTasks.ToList())
                {
                    AppInstallTaskWriteLock(() =>
                        {
                            if (IsAppTaskDownloadCompleted(item))
                            {
                                item.Status = InstallTaskState.DownloadCompleted;
                            }
                        }, item);
                }
            }
            else
            {
                // On disconnect, tasks that are downloaded, waiting for transfer or transferring
                // are taken out of the transfer queue. A Transferring task becomes Pausing and is
                // left to the transfer thread; the rest become DeviceNotReady with progress set to
                // 80. For example, a TransferCompleted task becomes DeviceNotReady at 80.
                foreach (var item in appInstallTasks.ToList())
                {
                    AppInstallTaskWriteLock(() =>
                        {
                            if (IsAppTaskDownloadCompleted(item) ||
                                item.Status == InstallTaskState.Transferring ||
                                item.Status == InstallTaskState.WaitForTransfer)
                            {
                                // Taking the task out of the queue means the transfer loop will
                                // not pick it up later while the device is gone.
                                appTransferQueue.Remove(item);
                                if (item.Status == InstallTaskState.Transferring)
                                {
                                    item.Status = InstallTaskState.Pausing;
                                }
                                else
                                {
                                    item.Status = InstallTaskState.DeviceNotReady;
                                    item.Progress = 80;
                                }
                            }
                        }, item);
                }
            }
        }

        /// <summary>
        /// Gets selected tasks from tasks queue
        /// </summary>
        /// <returns>
        /// Selected tasks
        /// </returns>
        private List<AppInstallTask> GetSelectedInstallTasks()
        {
            List<AppInstallTask> selectedTasks =
                new List<AppInstallTask>();

            // The list is built once from a snapshot, so a batch command acts on the tasks
            // selected at the time of the call, even if the selection or the collection changes
            // during its loop.
            foreach (AppInstallTask task in appInstallTasks.ToList())
            {
                if (task.IsSelected)
                {
                    selectedTasks.Add(task);
                }
            }
            return selectedTasks;
        }

        /// <summary>
        /// Checks and deletes file from local storages.
        /// </summary>
        /// <param name="filePath">
        /// The file path of deleting file.
        /// </param>
        private void DeleteLocalFile(string filePath)
        {
            // Null, empty or missing paths are ignored, so cleanup can run for tasks whose files
            // were never written.
            if (!string.IsNullOrEmpty(filePath) && File.Exists(filePath))
            {
                File.Delete(filePath);
            }
        }

        /// <summary>
        /// Remove given task from download and transfer queue
        /// </summary>
        /// <param name="appInstallTask">
        /// Given task.
        /// </param>
        private void RemoveFromQueue(AppInstallTask appInstallTask)
        {
            // The task is removed from both queues, since callers do not track which queue, if
            // either, holds it.
            appDownloadQueue.Remove(appInstallTask);
            appTransferQueue.Remove(appInstallTask);
        }

        /// <summary>
        /// Check if given task can pause.
        /// </summary>
        /// <param name="appInstallTask">The task tested whether to pause</param>
        /// <returns>
        /// True if can
        /// </returns>
        public bool CanTaskPause(AppInstallTask appInstallTask)
        {
            // Pause applies to queued tasks and to a running download; a Transferring task cannot
            // be paused this way.
            return appInstallTask.Status == InstallTaskState.WaitForDownload ||
                    appInstallTask.Status == InstallTaskState.Downloading ||
                    appInstallTask.Status == InstallTaskState.WaitForTransfer;
        }

        /// <summary>
        /// Check if given task can start.
        /// </summary>
        /// <param name="appInstallTask">The task tested whether to start</param>
        /// <returns>
        /// True if can
        /// </returns>
        public bool CanTaskStart(AppInstallTask appInstallTask)
        {
            // Start covers tasks that stopped before finishing (Paused, DownloadFailed) and tasks
            // with a finished download that still need the copy; ContinueSingleTask picks the
            // queue from the status.
            return appInstallTask.Status == InstallTaskState.Paused ||
                    appInstallTask.Status == InstallTaskState.DownloadFailed ||
                    appInstallTask.Status == InstallTaskState.TransferFailed ||
                    appInstallTask.Status == InstallTaskState.DownloadCompleted ||
                    appInstallTask.Status == InstallTaskState.DeviceNotReady;
        }

        /// <summary>
        /// Check if given task can be copied and installed.
        /// </summary>
        /// <param name="appInstallTask">The task tested whether to copy and install</param>
        /// <returns>
        /// True if can
        /// </returns>
        public bool CanCopyInstall(AppInstallTask appInstallTask)
        {
            // These are the same four states as in IsAppTaskDownloadCompleted, so copy-install is
            // offered for any task whose file is downloaded, including one that was already
            // copied.
            return appInstallTask.Status == InstallTaskState.DownloadCompleted ||
                    appInstallTask.Status == InstallTaskState.DeviceNotReady ||
                    appInstallTask.Status == InstallTaskState.TransferCompleted ||
                    appInstallTask.Status == InstallTaskState.TransferFailed;
        }

        /// <summary>
        /// Check if this task has been downloaded.
        /// </summary>
        /// <param name="appInstallTask">
        /// The task tested whether downloaded.
        /// </param>
        /// <returns>
        /// True if downloaded.
        /// </returns>
        private bool IsAppTaskDownloadCompleted(AppInstallTask appInstallTask)
        {
            // A task counts as downloaded in any of these states; the restore, connect and add
            // paths use this to choose between DownloadCompleted, DeviceNotReady and the transfer
            // queue.
            return appInstallTask.Status == InstallTaskState.DownloadCompleted ||
                    appInstallTask.Status == InstallTaskState.DeviceNotReady ||
                    appInstallTask.Status == InstallTaskState.TransferCompleted ||
                    appInstallTask.Status == InstallTaskState.TransferFailed;
        }

        /// <summary>
        /// Check if this task is running.
        /// </summary>
        /// <param name="appInstallTask">
        /// The task tested whether running.
        /// </param>
        /// <returns>
        /// True if task is running.
        /// </returns>
        private bool IsAppTaskRunning(AppInstallTask appInstallTask)
        {
            // Running includes the waiting states and Pausing, so Close and the worker loops put
            // off Dispose while any task is queued, working or winding down.
            // GetNumberOfActiveTasks uses a similar list without Pausing.
            return appInstallTask.Status == InstallTaskState.Downloading ||
                    appInstallTask.Status == InstallTaskState.Pausing ||
                    appInstallTask.Status == InstallTaskState.Transferring ||
                    appInstallTask.Status == InstallTaskState.WaitForDownload ||
                    appInstallTask.Status == InstallTaskState.WaitForTransfer;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Called before App closed.It will save and exit all continual threads.
        /// </summary>
        public void Close()
        {
            // The task list is saved first, before the loop below rewrites statuses and queues.
            appRepositoryService.SaveApps(appInstallTasks.ToList());

            //Exit background threads
            foreach (AppInstallTask item in appInstallTasks.ToList())
            {
                AppInstallTaskWriteLock(() =>
                    {
                        // A running download is marked Pausing so that its worker stops it and
                        // sets Paused. A Transferring task is left for the transfer thread to
                        // finish, and any other task becomes Paused.
                        if (item.Status == InstallTaskState.Downloading)
                        {
                            item.Status = InstallTaskState.Pausing;
                        }
                        else if (item.Status != InstallTaskState.Transferring)
                        {
                            item.Status = InstallTaskState.Paused;
                        }

                        RemoveFromQueue(item);
                    }, item);
            }
            // Cancelling ends each loop only at its next while check; a worker in the middle of a
            // download or copy finishes that item first.
            foreach (var tokenSource in tokenSources)
            {
                tokenSource.Cancel();
            }
            //For the items in appInstallTask, if the status is not Transferring or Downloading, we can dipose them directly.
            //Otherwise, we don't need dipose them.Their status will changed to Paused after they are done.Then we can dispose them.
            if (appInstallTasks.ToList().All(item => !IsAppTaskRunning(item)))
            {
                Dispose();
            }
        }

        /// <summary>
        /// Pauses given task 
        /// </summary>
        /// <param name="appInstallTask">Task to be paused</param>
        public void PauseSingleTask(AppInstallTask appInstallTask)
        {
            // A Downloading task only gets Pausing, and its worker completes the stop and sets
            // Paused. A waiting task becomes Paused at once and is taken out of both queues. A
            // task in any other state is left unchanged.
            AppInstallTaskWriteLock(() =>
                {
                    if (CanTaskPause(appInstallTask))
                    {
                        if (appInstallTask.Status == InstallTaskState.Downloading)
                        {
                            appInstallTask.Status =
                                InstallTaskState.Pausing;
                        }
                        else
                        {
                            appInstallTask.Status =
                                InstallTaskState.Paused;
                            RemoveFromQueue(appInstallTask);
                        }
                    }
                }, appInstallTask);
        }

        /// <summary>
        /// Pauses selected tasks from tasks queue
        /// </summary>
        public void PauseSelectedTasks()
        {
            // The button is disabled for the whole batch and enabled again afterwards; each change
            // raises ClickButtonEnabledChanged on the calling thread.
            ClickButtonEnabled = false;
            List<AppInstallTask> selectedTasks = GetSelectedInstallTasks();
            foreach (var task in selectedTasks)
            {
                PauseSingleTask(task);
            }
            ClickButtonEnabled = true;
        }

        /// <summary>
        /// Continues given task by changing its status and adding it to download and transfer queue.
        /// </summary>
        /// <param name="appInstallTask">
        /// Given task.
        /// </param>
        public void ContinueSingleTask(AppInstallTask appInstallTask)
        {
            // Paused or failed downloads go back to the download queue. A finished download goes
            // to the transfer queue if a registered device is connected, or is marked
            // DeviceNotReady. Both queued paths set NeedsVersionCheck so the worker checks the
            // store version first.
            AppInstallTaskWriteLock(() =>
                {
                    if (CanTaskStart(appInstallTask))
                    {
                        appInstallTask.TimeStamp = DateTime.UtcNow;
                        if (appInstallTask.Status == InstallTaskState.DownloadFailed ||
                            appInstallTask.Status == InstallTaskState.Paused)
                        {
                            appInstallTask.NeedsVersionCheck = true;
                            appInstallTask.Status = InstallTaskState.WaitForDownload;
                            appDownloadQueue.Enqueue(appInstallTask);
                        }
                        else if (deviceService.GetDeviceState() == Device.DeviceState.RegisteredAndConnected)
                        {
                            appInstallTask.NeedsVersionCheck = true;
                            appInstallTask.Status = InstallTaskState.WaitForTransfer;
                            appTransferQueue.Enqueue(appInstallTask);
                        }
                        else
                        {
                            appInstallTask.Status = InstallTaskState.DeviceNotReady;
                        }
                    }
                }, appInstallTask);
        }

        /// <summary>
        /// Continues selected tasks from tasks queue
        /// </summary>
        public void ContinueSelectedTasks()
        {
            // Same batch pattern as PauseSelectedTasks, applying ContinueSingleTask to each
            // selected task.
            ClickButtonEnabled = false;
            List<AppInstallTask> selectedTasks = GetSelectedInstallTasks();
            foreach (var task in selectedTasks)
            {
                ContinueSingleTask(task);
            }
            ClickButtonEnabled = true;
        }

        /// <summary>
        /// Clears waste file of given task when remove task.
        /// </summary>
        /// <param name="appInstallTask">
        /// Given task.
        /// </param>
        private void ClearInstallTaskWaste(AppInstallTask appInstallTask)
        {
            // Both the finished file and its temporary download file, whose path
            // AppDownloadService derives from the finished path, are deleted; both paths are
            // rooted at the current default app folder.
            string localFilePathWaste =
                AppDownloadService.GetTempDownloadFile(Path.Combine(settingService.GetAppDefaultFolder(), appInstallTask.LocalFilePath));
            DeleteLocalFile(Path.Combine(settingService.GetAppDefaultFolder(), appInstallTask.LocalFilePath));
            DeleteLocalFile(localFilePathWaste);
        }

        /// <summary>
        /// Remove given task from tasks queue.
        /// </summary>
        /// <param name="appInstallTask">
        /// Given task.
        /// </param>
        public void RemoveSingleTask(AppInstallTask appInstallTask)
        {
            // The task leaves the collection first, so a worker that finishes with it sees
            // ContainsTask return false and does the cleanup itself.
            lock (appInstallTasks)
            {
                appInstallTasks.Remove(appInstallTask);
            }

            //Remove task from download or transfer queue.
            //If the task is downloading, change its status to pausing
            AppInstallTaskWriteLock(() =>
                {
                    // A Downloading task becomes Pausing, and the download worker later deletes
                    // its files and disposes it. A Transferring task is left to the transfer loop,
                    // which does the same after the copy. A task with any other status is
                    // dequeued, cleaned up and disposed here.
                    if (appInstallTask.Status == InstallTaskState.Downloading)
                    {
                        appInstallTask.Status = InstallTaskState.Pausing;
                    }
                    else if (appInstallTask.Status != InstallTaskState.Transferring)
                    {
                        RemoveFromQueue(appInstallTask);
                        ClearInstallTaskWaste(appInstallTask);
                        appInstallTask.Dispose();
                    }
                }, appInstallTask);
        }

        /// <summary>
        /// Remove selected tasks from tasks queue
        /// </summary>
        public void RemoveSelectedTasks()
        {
            ClickButtonEnabled = false;
            List<AppInstallTask> selectedTasks = GetSelectedInstallTasks();
            foreach (var task in selectedTasks)
            {
                RemoveSingleTask(task);
            }
            ClickButtonEnabled = true;
        }

        public void OpenFiles()
        {
            // Looks for an open window whose title is derived from the default app folder. If one
            // exists, it is restored when minimized and brought to the front; otherwise Explorer
            // opens the folder.
            string name = NativeMethods.GetWindowName(settingService.GetAppDefaultFolder());

            IntPtr window = NativeMethods.FindWindow(null, name);
            if (window == IntPtr.Zero)
            {
                // The folder path is quoted so that a path with spaces stays one argument.
                Process.Start("explorer.exe", "\"" + settingService.GetAppDefaultFolder() + "\"");
            }
            else
            {
                if (NativeMethods.IsIconic(window))
                {
                    NativeMethods.ShowWindow(window, NativeMethods.ShowWindowEnum.Restore);
                }
                NativeMethods.SetForegroundWindow(window);
            }
        }

        /// <summary>
        /// Transfers the given task to the device again directly.
        /// </summary>
        /// <param name="appInstallTask">Task to be transferred</param>
        public void TransferSingleTask(AppInstallTask appInstallTask)
        {
            // Unlike ContinueSingleTask, this queues every downloaded state for copy again,
            // TransferCompleted included. InstallFrom becomes DownloadView and progress is set to
            // 80 whether or not the device is connected.
            AppInstallTaskWriteLock(() =>
                {
                    if (CanCopyInstall(appInstallTask))
                    {
                        appInstallTask.TimeStamp = DateTime.UtcNow;
                        if (deviceService.GetDeviceState() == Device.DeviceState.RegisteredAndConnected)
                        {
                            appInstallTask.NeedsVersionCheck = true;
                            appInstallTask.Status = InstallTaskState.WaitForTransfer;
                            appTransferQueue.Enqueue(appInstallTask);
                        }
                        else
                        {
                            appInstallTask.Status = InstallTaskState.DeviceNotReady;
                        }
                        appInstallTask.InstallFrom = InstallFrom.DownloadView;
                        appInstallTask.Progress = 80;
                    }   
                }, appInstallTask);
        }

        /// <summary>
        /// Copy install selected tasks from tasks queue.
        /// </summary>
        public void TransferInstallSelectedTasks()
        {
            ClickButtonEnabled = false;
            List<AppInstallTask> selectedTasks = GetSelectedInstallTasks();
            foreach (var task in selectedTasks)
            {
                TransferSingleTask(task);
            }
            ClickButtonEnabled = true;
        }

        /// <summary>
        /// Add new install task from given info url
        /// </summary>
        /// <param name="appInfoUrl">
        /// Given info url.
        /// </param>
        /// <returns>
        /// New AppInstallTask instance
        /// </returns>
        private AppInstallTask AddInstallTask(string appInfoUrl)
        {
            // Builds a task from the URL and looks for an existing task with the same Guid. A new
            // task is added to the collection and queued for download; the download worker only
            // starts it if its status is WaitForDownload when dequeued.
            AppInstallTask newTask = appStoreService.CreateAppInstallTaskFromUrl(appInfoUrl);

            AppInstallTask cachedTask = GetCachedTask(newTask);
            if (cachedTask == null)
            {
                lock (appInstallTasks)
                {
                    appInstallTasks.Add(newTask);
                }
                appDownloadQueue.Enqueue(newTask);
            }
            else
            {
                // An existing task is reused, selected and given the new task's TimeStamp, and the
                // new object is dropped. If its file is downloaded, it is queued for copy when a
                // device is ready or marked DeviceNotReady; otherwise only a Paused or
                // DownloadFailed task is queued for download again, and one already waiting or
                // running keeps its place.
                AppInstallTaskWriteLock(() =>
                    {
                        if (IsAppTaskDownloadCompleted(cachedTask))
                        {
                            if (deviceService.GetDeviceState() == Device.DeviceState.RegisteredAndConnected)
                            {
                                cachedTask.Progress = 80;
                                cachedTask.TimeStamp = newTask.TimeStamp;
                                cachedTask.Status = InstallTaskState.WaitForTransfer;
                                cachedTask.IsSelected = true;
                                cachedTask.NeedsVersionCheck = true;
                                appTransferQueue.Enqueue(cachedTask);
                            }
                            else
                            {
                                cachedTask.Progress = 80;
                                cachedTask.TimeStamp = newTask.TimeStamp;
                                cachedTask.Status = InstallTaskState.DeviceNotReady;
                                cachedTask.IsSelected = true;
                            }
                        }
                        else
                        {
                            cachedTask.TimeStamp = newTask.TimeStamp;
                            cachedTask.IsSelected = true;
                            if (cachedTask.Status == InstallTaskState.Paused ||
                                cachedTask.Status == InstallTaskState.DownloadFailed)
                            {
                                cachedTask.NeedsVersionCheck = true;
                                cachedTask.Status = InstallTaskState.WaitForDownload;
                                appDownloadQueue.Enqueue(cachedTask);
                            }
                        }
                    }, cachedTask);
            }

            // Callers get the task that is in the collection, so later changes such as InstallFrom
            // apply to it.
            return cachedTask != null ? cachedTask : newTask;
        }

        /// <summary>
        /// Add new tasks from given task url string when Protocol Activation is performed.
        /// </summary>
        /// <param name="taskUrls">
        /// Given task url string.
        /// </param>
        public void AddInstallTasks(string taskUrls, string installFrom)
        {
            // A null or empty string adds nothing. The string is split on commas, each part is
            // trimmed and blank parts are dropped; for example, "a, ,b," yields a and b and adds
            // two tasks.
            if (!string.IsNullOrEmpty(taskUrls))
            {
                string[] appInfoUrls = taskUrls.Split(',');
                //Remove empty string
                var appInfoUrlsList = appInfoUrls.Select(p => p.Trim())
                    .Where(p => !string.IsNullOrEmpty(p)).ToList();

                foreach (var appInfoUrl in appInfoUrlsList)
                {
                    AppInstallTask task = AddInstallTask(appInfoUrl);
                    try
                    {
                        // Enum.Parse is case-sensitive and throws ArgumentException for an unknown
                        // name, or its subclass ArgumentNullException for null. Either is logged,
                        // and the task keeps the InstallFrom it already had, since it was added
                        // before parsing.
                        task.InstallFrom = (InstallFrom)Enum.Parse(typeof(InstallFrom), installFrom);
                    }
                    catch (ArgumentException ex)
                    {
                        //InstallFrom enum with special string could not be found;
                        logService.Error(ex);
                    }
                }
            }
        }

        /// <summary>
        /// Gets the number of active app install tasks.
        /// </summary>
        /// <returns>The number of active app install tasks.</returns>
        public int GetNumberOfActiveTasks()
        {
            // Counts tasks that are queued or working; Pausing and all finished, failed or paused
            // states are not counted. For example, one Downloading, one WaitForTransfer and one
            // Paused task give 2.
            int number;
            lock (appInstallTasks)
            {
                number = AppInstallTasks.Count(t => t.Status == InstallTaskState.Downloading ||
                                                    t.Status == InstallTaskState.Transferring ||
                                                    t.Status == InstallTaskState.WaitForDownload ||
                                                    t.Status == InstallTaskState.WaitForTransfer);
            }

            return number;
        }

        /// <summary>
        /// Check if we have given task in taskQueue
        /// </summary>
        /// <param name="appInstallTask">
        /// Given task.
        /// </param>
        /// <returns>
        /// Return the existed task if found.Otherwise null.
        /// </returns>
        private AppInstallTask GetCachedTask(AppInstallTask appInstallTask)
        {
            // Matches on Guid with an ordinal, case-sensitive comparison; returns null for a null
            // task or when nothing matches.
            AppInstallTask result = null;
            if (appInstallTask != null)
            {
                foreach (AppInstallTask task in appInstallTasks.ToList())
                {
                    if (string.CompareOrdinal(task.Guid, appInstallTask.Guid) == 0)
                    {
                        result = task;
                        break;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Update given task's app version.
        /// </summary>
        /// <param name="appInstallTask">
        /// Given task.
        /// </param>
        private void UpdateAppVersion(ref AppInstallTask appInstallTask)
        {
            // The store is queried before the lock is taken, so other threads can still use the
            // task while the metadata is fetched.
            string appInfoUrl = appStoreService.GetAppInfoUrl(appInstallTask);
            AppMetaData appMetadata = appStoreService.GetAppMetaData(appInfoUrl);

            try
            {
                appInstallTask.Locker.EnterWriteLock();
                //only update the app version when user press continue button or tile is new
                if (appMetadata != null &&
                    string.Compare(appMetadata.AppVersion, appInstallTask.AppVersion) != 0 &&
                    appInstallTask.Status != InstallTaskState.Pausing)
                {
                    // A new version restarts the task from zero: counters are reset, version data
                    // is replaced, the status becomes WaitForDownload and the old files are
                    // deleted. Null metadata, an equal version or a Pausing task leaves everything
                    // unchanged. For example, a task at 1.0 whose store reports 1.1 is reset; the
                    // transfer loop then finds no local file and queues it for download.
                    appInstallTask.Progress = 0;
                    appInstallTask.ReceivedBytes = 0;
                    appInstallTask.TotalBytes = 0;
                    appInstallTask.AppVersion = appMetadata.AppVersion;
                    appInstallTask.SupportedOsVersion = appMetadata.SupportedOSVersion;
                    appInstallTask.Status = InstallTaskState.WaitForDownload;
                    ClearInstallTaskWaste(appInstallTask);
                }
            }
            finally
            {
                if (appInstallTask.Locker.IsWriteLockHeld)
                {
                    appInstallTask.Locker.ExitWriteLock();
                }
            }
        }
        
        /// <summary>
        /// Continual thread for downloading app to local
        /// </summary>
        /// <param name="token">Thread ending tag</param>
        private void DownloadAppToLocal(CancellationTokenSource token)
        {
            // Each pass takes one task, claims it by moving WaitForDownload to Downloading, checks
            // the version, downloads, and then routes the task by its resulting status.
            while (!token.IsCancellationRequested)
            {
                //get a downloadTask from queue
                AppInstallTask appInstallTask = appDownloadQueue.Dequeue();
                try
                {
                    appInstallTask.Locker.EnterWriteLock();
                    if (appInstallTask.Status != InstallTaskState.WaitForDownload)
                    {
                        // The finally below still runs on continue, so the lock is released before
                        // the next dequeue.
                        continue;
                    }
                    appInstallTask.Status = InstallTaskState.Downloading;
                }
                finally
                {
                    if (appInstallTask.Locker.IsWriteLockHeld)
                    {
                        appInstallTask.Locker.ExitWriteLock();
                    }
                }
                //check if the version has changed

                #region Deal with download
                if (appInstallTask.NeedsVersionCheck)
                {
                    // The version check runs while this thread holds no lock on the task, and it
                    // may reset the task to WaitForDownload and delete its files.
                    UpdateAppVersion(ref appInstallTask);
                    appInstallTask.NeedsVersionCheck = false;
                }

                try
                {
                    appInstallTask.Locker.EnterWriteLock();
                    // A pause that arrived during the version check stops the task before any
                    // bytes are fetched.
                    if (appInstallTask.Status == InstallTaskState.Pausing)
                    {
                        appInstallTask.Status = InstallTaskState.Paused;
                        continue;
                    }
                    // Set again because UpdateAppVersion may have reset the status to
                    // WaitForDownload.
                    appInstallTask.Status = InstallTaskState.Downloading;
                }
                finally
                {
                    if (appInstallTask.Locker.IsWriteLockHeld)
                    {
                        appInstallTask.Locker.ExitWriteLock();
                    }
                }

                // Each worker takes one holder from the pool for the length of the download and
                // returns it right after Run, so another worker can reuse it.
                AppDownloadTask appDownloadTask = appDownloadTasks.Dequeue();
                appDownloadTask.Task = appInstallTask;
                //download apps to local
                appDownloadService.Run(appDownloadTask);
                appDownloadTasks.Enqueue(appDownloadTask);
                #endregion

                try
                {
                    // After Run, the status shows how the download ended: Pausing means a pause or
                    // removal arrived during it, DownloadFailed is left as is, and anything else
                    // is treated as a finished download.
                    appInstallTask.Locker.EnterWriteLock();
                    //if downloading task is canceled, change task status.
                    if (appInstallTask.Status == InstallTaskState.Pausing)
                    {
                        //if the task are delete when downloading, just clear the waste.
                        if (!ContainsTask(appInstallTask))
                        {
                            ClearInstallTaskWaste(appInstallTask);
                            appInstallTask.Dispose();
                        }
                        else
                        {
                            appInstallTask.Status = InstallTaskState.Paused;
                        }
                        continue;
                    }

                    if (appInstallTask.Status == InstallTaskState.DownloadFailed)
                    {
                        continue;
                    }

                    // A finished download goes straight to the transfer queue when a registered
                    // device is connected. Otherwise it waits as DeviceNotReady until a connect
                    // event resets it to DownloadCompleted for the user to start.
                    if (deviceService.GetDeviceState() == Device.DeviceState.RegisteredAndConnected)
                    {
                        appInstallTask.Status = InstallTaskState.WaitForTransfer;

                        //finish download, transfer to device
                        appTransferQueue.Enqueue(appInstallTask);
                    }
                    else
                    {
                        appInstallTask.Status = InstallTaskState.DeviceNotReady;
                    }
                }
                finally
                {
                    if (appInstallTask.Locker.IsWriteLockHeld)
                    {
                        appInstallTask.Locker.ExitWriteLock();
                    }
                }
            }

            // Reached only after cancellation. Any worker that leaves its loop while no task
            // counts as running disposes the service, which covers the case where Close found
            // tasks still running.
            if (appInstallTasks.ToList().All(item => !IsAppTaskRunning(item)))
            {
                Dispose();
            }
        }

        /// <summary>
        /// Continual thread for transfering app and data package to device
        /// </summary>
        /// <param name="token">Thread ending tag</param>
        private void TransferAppToDevice(CancellationTokenSource token)
        {
            // The single transfer loop claims a WaitForTransfer task, checks the version, makes
            // sure the local file exists and the phone's OS fits, copies the file, and then sets
            // the result.
            while (!token.IsCancellationRequested)
            {
                //get a task from queue to do the transfer
                AppInstallTask appInstallTask = appTransferQueue.Dequeue();
                string appLocalFilePath = string.Empty;
                try
                {
                    appInstallTask.Locker.EnterWriteLock();
                    if (appInstallTask.Status != InstallTaskState.WaitForTransfer)
                    {
                        // Tasks paused, disconnected or removed after they were queued are skipped
                        // here.
                        continue;
                    }
                    appInstallTask.Status = InstallTaskState.Transferring;
                }
                finally
                {
                    if (appInstallTask.Locker.IsWriteLockHeld)
                    {
                        appInstallTask.Locker.ExitWriteLock();
                    }
                }

                // When a new version is found, UpdateAppVersion deletes the local file, and the
                // existence check below then sends the task back to download.
                if (appInstallTask.NeedsVersionCheck)
                {
                    UpdateAppVersion(ref appInstallTask);
                    appInstallTask.NeedsVersionCheck = false;
                }

                try
                {
                    appInstallTask.Locker.EnterWriteLock();
                    // The path is built from the current default folder, so a task whose file is
                    // not in that folder is downloaded again from zero.
                    appLocalFilePath =
                        Path.Combine(settingService.GetAppDefaultFolder(), appInstallTask.LocalFilePath);
                    if (string.IsNullOrEmpty(appLocalFilePath) || !File.Exists(appLocalFilePath))
                    {
                        // The status and counters are reset so that the download starts from zero;
                        // the transfer thread itself puts the task back on the download queue.
                        appInstallTask.Status = InstallTaskState.WaitForDownload;
                        appInstallTask.Progress = 0;
                        appInstallTask.ReceivedBytes = 0;
                        appInstallTask.TotalBytes = 0;
                        appDownloadQueue.Enqueue(appInstallTask);
                        continue;
                    }

                    // A device OS that is not backward compatible with the app's supported version
                    // fails the task with a localized message, without trying the copy.
                    if (!deviceService.PhoneOSVersion.IsBackwardCompatible(
                            appInstallTask.SupportedOsVersion))
                    {
                        appInstallTask.Status = InstallTaskState.TransferFailed;
                        appInstallTask.ErrorMessage = Strings.DeviceOSOutOfDate;
                        continue;
                    }
                }
                finally
                {
                    if (appInstallTask.Locker.IsWriteLockHeld)
                    {
                        appInstallTask.Locker.ExitWriteLock();
                    }
                }

                //transfer to the device
                bool isTransferSucceed = true;
                // The copy runs outside the task lock, so a disconnect or a removal can still
                // change the task while it is Transferring; progress arrives through
                // TransferProgressChanged.
                try
                {
                    deviceService.TransferContentToDevice(appLocalFilePath);
                }
                catch (Exception ex)
                {
                    // Any exception from the copy counts as a failure; it is logged and its
                    // message is kept on the task.
                    isTransferSucceed = false;
                    //Record the error
                    logService.Fatal(ex);
                    appInstallTask.ErrorMessage = ex.Message;
                }

                try
                {
                    appInstallTask.Locker.EnterWriteLock();
                    // A task removed during the copy is no longer in the collection;
                    // RemoveSingleTask left its file cleanup and disposal to this thread.
                    if (ContainsTask(appInstallTask))
                    {
                        // A failed copy returns to progress 80 and is marked TransferFailed while
                        // the device is still connected, or DeviceNotReady if it is not.
                        if (!isTransferSucceed)
                        {
                            appInstallTask.Progress = 80;

                            if (deviceService.GetDeviceState() == Device.DeviceState.RegisteredAndConnected)
                            {
                                appInstallTask.Status = InstallTaskState.TransferFailed;
                            }
                            else
                            {
                                appInstallTask.Status = InstallTaskState.DeviceNotReady;
                            }
                        }
                        else if (appInstallTask.Status != InstallTaskState.Paused)
                        {
                            // A success is recorded as TransferCompleted and sent as an Install
                            // telemetry event with the app name, install source, device model, OS
                            // version and device id.
                            appInstallTask.Status = InstallTaskState.TransferCompleted;

                            Dictionary<string, string> logContent = new Dictionary<string, string>();
                            logContent.Add("name", appInstallTask.Name);
                            logContent.Add("installFrom", appInstallTask.InstallFrom.ToString());
                            logContent.Add("model", deviceService.Device.ManufacturerModelID);
                            logContent.Add("deviceOs", deviceService.PhoneOSVersion.ToString());
                            logContent.Add("deviceId", deviceService.Device.WinMoDeviceId);
                            logService.TelemetryLog(logContent, TelemetryEvents.Install);
                        }
                    }
                    else
                    {
                        ClearInstallTaskWaste(appInstallTask);
                        appInstallTask.Dispose();
                    }
                }
                finally
                {
                    if (appInstallTask.Locker.IsWriteLockHeld)
                    {
                        appInstallTask.Locker.ExitWriteLock();
                    }
                }
            }

            // Same exit as the download loops: if no task counts as running, the service is
            // disposed.
            if (appInstallTasks.ToList().All(item => !IsAppTaskRunning(item)))
            {
                Dispose();
            }
        }

        #region IDisposable

        /// <summary>
        /// IDisposable::Dispose
        /// </summary>
        public void Dispose()
        {
            // Disposes every task still in the collection and the three queues. Close and each of
            // the six worker loops can reach this call, and the lock keeps those calls from
            // running at the same time.
            lock (locker)
            {
                appInstallTasks.ToList().ForEach(task => { task.Dispose(); });

                appDownloadQueue.Dispose();
                appTransferQueue.Dispose();
                appDownloadTasks.Dispose();
            }
        }

        #endregion

        #endregion
    }
}
