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
            Messenger.Default.Send( "2E7DFA46-E981-4EC9-A497-FF6E1A0C44A4" );
        }
    }
}
