/*
 * Supplies the web store page to its view. It keeps the navigation bar view model and the install,
 * log and setting services it is given, rejecting any null one, and builds the store address from
 * the configured URL template and the current thread's culture.
 */
using System.Threading;
using WindowsPhonePCApp.Framework;
using WindowsPhonePCApp.Services;
using WindowsPhonePCApp.Utility;

namespace WindowsPhonePCApp.ViewModels
{
    public class WebStoreViewModel : ViewModel
    {
        public NavigationBarViewModel NavigationBarViewModel { get; private set; }
        public IAppInstallService appInstallService { get; private set; }
        public ILogService logService { get; private set; }
        public ISettingService settingService { get; private set; }

        #region Constructor
        public WebStoreViewModel( NavigationBarViewModel navigationBarViewModel, IAppInstallService appInstallService, ILogService logService, ISettingService settingService )
        {
            Argument.Check<NavigationBarViewModel>( () => navigationBarViewModel ).IsNotNull();
            Argument.Check<IAppInstallService>( () => appInstallService ).IsNotNull();
            Argument.Check<ILogService>( () => logService ).IsNotNull();
            Argument.Check<ISettingService>( () => settingService ).IsNotNull();

            this.NavigationBarViewModel = navigationBarViewModel;
            this.appInstallService = appInstallService;
            this.logService = logService;
            this.settingService = settingService;
        }

        public string WebStoreSource
        {
            get
            {
                // Built again on every read: the culture name, for example "fr-FR", replaces the
                // {0} placeholder in the configured URL, so the address follows whatever culture
                // the thread has when the binding reads it.
                return string.Format( settingService.GetWebStoreUrl(), Thread.CurrentThread.CurrentCulture.Name );
            }
        }
        #endregion
    }
}
