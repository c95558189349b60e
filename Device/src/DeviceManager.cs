/*
 * Keeps a single, process-wide list of connected devices in step with the hardware and reports
 * each change as an event. CreateInstance builds the one manager on a dedicated MTA thread, and
 * Startup starts the connection listener and runs a first enumeration. Each listener event queues
 * a full re-enumeration on the AsyncQueue; it diffs the native device list against Devices, then
 * raises Removed, Added and enumeration start and end events. Devices that are locked at arrival
 * are watched until they unlock and then reported as StateChange. Shutdown and Dispose stop the
 * listener, shut down every known device on the queue and then stop the queue itself.
 */
using AlrolixDeviceManagerLibrary;
using Shared;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Threading;

namespace Device
{
    public sealed class DeviceManager : IDeviceManager
    {
        private bool disposed = false;
        private readonly IDeviceEnumerationListener DeviceEnumerationListener;

        /// <summary>
        /// Holds the single instance that CreateInstance returns, guarded by singletonLock.
        /// </summary>
        private static IDeviceManager manager = null;
        private static object singletonLock = new object();

        public static IDeviceManager CreateInstance()
        {
            // Create the device manager in its own MTA thread since it's only purpose is to receive event messages.
            lock (singletonLock)
            {
                // If construction throws, manager stays null, so a later call builds it again.
                if (manager == null)
                {
                    // Make sure all the dependencies are registered (once) before we use the Dependency class
                    // to resolve objects
                    RegisterDependencies();

                    ExceptionDispatchInfo error = null;
                    // Construction happens on this thread, and its exception is captured rather
                    // than lost with the thread.
                    Thread managerThread = new Thread(new ThreadStart(() =>
                    {
                        IDeviceEnumerationListener listener = new DeviceEnumerationListener();
                        try
                        {
                            manager = new DeviceManager(listener);
                        }
                        catch (Exception ex)
                        {
                            // we need to dispose our listener ourselves since the device manager will not do it
                            listener.Dispose();
                            error = ExceptionDispatchInfo.Capture(ex);
                        }
                    }));

                    // The apartment must be set before Start, or the thread runs with the default
                    // apartment.
                    managerThread.SetApartmentState(ApartmentState.MTA);
                    managerThread.Start();
                    // Join makes the call synchronous, so manager or error is set once Join
                    // returns.
                    managerThread.Join();
                    if (error != null)
                    {
                        // Rethrows on the calling thread and keeps the original stack trace.
                        error.Throw();
                    }
                }
            }

            return manager;
        }

        private static void RegisterDependencies()
        {
            // Register for our own dependencies
            Dependency.RegisterType<IPortableDeviceValuesFactory, PortableDeviceValuesFactory>(false);
            Dependency.RegisterType<IFileSystemHelper, FileSystemHelper>(false);
            // CreateDevice resolves IDevice through this mapping.
            Dependency.RegisterType<IDevice, Device>(false);
        }

        public DeviceManager(IDeviceEnumerationListener listener)
        {
            if (listener == null)
            {
                throw new ArgumentNullException("listener");
            }

            // The queue is created before the listener is subscribed, because the handler queues
            // work on it.
            AsyncQueue = new AsyncQueue("DeviceManager AsyncQueue");

            deviceManagerFactory = new AlrolixDeviceManagerFactory();
            IDeviceManagerStatics = deviceManagerFactory as IMtpDeviceManagerStatics;
            DeviceManagerObj = IDeviceManagerStatics.CurrentInstance;
            this.DeviceEnumerationListener = listener;
            // Every listener event leads to a full re-enumeration; the event arguments are not
            // read.
            this.DeviceEnumerationListener.EventArrived += this.OnConnectedDevicesChanged;

            Devices = new List<IDevice>();
        }

