using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading;
using Device;
using Shared;
using WindowsPhonePCApp.Services;
using WindowsPhonePCApp.Utility;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The program's services registered in the container as App.OnStartup does (the WPF ones aside), over an app folder of the test's own.
    /// </summary>
    public sealed class AppHost : IDisposable
    {
        static AppHost()
        {
            // Raises the pool's minimum so the many blocking workers that downloads, queues and
            // waits need start at once, rather than being added a few at a time.
            ThreadPool.SetMinThreads(64, 64);
            // the installer makes the program's data folder
            Directory.CreateDirectory(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Microsoft", "WPAssist", "Apps"));
        }

        public AppHost(string folder = null, IDevice phone = null)
        {
            // Each host gets a fresh folder unless given one, so tests share no packages or task
            // list. Passing an earlier host's folder reopens the list it saved.
            Folder = folder ?? Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "wpassist-apps-" + Guid.NewGuid())).FullName;
            Log = new LogService();
            Dependency.RegisterType<IAppInstallService, AppInstallService>(true);
            Dependency.RegisterType<ISettingService, SettingService>(true);
            Dependency.RegisterType<IAppStoreService, AppStoreService>(true);
            Dependency.RegisterType<IAppRepositoryService, AppRepositoryService>(true);
            Dependency.RegisterType<IDeviceService, DeviceService>(true);
            Dependency.RegisterType<IAppDownloadService, AppDownloadService>(true);
            Dependency.RegisterType<IViewService, ViewService>(true);
            Dependency.RegisterType<ISerializationService, SerializationService>(true);
            Dependency.RegisterInstance<ILogService>(Log);
            Dependency.Resolve<ISettingService>().SetAppDefaultFolder(Folder);
            Log.Start();
            if (phone != null)
            {
                // The phone is connected before the install service is resolved, so tasks loaded
                // from a saved list find it already there (see TheListIsKeptAcrossRuns).
                Connect(phone);
            }

            Service = Dependency.Resolve<IAppInstallService>();
        }

        public string Folder { get; private set; }

        public LogService Log { get; private set; }

        public IAppInstallService Service { get; private set; }

        public IDeviceService Devices { get { return Dependency.Resolve<IDeviceService>(); } }

        /// <summary>
        /// A phone of the stand-in library, found by the program's DeviceManager.
        /// </summary>
        public static IDevice Phone(string firmware = "8.10.14219.341")
        {
            // NewRoot repoints the library at an empty root, so phones from earlier calls are not
            // enumerated here and exactly one Added change is expected.
            Phones.Add(Phones.NewRoot(), "P" + Guid.NewGuid().ToString("N").Substring(0, 8), firmware);
            return Phones.Enumerate(DeviceManager.CreateInstance()).Single(c => c.ChangeType == DeviceChangeType.Added).Device;
        }

        /// <summary>
        /// What the phone status view model does when a phone arrives.
        /// </summary>
        public void Connect(IDevice phone)
        {
            Devices.Device = phone;
            Devices.PhoneOSVersion = DeviceOsVersion.CreateInstance(phone.FirmwareVersion);
            Devices.SetDeviceState(phone.State);
        }

        /// <summary>
        /// Adds an app to the stand-in store's catalog, and returns its link as the store page gives it.
        /// </summary>
        public static string StoreLink(string name, int size, string os = "8.0;8.1", string version = "1.0.0.0")
        {
            var guid = Guid.NewGuid().ToString();
            StoreServer.AddApp(guid, name, version, os, Package(size));
            var page = new WebClient().DownloadString("http://www.windowsphone.com/en-us/store");
            // Takes the quoted argument of the page's AddInstallTasks call whose path holds this
            // app's guid. With no match it gives an empty string.
            return Regex.Match(page, @"AddInstallTasks\('([^']*/" + guid + @"/[^']*)'").Groups[1].Value;
        }

        public static byte[] Package(int size)
        {
            var bytes = new byte[size];
            // Seeded with the size, so Package(n) gives the same bytes on every call and a
            // download can be compared with a fresh copy.
            new Random(size).NextBytes(bytes);
            return bytes;
        }

        public static void WaitFor(Func<bool> condition)
        {
            // Polls up to 300 times at 100 ms (about 30 seconds). The last check runs outside the
            // loop so a condition still false fails the test.
            for (var i = 0; i < 300 && !condition(); i++)
            {
                Thread.Sleep(100);
            }

            Assert.True(condition());
        }

        public void Dispose()
        {
            Service.Close();
            Log.Shutdown();
        }
    }
}
