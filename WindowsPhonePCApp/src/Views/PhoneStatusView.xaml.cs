/*
 * Status display whose code-behind only loads its XAML-defined layout.
 */
using System.Windows.Controls;

namespace WindowsPhonePCApp.Views
{
    public partial class PhoneStatusView : UserControl
    {
        public PhoneStatusView()
        {
            InitializeComponent();
        }
    }
}
