using System;
using System.Collections.Generic;
using System.Threading;
using Castor.Telemetry;
using WindowsPhonePCApp.Framework;
using WindowsPhonePCApp.Utility;

namespace WindowsPhonePCApp.Models
{
    /// <summary>
    /// An app of the download list: its package, its download and its install to the phone.
    /// </summary>
    public class AppInstallTask : ObservableObject, IDisposable
    {
        private InstallTaskState status;
        private int progress;
        private ulong receivedBytes;
        private ulong totalBytes;
        private DateTime timeStamp;
        private string errorMessage;
        private bool isSelected;

        /// <summary>
        /// The package file is the name plus ".xap", relative to the app folder. For example, "Foo"
        /// gives "Foo.xap", which is downloaded first as "Foo.xap.download". A new task always
        /// needs its version checked.
        /// </summary>
        public AppInstallTask(string market, string type, string guid, string version, List<DeviceOsVersion> supportedOsVersions, string appDisplayName, string name, DateTime timeStamp)
        {
            Market = market;
            Type = type;
            Guid = guid;
            AppVersion = version;
            SupportedOsVersion = supportedOsVersions;
            AppDisplayName = appDisplayName;
            Name = name;
            this.timeStamp = timeStamp;
            LocalFilePath = name + ".xap";
            NeedsVersionCheck = true;
            // The lock is never disposed; Dispose leaves it alone.
            Locker = new ReaderWriterLockSlim();
        }

        /// <summary>
        /// Market, Type, Guid, AppDisplayName and Name are fixed after construction, while
        /// AppVersion and SupportedOsVersion stay settable.
        /// </summary>
        public string Market { get; private set; }
        public string Type { get; private set; }
        public string Guid { get; private set; }
        public string AppDisplayName { get; private set; }
        public string Name { get; private set; }
        public string AppVersion { get; set; }
        public List<DeviceOsVersion> SupportedOsVersion { get; set; }
        public string LocalFilePath { get; set; }
        public string ImgSrc { get; set; }
        public InstallFrom InstallFrom { get; set; }

        /// <summary>
        /// Whether the app's version and OS list are to be read from the store before its next download or transfer.
        /// </summary>
        public bool NeedsVersionCheck { get; set; }

        /// <summary>
        /// Guards the task's status across the download, transfer and UI threads.
        /// </summary>
        public ReaderWriterLockSlim Locker { get; private set; }

        /// <summary>
        /// The setters take no lock and notify on the calling thread, including the download
        /// thread. Each setter notifies even when the value is unchanged. The download service
        /// holds Locker's write lock when it marks a failure.
        /// </summary>
        public InstallTaskState Status
        {
            get { return status; }
            set { status = value; NotifyPropertyChanged(() => Status); }
        }

        public int Progress
        {
            get { return progress; }
            set { progress = value; NotifyPropertyChanged(() => Progress); }
        }

        public ulong ReceivedBytes
        {
            get { return receivedBytes; }
            set { receivedBytes = value; NotifyPropertyChanged(() => ReceivedBytes); }
        }

        public ulong TotalBytes
        {
            get { return totalBytes; }
            set { totalBytes = value; NotifyPropertyChanged(() => TotalBytes); }
        }

        public DateTime TimeStamp
        {
            get { return timeStamp; }
            set { timeStamp = value; NotifyPropertyChanged(() => TimeStamp); }
        }

        public string ErrorMessage
        {
            get { return errorMessage; }
            set { errorMessage = value; NotifyPropertyChanged(() => ErrorMessage); }
        }

        public bool IsSelected
        {
            get { return isSelected; }
            set
            {
                isSelected = value;
                NotifyPropertyChanged(() => IsSelected);
                // This broadcasts TaskIsSelectedChanged to every registered receiver on each set,
                // even when the value is unchanged.
                Messenger.Default.Send(Messages.TaskIsSelectedChanged);
            }
        }

        /// <summary>
        /// Called with the write lock held, so the lock is not disposed: the task holds nothing else to release.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