        // These cannot go in the constructor since there is no way to detect virtual method calls in
        // derived classes.
        public void Startup(IntPtr hwnd)
        {
            // Starts listening with the given window handle and then enumerates once, so devices
            // that are already connected are reported without waiting for a change event.
            this.DeviceEnumerationListener.Start(hwnd);
            EnumerateDevicesAsync();
        }

        #region Device Connect and Disconnect Handling

        private void OnConnectedDevicesChanged(object sender, System.Management.EventArrivedEventArgs e)
        {
            EnumerateDevicesAsync();
        }

        private void EnumerateDevicesAsync()
        {
            // Device enumeration involves naming our devices which might require
            // us to ask them questions.  Send it to the AsyncQueue to avoid possible
            // long delays.
            AsyncQueue.QueueWork(w =>
            {
                NotifyDeviceEnumerationStarted();

                List<IDevice> newDevices = new List<IDevice>();
                // Starts as every known device keyed by DeviceID; each device still present is
                // taken out, so what remains has disconnected. DeviceIDs in Devices must be
                // unique, because ToDictionary throws on a duplicate key. Example: Devices holds A
                // and B, and the native list returns B and C; B is taken out, C is created, and A
                // is left to be removed.
                Dictionary<string, IDevice> removedDevices = this.Devices.ToDictionary(d => d.DeviceID);
                IDevice device;
                ResultCode result = ResultCode.Success;

                uint count = this.DeviceManagerObj.EnumerateDevices();
                for (uint i = 0; i < count; i++)
                {
                    IDeviceEndpoint deviceEndpoint;
                    string deviceId;
                    result = (ResultCode)this.DeviceManagerObj.GetEnumeratedDevice(i, out deviceId, out deviceEndpoint);
                    // A device whose lookup fails is skipped, so a known device with a failed
                    // lookup stays in removedDevices and is reported as removed.
                    if (result == ResultCode.Success)
                    {
                        if (removedDevices.Keys.Contains(deviceId))
                        {
                            device = removedDevices[deviceId];
                            removedDevices.Remove(deviceId);
                        }
                        else
                        {
                            try
                            {
                                // A device whose creation throws is not added and is not reported.
                                device = CreateDevice(deviceEndpoint);
                                newDevices.Add(device);
                            }
                            catch (Exception)
                            {
                                // Continue processing, just ignore the bad device
                            }
                        }
                    }
                }

                // We need to do this to avoid changing the collection while a client is enumerating
                removedDevices.Values.ToList().ForEach(d => Devices.Remove(d));
                Devices.Where(d => string.IsNullOrEmpty(d.DeviceID)).ToList().ForEach(d => NotifyDeviceRemoved(d));

                // The devices not enumerated are disconnected devices.
                foreach (IDevice d in removedDevices.Values)
                {
                    // Removal is raised before Shutdown, while handlers can still use the device.
                    NotifyDeviceRemoved(d);
                    d.Shutdown();
                }

                // Notify everyone that there are new devices and save them off
                foreach (IDevice d in newDevices)
                {
                    // ignore unhealthy devices
                    if (d.State != DeviceState.Unhealthy)
                    {
                        Devices.Add(d);

                        if (d.State == DeviceState.DeviceLocked)
                        {
                            // We need to listen for this event otherwise we might miss
                            // the device if it is unlocked because things were slow
                            d.DeviceUnlockedEvent += OnDeviceUnlocked;
                            d.NotifyWhenUnlockedAsync();
                        }

                        // Locked devices are reported as Added too, and their unlock arrives later
                        // as a StateChange.
                        NotifyDeviceArrived(d);
                    }
                }

                // Raised after all Added and Removed events for this pass.
                NotifyDeviceEnumerationEnded();
            }, this, "BuildDeviceList");
        }

        /// <summary>
        /// The endpoint is registered as the current IDeviceEndpoint instance just before IDevice
        /// is resolved, so the two calls must stay in this order.
        /// </summary>
        private static IDevice CreateDevice(IDeviceEndpoint deviceEndpoint)
        {
            Dependency.ReregisterInstance<IDeviceEndpoint>(deviceEndpoint);
            return Dependency.Resolve<IDevice>();
        }

