/*
 * End-to-end tests that drive the install service through a fresh AppHost per test, against the
 * StoreServer catalog, phone folders and telemetry. Each test adds tasks from store links, then
 * polls task status with AppHost.WaitFor until downloads, pauses, transfers or failures settle.
 * Only then does it assert on the test's app folder, task fields and phone storage. Mid-download
 * pauses hook CollectionChanged and then the new task's PropertyChanged, so the pause fires on the
 * first ReceivedBytes change while the service's own threads are downloading.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using Castor.Telemetry;
using Shared;
using WindowsPhonePCApp.Localization;
using WindowsPhonePCApp.Models;
using WindowsPhonePCApp.Services;
using WindowsPhonePCApp.ViewModels;
using Xunit;

namespace Tests
{
    public class AppTests
    {
        /// <summary>
        /// Checks that links are split, duplicates are ignored and a malformed link is refused
        /// without touching the list.
        /// </summary>
        [Fact]
        public void StoreLinksBecomeTasksOnce()
        {
            using (var app = new AppHost())
            {
                var first = AppHost.StoreLink("links-first", 1000);
                var second = AppHost.StoreLink("links-second", 1000);

                // The string "first, second," has spaces after the commas and an empty trailing
                // entry; both must be tolerated for exactly two tasks to appear.
                app.Service.AddInstallTasks(first + ", " + second + ",", "Regular");
                // Re-adding first must not create a duplicate; the Equal on names then checks both
                // the order and the uniqueness.
                app.Service.AddInstallTasks(first, "Regular");

                Assert.Equal(new[] { "links-first", "links-second" }, app.Service.AppInstallTasks.Select(t => t.Name));
                // The display name comes from the store metadata, which for these catalog entries
                // is the name plus " display".
                Assert.Equal("links-first display", app.Service.AppInstallTasks[0].AppDisplayName);
                Assert.All(app.Service.AppInstallTasks, t => Assert.Equal(InstallFrom.Regular, t.InstallFrom));
                // A malformed link throws right away rather than becoming a failed task, and the
                // count stays at two.
                Assert.Throws<ArgumentException>(() => app.Service.AddInstallTasks("http://www.windowsphone.com/en-us/store/app/broken", "Regular"));
                Assert.Equal(2, app.Service.AppInstallTasks.Count);
            }
        }

        [Fact]
        public void PackagesDownloadResumeAndFail()
        {
            using (var app = new AppHost())
            {
                app.Service.AddInstallTasks(AppHost.StoreLink("download-small", 300000, "8.1", "2.5.0.0"), "Regular");
                var small = app.Service.AppInstallTasks.Single();
                // With no phone connected, a finished download stops at DeviceNotReady, so this
                // state marks "download done" here.
                AppHost.WaitFor(() => small.Status == InstallTaskState.DeviceNotReady);
                Assert.Equal(AppHost.Package(300000), File.ReadAllBytes(Path.Combine(app.Folder, "download-small.xap")));
                // The value is 80 rather than 100: without a phone, a finished download reports 80
                // percent, and the install test reaches 100 only at TransferCompleted.
                Assert.Equal(80, small.Progress);
                Assert.Equal(300000UL, small.ReceivedBytes);
                Assert.Equal("2.5.0.0", small.AppVersion);
                // The store's "8.1" becomes one supported version, printed with three parts as
                // "8.1.0".
                Assert.Equal("8.1.0", small.SupportedOsVersion.Single().ToString());

                // a page without the app's version: the metadata is refused, the package still downloads
                app.Service.AddInstallTasks(AppHost.StoreLink("download-unversioned", 1000, "8.1", ""), "Regular");
                var unversioned = app.Service.AppInstallTasks.Single(t => t.Name == "download-unversioned");
                AppHost.WaitFor(() => unversioned.Status == InstallTaskState.DeviceNotReady);
                // Refused metadata leaves AppVersion at its default, which prints as "0.0.0".
                Assert.Equal("0.0.0", unversioned.AppVersion);

                // paused while downloading, then continued: it resumes from its temp file
                var link = AppHost.StoreLink("download-large", 3000000);
                AppInstallTask large = null;
                // The task is caught as soon as it is added, before any bytes arrive, so
                // PauseOnFirstBytes can't miss the first ReceivedBytes change.
                app.Service.AppInstallTasks.CollectionChanged += (sender, e) =>
                {
                    large = (AppInstallTask)e.NewItems[0];
                    large.PropertyChanged += PauseOnFirstBytes;
                };
                app.Service.AddInstallTasks(link, "Regular");
                AppHost.WaitFor(() => large.Status == InstallTaskState.Paused);
                var tempFile = Path.Combine(app.Folder, "download-large.xap.download");
                // The partial bytes are kept in "<name>.xap.download", whose length equals
                // ReceivedBytes, so a resume can start from the end of that file.
                Assert.Equal(large.ReceivedBytes, (ulong)new FileInfo(tempFile).Length);
                Assert.InRange(large.ReceivedBytes, 1UL, 2999999UL);
                Assert.False(File.Exists(Path.Combine(app.Folder, "download-large.xap")));

                // The server copy now has its first received bytes zeroed; for example, with 65536
                // received, bytes 0 to 65535 are zero. A resume that refetched from byte 0 would
                // write those zeros, so matching the original package proves that only the
                // remainder was requested.
                var changed = AppHost.Package(3000000);
                var received = (int)large.ReceivedBytes;
                Array.Clear(changed, 0, received);
                StoreServer.AddApp(large.Guid, "download-large", "1.0.0.0", "8.0", changed);
                app.Service.ContinueSingleTask(large);
                AppHost.WaitFor(() => large.Status == InstallTaskState.DeviceNotReady);
                var downloaded = File.ReadAllBytes(Path.Combine(app.Folder, "download-large.xap"));
                Assert.Equal(AppHost.Package(3000000), downloaded);
                Assert.False(File.Exists(tempFile));

                // an app the store doesn't have
                app.Service.AddInstallTasks("http://www.windowsphone.com/en-us/store/app/gone/00000000-0000-0000-0000-000000000000/Gone/none", "Regular");
                // A link whose app the catalog lacks still becomes a task named from its path
                // segment; the failure arrives later as DownloadFailed with the HTTP status in its
                // message.
                var missing = app.Service.AppInstallTasks.Single(t => t.Name == "gone");
                AppHost.WaitFor(() => missing.Status == InstallTaskState.DownloadFailed);
                Assert.Contains("404", missing.ErrorMessage);
            }
        }

        [Fact]
        public void DownloadedPackagesAreInstalledOnAConnectedPhone()
        {
            // The phone is connected inside the AppHost constructor before the service is
            // resolved, so the download goes straight on into a transfer.
            var phone = AppHost.Phone();
            using (var app = new AppHost(phone: phone))
            {
                app.Service.AddInstallTasks(AppHost.StoreLink("install-now", 200000), "Regular");
                var task = app.Service.AppInstallTasks.Single();
                AppHost.WaitFor(() => task.Status == InstallTaskState.TransferCompleted);

                Assert.Equal(100, task.Progress);
                // Free space falls by exactly the 200000-byte package, showing that one copy
                // landed in the phone's storage.
                Assert.Equal(phone.StorageDevices["Phone"].TotalBytes - 200000, phone.StorageDevices["Phone"].FreeBytes);
                Assert.Equal(0, app.Service.GetNumberOfActiveTasks());
            }

            // Polled after the host is disposed; the install event carries the app name, the
            // installFrom value and the phone's model id.
            AppHost.WaitFor(() => Telemetry.Seen("Event.Install", "install-now", "Regular", phone.ManufacturerModelID));
        }

        [Fact]
        public void CopyInstallSendsAPackageOnceAPhoneIsThere()
        {
            using (var app = new AppHost())
            {
                app.Service.AddInstallTasks(AppHost.StoreLink("install-later", 1000, "8.1"), "Regular");
                var task = app.Service.AppInstallTasks.Single();
                AppHost.WaitFor(() => task.Status == InstallTaskState.DeviceNotReady);
                // With no phone set, a direct transfer throws InvalidOperationException rather
                // than failing a task.
                Assert.Throws<InvalidOperationException>(() => app.Devices.TransferContentToDevice(Path.Combine(app.Folder, task.LocalFilePath)));

                // a phone too old for the app
                app.Connect(AppHost.Phone("8.0.10501.127"));
                // Firmware 8.0 is below the app's only OS, 8.1. Connecting that phone still turns
                // DeviceNotReady back into DownloadCompleted before this assert runs.
                Assert.Equal(InstallTaskState.DownloadCompleted, task.Status);
                app.Service.TransferSingleTask(task);
                AppHost.WaitFor(() => task.Status == InstallTaskState.TransferFailed);
                // The OS check fails the transfer with the localized DeviceOSOutOfDate message
                // instead of throwing.
                Assert.Equal(Strings.DeviceOSOutOfDate, task.ErrorMessage);

                var phone = AppHost.Phone();
                app.Connect(phone);
                app.Service.TransferSingleTask(task);
                AppHost.WaitFor(() => task.Status == InstallTaskState.TransferCompleted);
                // A transfer started through TransferSingleTask marks the task as installed from
                // the download view, replacing Regular.
                Assert.Equal(InstallFrom.DownloadView, task.InstallFrom);
                // The 1000-byte package left 999000 free, so the new phone started with 1000000
                // bytes free.
                Assert.Equal(999000UL, phone.StorageDevices["Phone"].FreeBytes);
            }
        }

        [Fact]
        public void TheSelectedTasksArePausedContinuedCopyInstalledAndRemoved()
        {
            using (var app = new AppHost())
            {
                var service = app.Service;
                // Resolved from the same container as the singleton service, so the list view
                // model sees the same task collection.
                var list = Dependency.Resolve<DownloadViewModel>();
                int activeWhileDownloading = 0;
                bool couldPause = false, couldStart = true;
                service.AppInstallTasks.CollectionChanged += (sender, e) =>
                {
                    // Removals raise CollectionChanged without NewItems, so they are skipped.
                    if (e.NewItems == null)
                    {
                        return;
                    }

                    var added = (AppInstallTask)e.NewItems[0];
                    added.PropertyChanged += (task, change) =>
                    {
                        // The !IsSelected condition makes the probe run once, because selecting
                        // the task is the last step before pausing; ReceivedBytes > 0 waits for
                        // the first data.
                        if (added.Name == "manage-large" && change.PropertyName == "ReceivedBytes" && added.ReceivedBytes > 0 && !added.IsSelected)
                        {
                            // Sampled inside the progress callback while the large download runs,
                            // so the count and the Can* answers describe a task mid-download.
                            activeWhileDownloading = service.GetNumberOfActiveTasks();
                            couldPause = service.CanTaskPause(added);
                            couldStart = service.CanTaskStart(added);
                            added.IsSelected = true;
                            service.PauseSelectedTasks();
                        }
                    };
                };
                // Two links go in one call, and the task order follows the string, so index 0 is
                // the small app.
                service.AddInstallTasks(AppHost.StoreLink("manage-small", 1000) + "," + AppHost.StoreLink("manage-large", 3000000), "Regular");
                var small = service.AppInstallTasks[0];
                var large = service.AppInstallTasks[1];
                // The small app finishes downloading without a phone, while the large one stops at
                // Paused from the handler above.
                AppHost.WaitFor(() => small.Status == InstallTaskState.DeviceNotReady && large.Status == InstallTaskState.Paused);
                Assert.True(activeWhileDownloading >= 1);
                Assert.True(couldPause);
                Assert.False(couldStart);
                Assert.Equal(0, service.GetNumberOfActiveTasks());
                Assert.True(service.CanTaskStart(large));
                // Copy-install needs a completed download: the paused large task can't be
                // copy-installed, the finished small one can.
                Assert.False(service.CanCopyInstall(large));
                Assert.True(service.CanCopyInstall(small));
                Assert.False(service.CanTaskPause(small));

                // The large task is still selected from the pause, so the list's actions are
                // enabled but not every row is selected.
                Assert.True(list.IsActionEnabled);
                Assert.False(list.IsSelectedAll);
                // Runs the list's continue command while the large task is the only one selected.
                list.ContinueInstallTasks.Execute(null);
                AppHost.WaitFor(() => large.Status == InstallTaskState.DeviceNotReady);

                small.IsSelected = true;
                Assert.True(list.IsSelectedAll);
                // With no phone, copy-installing both selected tasks switches their InstallFrom
                // but leaves them at DeviceNotReady.
                list.CopyInstallTasks.Execute(null);
                Assert.All(service.AppInstallTasks, t => Assert.Equal(InstallFrom.DownloadView, t.InstallFrom));
                Assert.All(service.AppInstallTasks, t => Assert.Equal(InstallTaskState.DeviceNotReady, t.Status));

                // Deselecting the large task leaves only the small one selected, so
                // RemoveSelectedTasks drops it and deletes its package file.
                large.IsSelected = false;
                service.RemoveSelectedTasks();
                Assert.Equal(new[] { large }, service.AppInstallTasks);
                Assert.False(File.Exists(Path.Combine(app.Folder, small.LocalFilePath)));
                service.RemoveSingleTask(large);
                Assert.Empty(service.AppInstallTasks);
                // An empty folder means that no package, temp file or AppInstallTask.config.xml
                // remains at this point.
                Assert.Empty(Directory.GetFiles(app.Folder));
            }
        }

        [Fact]
        public void TheListIsKeptAcrossRuns()
        {
            string folder;
            ulong received;
            using (var app = new AppHost())
            {
                folder = app.Folder;
                app.Service.AddInstallTasks(AppHost.StoreLink("kept-done", 5000), "Regular");
                var done = app.Service.AppInstallTasks.Single();
                AppHost.WaitFor(() => done.Status == InstallTaskState.DeviceNotReady);
                // Hooked only after kept-done has finished, so only kept-partial gets paused.
                app.Service.AppInstallTasks.CollectionChanged += (sender, e) => ((AppInstallTask)e.NewItems[0]).PropertyChanged += PauseOnFirstBytes;
                app.Service.AddInstallTasks(AppHost.StoreLink("kept-partial", 3000000), "Regular");
                var partial = app.Service.AppInstallTasks[1];
                AppHost.WaitFor(() => partial.Status == InstallTaskState.Paused);
                received = partial.ReceivedBytes;
            }

            // Disposing the host, which calls Service.Close, leaves the list saved in the app
            // folder as AppInstallTask.config.xml.
            Assert.True(File.Exists(Path.Combine(folder, "AppInstallTask.config.xml")));
            // A second host over the same folder reloads the tasks in order, with their states and
            // byte counts.
            using (var app = new AppHost(folder))
            {
                Assert.Equal(new[] { "kept-done", "kept-partial" }, app.Service.AppInstallTasks.Select(t => t.Name));
                Assert.Equal(InstallTaskState.DeviceNotReady, app.Service.AppInstallTasks[0].Status);
                Assert.Equal(InstallTaskState.Paused, app.Service.AppInstallTasks[1].Status);
                Assert.Equal(received, app.Service.AppInstallTasks[1].ReceivedBytes);
                Assert.Equal(3000000UL, app.Service.AppInstallTasks[1].TotalBytes);
            }

            // With a phone connected at start, the finished task comes back as DownloadCompleted,
            // still at 80 percent.
            using (var app = new AppHost(folder, AppHost.Phone()))
            {
                Assert.Equal(InstallTaskState.DownloadCompleted, app.Service.AppInstallTasks[0].Status);
                Assert.Equal(80, app.Service.AppInstallTasks[0].Progress);
            }
        }

        [Fact]
        public void MessagesAreLoggedAndFeedbackIsSent()
        {
            // The log lives in the app's settings directory rather than the test's folder, so this
            // test's lines are found by a marker unique to this run.
            var logFile = Path.Combine(WindowsPhonePCApp.SettingHelper.SettingsDirectoryForApplication(true), FileLogger.LogFileName);
            var marker = Guid.NewGuid().ToString();
            using (var app = new AppHost())
            {
                var feedback = Dependency.Resolve<FeedbackViewModel>();
                feedback.Contact = "nobody@example.com";
                // Feedback is submitted once before Feedback is set and again after, so only the
                // second submission can carry the marker.
                feedback.SubmitFeedBack.Execute(null);
                feedback.Feedback = "feedback " + marker;
                feedback.SubmitFeedBack.Execute(null);
                app.Log.Info("info {0}", marker);
                app.Log.Error(new InvalidOperationException("error " + marker));
                // The wait ends once exactly two marked lines exist: the Info line and the Error
                // line.
                AppHost.WaitFor(() => File.Exists(logFile) && File.ReadAllLines(logFile).Count(l => l.Contains(marker)) == 2);
            }

            var lines = File.ReadAllLines(logFile).Where(l => l.Contains(marker)).ToList();
            Assert.Contains(lines, l => l.Contains("Info info " + marker));
            Assert.Contains(lines, l => l.Contains("Error System.InvalidOperationException: error " + marker));
            // An error raises a crash telemetry event with the exception message; it is polled
            // because it may arrive after the log line.
            AppHost.WaitFor(() => Telemetry.Seen("Event.Crash", "error " + marker));
            Assert.True(Telemetry.Seen("Event.SubmitFeedback", "nobody@example.com", "feedback " + marker));
            // Info messages reach the log file but not telemetry.
            Assert.False(Telemetry.Seen("info " + marker));
        }

        /// <summary>
        /// Unsubscribes itself before pausing, so each task is paused at most once, and the
        /// Downloading check skips ReceivedBytes changes raised in other states. The service is
        /// resolved from the container, which the singleton registration makes the same one the
        /// host uses.
        /// </summary>
        private static void PauseOnFirstBytes(object sender, PropertyChangedEventArgs e)
        {
            var task = (AppInstallTask)sender;
            if (e.PropertyName == "ReceivedBytes" && task.ReceivedBytes > 0 && task.Status == InstallTaskState.Downloading)
            {
                task.PropertyChanged -= PauseOnFirstBytes;
                Dependency.Resolve<IAppInstallService>().PauseSingleTask(task);
            }
        }
    }
}
