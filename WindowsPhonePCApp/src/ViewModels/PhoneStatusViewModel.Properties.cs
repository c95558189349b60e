using System.Windows.Media.Imaging;
using Device;
using WindowsPhonePCApp.Utility;

namespace WindowsPhonePCApp.ViewModels
{
    public partial class PhoneStatusViewModel
    {
        #region Bindable Public Properties

        #region DeviceId (string)

        /// <summary>
        /// Real time text.
        /// </summary>
        public string DeviceId
        {
            get
            {
                return ( device != null ) ? device.WinMoDeviceId : null;
            }
        }

        #endregion

        #region BatteryLevel (string)

        /// <summary>
        /// Real time text.
        /// </summary>
        public string BatteryLevel
        {
            get
            {
                return this.batteryLevel;
            }

            set
            {
                // There is no equality check, so every assignment raises a notification, even with
                // the same text.
                this.batteryLevel = value;
                NotifyPropertyChanged( () => BatteryLevel );
            }
        }

        #endregion

        #region PhoneOSVersion (string)

        /// <summary>
        /// PhoneOSVersion text.
        /// </summary>
        public string PhoneOSVersion
        {
            get
            {
                return this.phoneOSVersion;
            }

            set
            {
                this.phoneOSVersion = value;
                NotifyPropertyChanged( () => PhoneOSVersion );
                // The text is stored and announced first. Only a non-empty version is parsed and
                // passed to the device service, so clearing it leaves the service's last version
                // in place.
                if ( false == string.IsNullOrEmpty( this.phoneOSVersion ) )
                {
                    deviceService.PhoneOSVersion = DeviceOsVersion.CreateInstance( this.phoneOSVersion );
                }
            }
        }

        #endregion

        #region ManufacturerModelId (string)

        /// <summary>
        /// Real time text.
        /// </summary>
        public string ManufacturerModelId
        {
            get
            {
                // There is no setter. The view learns of a new value only through the notification
                // raised by the Device setter.
                return ( device != null ) ? device.ManufacturerModelID : "Phone Not Found";
            }
        }

        #endregion

        #region Image (String)

        /// <summary>
        /// Phone Image.
        /// </summary>
        public BitmapImage Image
        {
            get
            {
                return this.image;
            }

            set
            {
                this.image = value;
                NotifyPropertyChanged( () => Image );
            }
        }

        #endregion

        #region Device (IDevice)

        /// <summary>
        /// Currently selected device.
        /// </summary>
        /// <remarks>We do not want any code to bind, or observe changes, to this
        /// property. We provide this as a public property becuase some adapters
        /// require us to provide this.</remarks>
        public IDevice Device
        {
            get
            {
                return this.device;
            }

            set
            {
                // Unhook the outgoing device before replacing it so its property changes stop
                // reaching this view model. The new device is hooked afterwards, and null leaves
                // nothing hooked.
                if ( this.device != null )
                {
                    this.device.PropertyChanged -= OnDevicePropertyChanged;
                }
                this.device = value;
                if ( this.device != null )
                {
                    this.device.PropertyChanged += OnDevicePropertyChanged;
                }
                NotifyPropertyChanged( () => ManufacturerModelId );
                // The device service always gets the same device as this view model, including
                // null.
                deviceService.Device = device;
            }
        }

        #endregion

        #region Property TotalPhonememory
        /// <summary>
        /// Gets the total size of the non-volatile memory of the device phone.
        /// </summary>
        public ulong TotalPhonememory
        {
            get
            {
                return totalPhonememory;
            }
            set
            {
                // The value is in bytes, read from the device's "Phone" storage, or 0 without a
                // device.
                totalPhonememory = value;
                NotifyPropertyChanged( () => TotalPhonememory );
            }
        }
        #endregion

        #region Property FreePhonememory
        /// <summary>
        /// Gets the total size of the free space of the non-volatile memory of the device phone.
        /// </summary>
        public ulong FreePhonememory
        {
            get
            {
                return freePhonememory;
            }
            set
            {
                freePhonememory = value;
                NotifyPropertyChanged( () => FreePhonememory );
            }
        }
        #endregion

        #region Property DeviceConnected

        /// <summary>
        /// Gets or sets whether a device is connected.
        /// </summary>
        public bool DeviceConnected
        {
            get
            {
                return deviceConnected;
            }
            set
            {
                deviceConnected = value;
                NotifyPropertyChanged( () => DeviceConnected );
            }
        }

        #endregion Property DeviceConnected

        #region Property State
        /// <summary>
        /// Gets the state of the device.
        /// </summary>
        public DeviceState State
        {
            get
            {
                return state;
            }
            // Only this class changes the state. Each change is passed to the device service
            // before the view is notified.
            private set
            {
                state = value;
                deviceService.SetDeviceState( state );
                NotifyPropertyChanged( () => State );
            }
        }
        #endregion

        #endregion
    }
}
