/*
 * Settings window whose code-behind handles only closing it and moving it by dragging.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using WindowsPhonePCApp.Framework;

namespace WindowsPhonePCApp.Views
{
    public partial class SettingsView : Window
    {
        public SettingsView()
        {
            InitializeComponent();
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Called from MouseLeftButtonDown because DragMove requires the left button to be
            // held.
            DragMove();
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
