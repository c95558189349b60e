using WindowsPhonePCApp.Framework;

namespace WindowsPhonePCApp.ViewModels
{
    /// <summary>
    /// The settings dialog's view model: the dialog binds nothing.
    /// </summary>
    public class SettingsViewModel : ViewModel
    {
    }
}
