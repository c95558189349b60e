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
            Messenger.Default.Send("1006cd5f-a89d-4583-a4dd-a0413dd7945a");
        }

        private void GoBack(object sender, RoutedEventArgs e)
        {
            Messenger.Default.Send("856D996D-DAF4-4F4E-AFCE-F8936943E81A");
        }

        private void GoForwards(object sender, RoutedEventArgs e)
        {
            Messenger.Default.Send("46241BB6-ABC0-4606-9FFA-41284CB9AC47");
        }

        private void Refresh(object sender, RoutedEventArgs e)
        {
            Messenger.Default.Send("836C7538-297F-46D9-97D7-130DBC883AEE");
        }

        private void RunScript(object sender, RoutedEventArgs e)
        {
            Messenger.Default.Send("8BB31673-74F9-423B-AA2F-126EE7CD258D");
        }

        private void ScriptTextBox_OnKeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                Messenger.Default.Send("8BB31673-74F9-423B-AA2F-126EE7CD258D");
            }
        }
    }
}
