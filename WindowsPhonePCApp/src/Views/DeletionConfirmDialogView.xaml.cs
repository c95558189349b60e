/*
 * Draggable confirmation dialog: accepting sets DialogResult to true, while the close button
 * leaves it unset, so the caller never sees true.
 */
using System.Windows;
using System.Windows.Input;

namespace WindowsPhonePCApp.Views
{
    public partial class DeletionConfirmDialogView 
    {
        public DeletionConfirmDialogView()
        {
            InitializeComponent();
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Pressing the left button over the window starts a drag move.
            DragMove();
        }

        private void Accept_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
