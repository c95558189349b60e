/*
 * Main window that sets its icon from the bundled logo image and, once loaded, sends the
 * WindowReady message. PhoneStatusViewModel waits for that message before starting the device
 * manager with this window's handle.
 */
using System.Windows;
using System.Windows.Media.Imaging;
using WindowsPhonePCApp.Framework;

namespace WindowsPhonePCApp.Views
{
    /// <summary>
    /// Main application window that hosts other views.
    /// </summary>
    public partial class MainWindowView : ThemedWindow
    {
        public MainWindowView()
        {
            InitializeComponent();
            this.Icon = BitmapFrame.Create(new System.Uri(@"pack://application:,,,/resources/images/CastorLogo.png"));
            Loaded += OnLoaded;
        }

        private void OnLoaded( object sender, RoutedEventArgs routedEventArgs )
        {
            Messenger.Default.Send( Messages.WindowReady );
        }
    }
}
