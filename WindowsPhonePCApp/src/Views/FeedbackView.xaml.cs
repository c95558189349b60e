/*
 * Feedback window with no logic beyond closing it and dragging it with the left mouse button.
 */
using System.Windows;
using System.Windows.Input;

namespace WindowsPhonePCApp.Views
{
    public partial class FeedbackView : Window
    {

        public FeedbackView()
        {
            
            InitializeComponent();
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove is only valid while the left button is down.
            DragMove();
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
