/*
 * Turns navigation bar clicks into messages: each handler sends one Messages value through
 * Messenger.Default and does nothing else, leaving navigation and script execution to whatever
 * receives them.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using WindowsPhonePCApp.Framework;

namespace WindowsPhonePCApp.Views
{
    public partial class NavigationBarView : UserControl
    {
        public NavigationBarView()
        {
            InitializeComponent();
        }

        private void GoHome(object sender, RoutedEventArgs e)
        {
            Messenger.Default.Send(Messages.NavigationGoHome);
        }

        private void GoBack(object sender, RoutedEventArgs e)
        {
            Messenger.Default.Send(Messages.NavigationGoBack);
        }

        private void GoForwards(object sender, RoutedEventArgs e)
        {
            Messenger.Default.Send(Messages.NavigationGoForward);
        }

        private void Refresh(object sender, RoutedEventArgs e)
        {
            Messenger.Default.Send(Messages.NavigationRefresh);
        }

        private void RunScript(object sender, RoutedEventArgs e)
        {
            // Same message as pressing Return in the script box, so both paths run the debug
            // script the same way.
            Messenger.Default.Send(Messages.RunDebugScript);
        }

        private void ScriptTextBox_OnKeyUp(object sender, KeyEventArgs e)
        {
            // Checking on KeyUp means a held Return key sends the message once, on release.
            if (e.Key == Key.Return)
            {
                Messenger.Default.Send(Messages.RunDebugScript);
            }
        }
    }
}
