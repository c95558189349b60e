/*
 * Code-behind for a WPF window that loads its markup and closes itself when its click handler
 * runs.
 */
using System.Windows;

namespace WindowsPhonePCApp.Views
{
    public partial class UpdateDialogView : Window
    {
        public UpdateDialogView()
        {
            InitializeComponent();
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
