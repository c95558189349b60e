// Stand-in for the phone's MTP device-manager COM library (AlrolixDeviceManagerLibrary): only the
// members that Device.DeviceManager and Device.Device call. Phones are folders: the folder that the
// environment variable ALROLIX_DEVICES names holds one subfolder a connected phone, named by its device id:
//   properties.txt       key=value lines: WinMoDeviceId, ManufacturerModelID, FirmwareVersion,
//                        BatteryLevel (percent), Storage.<name>=<capacity in bytes> (e.g. Storage.Phone)
//   storage/<name>/      what that storage holds: free bytes are its capacity less the size of these files
//   DeviceImage_200.png  the phone's image
//   locked               present while the phone is locked: its properties can be read, not its storage or image
namespace AlrolixDeviceManagerLibrary
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Runtime.InteropServices;

    public interface IMtpDeviceManagerStatics
    {
        IMtpDeviceManager CurrentInstance { get; }

        void CleanupSingletonInstance();
    }

    public interface IMtpDeviceManager
    {
        uint EnumerateDevices();

        int GetEnumeratedDevice(uint index, out string deviceId, out IDeviceEndpoint endpoint);
    }

    public interface IDeviceEndpoint
    {
        string DeviceId { get; }

        bool IsLocked { get; }

        string GetProperty(string name);

        void GetStorageCapacity(string storage, out ulong totalBytes, out ulong freeBytes);

        Stream CreateObject(string storage, IPortableDeviceValues objectProperties);

        Stream OpenDeviceImage();
    }

    public interface IPortableDeviceValues
    {
        void SetStringValue(string key, string value);

        void SetUnsignedLargeIntegerValue(string key, ulong value);

        string GetStringValue(string key);

        ulong GetUnsignedLargeIntegerValue(string key);
    }

    public static class PortableDeviceKeys
    {
        public const string ObjectName = "WPD_OBJECT_NAME";

        public const string ObjectSize = "WPD_OBJECT_SIZE";
    }

    public class PortableDeviceValues : IPortableDeviceValues
    {
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public void SetStringValue(string key, string value) { this.values[key] = value; }

        public void SetUnsignedLargeIntegerValue(string key, ulong value) { this.values[key] = value; }

        public string GetStringValue(string key) { return (string)this.values[key]; }

        public ulong GetUnsignedLargeIntegerValue(string key) { return (ulong)this.values[key]; }
    }

    public class AlrolixDeviceManagerFactory : IMtpDeviceManagerStatics
    {
        private static readonly object Sync = new object();
        private static MtpDeviceManager instance;

        public IMtpDeviceManager CurrentInstance
        {
            get
            {
                lock (Sync)
                {
                    return instance ?? (instance = new MtpDeviceManager());
                }
            }
        }

        public void CleanupSingletonInstance()
        {
            lock (Sync)
            {
                instance = null;
            }
        }
    }

    internal class MtpDeviceManager : IMtpDeviceManager
    {
        private const int ErrorNotFound = unchecked((int)0x80070490);
        private string[] enumerated = new string[0];

        public uint EnumerateDevices()
        {
            var root = Environment.GetEnvironmentVariable("ALROLIX_DEVICES");
            this.enumerated = string.IsNullOrEmpty(root) || !Directory.Exists(root)
                ? new string[0]
                : Directory.GetDirectories(root).OrderBy(d => d, StringComparer.Ordinal).ToArray();
            return (uint)this.enumerated.Length;
        }

        public int GetEnumeratedDevice(uint index, out string deviceId, out IDeviceEndpoint endpoint)
        {
            deviceId = null;
            endpoint = null;
            if (index >= this.enumerated.Length || !Directory.Exists(this.enumerated[index]))
            {
                return ErrorNotFound;
            }

            endpoint = new DeviceEndpoint(this.enumerated[index]);
            deviceId = endpoint.DeviceId;
            return 0;
        }
    }

    internal class DeviceEndpoint : IDeviceEndpoint
    {
        private const int ErrorDeviceLocked = unchecked((int)0x80040201);
        private const int ErrorDiskFull = unchecked((int)0x80070070);
        private readonly string folder;

        public DeviceEndpoint(string folder)
        {
            this.folder = folder;
        }

        public string DeviceId
        {
            get { return Path.GetFileName(this.folder); }
        }

        public bool IsLocked
        {
            get { return File.Exists(Path.Combine(this.folder, "locked")); }
        }

        public string GetProperty(string name)
        {
            string value;
            this.ReadProperties().TryGetValue(name, out value);
            return value;
        }

        public void GetStorageCapacity(string storage, out ulong totalBytes, out ulong freeBytes)
        {
            this.ThrowIfLocked();
            totalBytes = ulong.Parse(this.GetProperty("Storage." + storage) ?? "0");
            var folder = Directory.CreateDirectory(Path.Combine(this.folder, "storage", storage));
            var used = (ulong)folder.GetFiles("*", SearchOption.AllDirectories).Sum(f => f.Length);
            freeBytes = used < totalBytes ? totalBytes - used : 0;
        }

        public Stream CreateObject(string storage, IPortableDeviceValues objectProperties)
        {
            ulong totalBytes, freeBytes;
            this.GetStorageCapacity(storage, out totalBytes, out freeBytes);
            if (objectProperties.GetUnsignedLargeIntegerValue(PortableDeviceKeys.ObjectSize) > freeBytes)
            {
                throw new COMException("Not enough free space on the phone", ErrorDiskFull);
            }

            var name = Path.GetFileName(objectProperties.GetStringValue(PortableDeviceKeys.ObjectName));
            return File.Create(Path.Combine(this.folder, "storage", storage, name));
        }

        public Stream OpenDeviceImage()
        {
            this.ThrowIfLocked();
            return File.OpenRead(Path.Combine(this.folder, "DeviceImage_200.png"));
        }

        private void ThrowIfLocked()
        {
            if (this.IsLocked)
            {
                throw new COMException("The phone is locked", ErrorDeviceLocked);
            }
        }

        private Dictionary<string, string> ReadProperties()
        {
            return File.ReadAllLines(Path.Combine(this.folder, "properties.txt"))
                .Where(l => l.Contains("="))
                .Select(l => l.Split(new[] { '=' }, 2))
                .ToDictionary(p => p[0].Trim(), p => p[1].Trim());
        }
    }
}
