/*
 * View model for the update dialog that UpdateService opens. Its two commands send the user's
 * answer back through IUpdateService's named events, so they depend on
 * UpdateService.StartUpdateListener having already run. All three services are required to be
 * non-null at construction.
 */
using WindowsPhonePCApp.Framework;
using System.Linq.Expressions;
using WindowsPhonePCApp.Services;
using System.Windows.Input;
using WindowsPhonePCApp.Utility;

namespace WindowsPhonePCApp.ViewModels
{
    public class UpdateDialogViewModel : ViewModel
    {
        private readonly ILogService logService;

        private readonly IUpdateService updateService;

        private readonly IAppInstallService appInstallService;

        public UpdateDialogViewModel(
            ILogService logService,
            IUpdateService updateService,
            IAppInstallService appInstallService)
            : base()
        {
            Argument.Check(() => logService).IsNotNull();
            Argument.Check(() => updateService).IsNotNull();
            Argument.Check(() => appInstallService).IsNotNull();

            this.logService = logService;
            this.updateService = updateService;
            this.appInstallService = appInstallService;
        }

        /// <summary>
        /// A new command is built on every read of this property.
        /// </summary>
        public ICommand UserAcceptCommand
        {
            get
            {
                return this.GetCommand(
                    () =>
                        {
                            // The install service is closed before acceptance is signalled, so the
                            // other side is only told to proceed after this step has finished.
                            this.appInstallService.Close();
                            this.updateService.NotifyUserAccepted();
                        });
            }
        }

        public ICommand UserRejectCommand
        {
            // Signals the denied event. The dialog's view model does nothing else here.
            get { return this.GetCommand(() => this.updateService.NotifyUserDenied()); }
        }
    }
}
