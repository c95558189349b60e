/*
 * Holds whether back and forward navigation are available, raising a change notification only when
 * a flag actually changes value.
 */
using WindowsPhonePCApp.Framework;

namespace WindowsPhonePCApp.ViewModels {
	public class NavigationBarViewModel : ViewModel {
		private bool canGoBack;
		private bool canGoForward;
		
		public bool CanGoBack {
			get {
				return this.canGoBack;
			}
			set {
				if (this.canGoBack != value) {
					this.canGoBack = value;
					this.NotifyPropertyChanged(() => CanGoBack);
				}
			}
		}

		public bool CanGoForward {
			get {
				return this.canGoForward;
			}
			set {
				if (this.canGoForward != value) {
					this.canGoForward = value;
					this.NotifyPropertyChanged(() => CanGoForward);
				}
			}
		}
	}
}
