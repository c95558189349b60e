/*
 * Composes the main window from four child view models and the log service, rejecting any null
 * dependency at construction, and supplies the window title from the localized strings.
 */
using WindowsPhonePCApp.Framework;
using WindowsPhonePCApp.Localization;
using WindowsPhonePCApp.Services;
using WindowsPhonePCApp.Utility;

namespace WindowsPhonePCApp.ViewModels {
	public class MainWindowViewModel : ViewModel {
		private readonly ILogService logService;
		public MainWindowViewModel(ChromeBarViewModel chromeBarViewModel, PhoneStatusViewModel phoneStatusViewModel,
			WebStoreViewModel webStoreViewModel, DownloadViewModel downloadViewModel, ILogService logService) {
			Argument.Check(() => chromeBarViewModel).IsNotNull();
			Argument.Check(() => phoneStatusViewModel).IsNotNull();
			Argument.Check(() => webStoreViewModel).IsNotNull();
			Argument.Check(() => downloadViewModel).IsNotNull();
			Argument.Check(() => logService).IsNotNull();

			// The child view models are set once here and cannot be replaced afterwards, since
			// their setters are private.
			this.ChromeBarViewModel = chromeBarViewModel;
			this.PhoneStatusViewModel = phoneStatusViewModel;
			this.WebStoreViewModel = webStoreViewModel;
			this.DownloadViewModel = downloadViewModel;
			this.logService = logService;
		}

		public ChromeBarViewModel ChromeBarViewModel { get; private set; }

		public PhoneStatusViewModel PhoneStatusViewModel { get; private set; }

		public WebStoreViewModel WebStoreViewModel { get; private set; }

		public DownloadViewModel DownloadViewModel { get; private set; }

		public string PCAppTitle {
			get {
				// Read on each access, so it returns whatever the localized strings hold at that
				// time.
				return Strings.CastorTitle;
			}
		}
	}
}