        void OnDeviceUnlocked(object sender, EventArgs e)
        {
            IDevice device = sender as IDevice;

            if (device != null)
            {
                // Unsubscribes so each lock wait produces only one StateChange event.
                device.DeviceUnlockedEvent -= OnDeviceUnlocked;
                NotifyDeviceStateChanged(device);
            }
        }

        #endregion Device Connect and Disconnect Handling

        #region IDisposable Support
        public void Dispose()
        {
            Dispose(true);

            if (deviceManagerFactory != null)
            {
                // The COM factory is released after Dispose(true) has finished, since Shutdown
                // still uses IDeviceManagerStatics.
                Marshal.ReleaseComObject(deviceManagerFactory);
            }
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    Shutdown();
                    this.DeviceEnumerationListener.EventArrived -= this.OnConnectedDevicesChanged;
                    this.DeviceEnumerationListener.Dispose();
                }
            }

            // Set on both paths, so later Dispose calls do nothing.
            disposed = true;
        }
        #endregion IDisposable Support

        public void Shutdown()
        {
            // Stops the listener first so no new enumeration is queued during shutdown.
            DeviceEnumerationListener.Stop();

            // Device cleanup runs as queued work, and WaitForComplete blocks until it finishes, so
            // the queue is only shut down afterwards.
            AsyncQueue.QueueWork(w =>
            {
                // Shutdown any devices we knew about.
                foreach (IDevice device in Devices)
                {
                    device.Shutdown();
                }

                Devices.Clear();
                // Called after the devices are shut down and the list is cleared, as the last step
                // of the cleanup.
                IDeviceManagerStatics.CleanupSingletonInstance();
            }, this, "Device Shutdown").WaitForComplete(-1);

            AsyncQueue.Shutdown();
        }

        /// <summary>
        /// Changed only inside queued work, by enumeration and shutdown.
        /// </summary>
        public List<IDevice> Devices { get; private set; }

        private AlrolixDeviceManagerLibrary.AlrolixDeviceManagerFactory deviceManagerFactory { get; set; }
        private IMtpDeviceManager DeviceManagerObj { get; set; }
        private Shared.AsyncQueue AsyncQueue { get; set; }
        private IMtpDeviceManagerStatics IDeviceManagerStatics { get; set; }

        #region Device Manager Events

        public event EventHandler<DeviceChangedEventArgs> DeviceListChanged;
        public event EventHandler<EventArgs> DeviceEnumerationStarted;
        public event EventHandler<EventArgs> DeviceEnumerationEnded;

        /// <summary>
        /// Each notifier does nothing when no handler is attached; during enumeration these events
        /// are raised from within the queued work.
        /// </summary>
        private void NotifyDeviceArrived(IDevice device)
        {
            if (DeviceListChanged != null)
            {
                DeviceListChanged(this, new DeviceChangedEventArgs() { ChangeType = DeviceChangeType.Added, Device = device });
            }
        }

        private void NotifyDeviceRemoved(IDevice device)
        {
            if (DeviceListChanged != null)
            {
                DeviceListChanged(this, new DeviceChangedEventArgs() { ChangeType = DeviceChangeType.Removed, Device = device });
            }
        }

        private void NotifyDeviceStateChanged(IDevice device)
        {
            if (DeviceListChanged != null)
            {
                DeviceListChanged(this, new DeviceChangedEventArgs() { ChangeType = DeviceChangeType.StateChange, Device = device });
            }
        }

        private void NotifyDeviceEnumerationStarted()
        {
            if (DeviceEnumerationStarted != null)
            {
                DeviceEnumerationStarted(this, new EventArgs());
            }
        }

        private void NotifyDeviceEnumerationEnded()
        {
            if (DeviceEnumerationEnded != null)
            {
                DeviceEnumerationEnded(this, new EventArgs());
            }
        }

        #endregion Device Manager Events
    }
}
