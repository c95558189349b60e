/*
 * Carries a warning text that is set from outside for display in a dialog, and keeps a log service
 * the constructor requires to be non-null.
 */
using System.Linq.Expressions;
using WindowsPhonePCApp.Framework;
using WindowsPhonePCApp.Services;
using WindowsPhonePCApp.Utility;

namespace WindowsPhonePCApp.ViewModels
{
    public class WarningDialogViewModel : ViewModel
    {
        public WarningDialogViewModel(ILogService logService)
            : base()
        {
            Argument.Check(() => logService).IsNotNull();

            this.logService = logService;
        }

        public string WarningMessage { get; set; }

        private readonly ILogService logService;
    }
}
