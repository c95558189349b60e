/*
 * Switches between two tabs: each click disables its own button, re-enables the other and sets
 * CurrentTab on the bound view model.
 */
using System.Windows;
using System.Windows.Controls;
using WindowsPhonePCApp.Models;
using WindowsPhonePCApp.ViewModels;

namespace WindowsPhonePCApp.Views
{
    public partial class ChromeBarView : UserControl
    {
        public ChromeBarView()
        {
            InitializeComponent();
        }

        private void AppStoreTab_OnClick(object sender, RoutedEventArgs e)
        {
            // The active tab stays disabled until the other is chosen; DataContext must be a
            // ChromeBarViewModel for the cast to succeed.
            AppStoreTabButton.IsEnabled = false;
            PCTabButton.IsEnabled = true;

            ((ChromeBarViewModel)DataContext).CurrentTab = MainViewState.AppStoreTab;
        }

        private void PCTab_OnClick(object sender, RoutedEventArgs e)
        {
            PCTabButton.IsEnabled = false;
            AppStoreTabButton.IsEnabled = true;

            ((ChromeBarViewModel)DataContext).CurrentTab = MainViewState.PCTab;
        }
    }
}
