/*
 * Keeps the phone status view in step with whichever phone the device manager reports. Once the
 * main window sends WindowReady, the device manager is started with that window's handle. Its
 * DeviceListChanged events then drive UpdateConnectedDevice, which picks the first listed device
 * and fills in state, image, battery, memory and OS version, or resets them all when no device is
 * present. Property changes on the chosen device refresh battery and memory. The state, device and
 * OS version are also pushed to the device service through the property setters.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using Device;
using WindowsPhonePCApp.Framework;
using WindowsPhonePCApp.Services;
using WindowsPhonePCApp.Utility;
using PropertyChangedEventArgs = System.ComponentModel.PropertyChangedEventArgs;

namespace WindowsPhonePCApp.ViewModels
{
	/// <summary>
	/// Provides phone status view's DateContext.
	/// </summary>
	public partial class PhoneStatusViewModel : ViewModel
    {
        /// <summary>
        /// Shared by every instance. It is shown before a device picture is found, and it also acts
        /// as a marker: EnsureImageIsLoaded only loads a device picture while Image is null or this
        /// same object.
        /// </summary>
        static BitmapImage defaultImage = new BitmapImage(new Uri("pack://application:,,,/resources/images/CastorLogo.png"));
        /// <summary>
        /// Name of the device picture looked for inside the per-model settings directory; if the
        /// file is absent, the device is asked to write its images into that directory.
        /// </summary>
        public const string PhoneImageFileName = "DeviceImage_200.png";

        private readonly ILogService logService;
        private readonly IDeviceManager deviceManager;
        private readonly IDeviceService deviceService;
        private IDevice device;
        private string batteryLevel;
        private string phoneOSVersion;
        private BitmapImage image;
        /// <summary>
        /// Percentage of phone storage in use, worked out in UpdateMemoryLevel with integer
        /// arithmetic; it stays 0 when the total size is 0 or no device is present.
        /// </summary>
        private int usedMemoryLevel;
        private ulong totalPhonememory;
        private ulong freePhonememory;
        private bool deviceConnected;
        private DeviceState state;

        #region Constructor
        /// <summary>
        /// Initializes a new instance of PhoneStatusViewModel.
        /// </summary>
        /// <param name="deviceManager">The device manager (from Device.dll)</param>
        /// <param name="deviceService">Device service.</param>
        /// <param name="logService">Logging service.</param>
        public PhoneStatusViewModel( IDeviceManager deviceManager, IDeviceService deviceService, ILogService logService )
        {
            // All three services are required; each check rejects a null argument before anything
            // is stored or subscribed.
            Argument.Check<IDeviceManager>( () => deviceManager ).IsNotNull();
            Argument.Check<IDeviceService>( () => deviceService ).IsNotNull();
            Argument.Check<ILogService>( () => logService ).IsNotNull();

            // Store input
            this.deviceManager = deviceManager;
            this.logService = logService;
            this.deviceService = deviceService;

            // Initialize
            device = null;
            // Set through the property so the view gets a change notification and shows the
            // default picture before any phone is found.
            Image = defaultImage;

            // Every string message sent through the messenger reaches OnWindowReady, which acts
            // only on the WindowReady message.
            Messenger.Default.Register<string>( OnWindowReady );

            // subscribe to events to keep track of when user plugs & unplugs phone
            this.deviceManager.DeviceEnumerationStarted += ( sender, e ) => OnDeviceEnumerationStarted();
            this.deviceManager.DeviceEnumerationEnded += ( sender, e ) => OnDeviceEnumerationEnded();
            // Plug and unplug notifications arrive here; the enumeration start and end handlers do
            // nothing.
            this.deviceManager.DeviceListChanged += OnDeviceListChanged;
        }
        private void OnWindowReady( string message )
        {
            if ( Messages.WindowReady == message )
            {
                // Startup waits until the main window is loaded because it needs that window's
                // native handle, which WindowInteropHelper reports as zero until the window has
                // been created.
                deviceManager.Startup( new WindowInteropHelper( Application.Current.MainWindow ).Handle );
            }
        }

        #endregion

        #region Service Event Handlers

        private void OnDeviceEnumerationEnded()
        {
            // not used
        }

        private void OnDeviceEnumerationStarted()
        {
            // not used
        }

        /// <summary>
        /// Updates the connected phone when a device is plugged, unplugged or
        /// changed.  This method handles the Device.DeviceManager's
        /// DeviceListChanged event.
        /// </summary>
        /// <param name="Sender">Reference to sender.</param>
        private void OnDeviceListChanged( object Sender, DeviceChangedEventArgs e )
        {
            // Any other change type is ignored.
            switch ( e.ChangeType )
            {
                // Arrival and removal take the same path: the selection is rebuilt from the
                // manager's current list, since either event may change which device is first or
                // whether the tracked one is still present.
                case DeviceChangeType.Arrived:
                    // a device got connected
                    UpdateConnectedDevice();
                    break;

                case DeviceChangeType.Left:
                    // a device got disconnected
                    UpdateConnectedDevice();
                    break;

                case DeviceChangeType.ContentChanged:
                    // Reference comparison with the tracked device; content changes on any other
                    // attached device are ignored.
                    if ( e.Device == Device )
                    {
                        // The State setter also forwards the new state to the device service
                        // before notifying the view.
                        State = Device.State;

                        // is the device in a valid state?
                        if ( State == DeviceState.Ready || State == DeviceState.Enumerated )
                        {
                            // Only Ready and Enumerated count as connected, and only in those
                            // states is the device picture loaded if it is still the default.
                            EnsureImageIsLoaded();
                            DeviceConnected = true;
                        }
                        else
                        {
                            // Any other state, such as Created, marks the phone as not connected
                            // but keeps it selected.
                            DeviceConnected = false;
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Gets the currently connected phone and updates the view.  Invoked
        /// whenever a phone is plugged or unplugged.
        /// </summary>
        private void UpdateConnectedDevice()
        {
            // enumerate all devices
            var devices = new List<IDevice>( deviceManager.Devices );

            // if at least one device was found, pick the first one and update the UI
            if ( devices.Count > 0 )
            {
                // The tracked device is kept while it is still in the list, so plugging in a
                // second phone changes nothing. A new device is chosen only when none is tracked
                // or the tracked one has gone. Example: with A tracked, the list [B, A] keeps A,
                // while the list [B] switches to B.
                if ( Device == null || !devices.Contains( Device ) )
                {
                    // The Device setter moves the PropertyChanged subscription from the old device
                    // to this one and hands the device to the device service.
                    Device = devices[ 0 ];
                    // Resetting to the default picture makes EnsureImageIsLoaded fetch the new
                    // device's picture instead of keeping the previous device's one.
                    Image = defaultImage;

                    State = Device.State;

                    // is the device in a valid state?
                    if ( State == DeviceState.Ready || State == DeviceState.Enumerated )
                    {
                        EnsureImageIsLoaded();
                        UpdateBatteryLevel();
                        UpdateMemoryLevel();
                        DeviceConnected = true;
                    }
                    else
                    {
                        DeviceConnected = false;
                    }

                    // Set last. When the firmware string is not empty, the setter also gives the
                    // device service a parsed version.
                    PhoneOSVersion = Device.FirmwareVersion;
                }
            }
            else
            {
                // Clearing Device first unsubscribes from the old device and sends the helpers
                // below down their no-device branches: default picture, empty battery text and
                // zero memory.
                Device = null;
                State = DeviceState.Created;
                PhoneOSVersion = null;
                EnsureImageIsLoaded();
                UpdateBatteryLevel();
                UpdateMemoryLevel();
                DeviceConnected = false;
            }
        }
        /// <summary>
        /// Updates the UI when a device property changes.
        /// </summary>
        private void OnDevicePropertyChanged( object sender, PropertyChangedEventArgs e )
        {
            // Changes are matched by property name string; any other device property change is
            // ignored.
            switch ( e.PropertyName )
            {
                case "BatteryLevel":
                    UpdateBatteryLevel();
                    break;
                case "StorageDevices":
                    UpdateMemoryLevel();
                    break;
            }
        }

        #endregion

        #region Helper Methods

        /// <summary>
        /// Finds a picture for the current device. With no device it ends on the default picture.
        /// Otherwise, while the image is still null or the default, it looks in the per-model
        /// settings directory, asks the device to write its images there if the file is missing,
        /// and then loads the file. Any load error is logged and the default picture is used.
        /// </summary>
        private void EnsureImageIsLoaded()
        {
            if ( device == null )
            {
                Image = null;
            }
            else
            {
                if ( ( Image == null ) || ( Image == defaultImage ) )
                {
                    if ( !string.IsNullOrEmpty( device.ManufacturerModelID ) )
                    {
                        // The directory is keyed only by the manufacturer model ID, so phones of
                        // the same model use the same picture file.
                        string deviceImageDirectory = SettingHelper.GetSettingsDirectoryForDevice( device.ManufacturerModelID, true );
                        string deviceImageFileName = Path.Combine( deviceImageDirectory, PhoneImageFileName );

                        if ( !File.Exists( deviceImageFileName ) )
                        {
                            device.LoadDeviceImagesToDirectory( deviceImageDirectory );
                        }

                        // Checked again because LoadDeviceImagesToDirectory may not have produced
                        // the file.
                        if ( File.Exists( deviceImageFileName ) )
                        {
                            try
                            {
                                BitmapImage image = new BitmapImage();
                                image.BeginInit();
                                // OnLoad reads the whole file during EndInit, so the bitmap does
                                // not keep the file open afterwards.
                                image.CacheOption = BitmapCacheOption.OnLoad;
                                image.UriSource = new Uri( deviceImageFileName, UriKind.Absolute );
                                image.EndInit();
                                // Freezing makes the bitmap read-only, so it can be used from
                                // threads other than the one that created it.
                                image.Freeze();

                                Image = image;
                            }
                            catch ( Exception ex )
                            {
                                logService.Error( ex );
                            }
                        }
                    }
                }
            }

            // no image was set, or failed to set the image, set the default image
            if ( Image == null )
            {
                Image = defaultImage;
            }
        }

        private void UpdateBatteryLevel()
        {
            if ( device != null )
            {
                // A battery level of 0 is shown as empty text rather than as 0 %.
                if ( device.BatteryLevel == 0 )
                {
                    BatteryLevel = "";
                }
                else
                {
                    // The level is a percentage, so it is scaled to a fraction for the P0 format:
                    // 85 becomes 0.85, which is shown as "85%" in en-US.
                    BatteryLevel = String.Format( CultureInfo.CurrentUICulture, "{0:P0}", device.BatteryLevel / 100f );
                }
            }
            else
            {
                BatteryLevel = "";
            }
        }

        private void UpdateMemoryLevel()
        {
            if ( device != null )
            {
                // Both values come from the storage entry keyed "Phone". Example of the used
                // level: total 32,000,000,000 and free 8,000,000,000 give (24,000,000,000 * 100) /
                // 32,000,000,000 = 75. Multiplying before dividing keeps the integer division from
                // rounding down to 0.
                TotalPhonememory = device.StorageDevices[ "Phone" ].TotalBytes;
                FreePhonememory = device.StorageDevices[ "Phone" ].FreeBytes;
                //Note - TotalPhonememory and FreePhonememory are in bytes, not K.
                usedMemoryLevel = TotalPhonememory > 0 ? ( int )( ( ( TotalPhonememory - FreePhonememory ) * 100 )/TotalPhonememory) : 0;
            }
            else
            {
                TotalPhonememory = 0;
                FreePhonememory = 0;
                usedMemoryLevel = 0;
            }
        }
        #endregion
    }
}
