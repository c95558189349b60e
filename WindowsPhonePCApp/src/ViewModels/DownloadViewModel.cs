/*
 * Backs the download list view by exposing the install service's task collection and turning
 * toolbar and per-task commands into install service calls. It keeps the select-all and
 * action-enabled flags in step with task selection, recomputing them when the task collection
 * changes or a TaskIsSelectedChanged message arrives. WaitingForActionToFinish mirrors the
 * service's ClickButtonEnabled flag each time the service reports that flag changed.
 */
using System;
using System.Linq;
using System.Windows.Input;
using Device;
using WindowsPhonePCApp.Framework;
using WindowsPhonePCApp.Models;
using WindowsPhonePCApp.Services;
using WindowsPhonePCApp.Utility;

namespace WindowsPhonePCApp.ViewModels {
	public class DownloadViewModel : ViewModel {
		private readonly IDeviceService deviceService;
		private readonly IViewService viewService;
		private bool waitingForActionToFinish;
		private DeviceState deviceState;
		private bool isActionEnabled;
		private bool isSelectedAll;

		public DownloadViewModel(IAppInstallService appInstallService, IDeviceService deviceService, IViewService viewService, ILogService logService) {
			// Starts true and is overwritten only with ClickButtonEnabled when the service raises
			// ClickButtonEnabledChanged.
			this.waitingForActionToFinish = true;
			Argument.Check(() => appInstallService).IsNotNull();
			Argument.Check(() => deviceService).IsNotNull();
			Argument.Check(() => viewService).IsNotNull();
			Argument.Check(() => logService).IsNotNull();

			this.appInstallService = appInstallService;
			this.deviceService = deviceService;
			this.viewService = viewService;
			this.logService = logService;
			// The DeviceState getter reads the device service directly, so this assignment mainly
			// raises the change notification.
			this.deviceService.ConnectivityChanged += (sender, e) => { this.DeviceState = this.deviceService.GetDeviceState(); };
			this.appInstallService.AppInstallTasks.CollectionChanged += (sender, e) => { this.SetSelectAllAndActionButtonStatus(); };
			// Receives string messages sent through the messenger, and OnAppInstallTaskItemClick
			// ignores all but TaskIsSelectedChanged.
			Messenger.Default.Register(new Action<string>(OnAppInstallTaskItemClick));
			this.appInstallService.ClickButtonEnabledChanged += (sender, e) => { this.WaitingForActionToFinish = this.appInstallService.ClickButtonEnabled; };
		}

		public IAppInstallService appInstallService { get; private set;}

		public bool WaitingForActionToFinish {
			get {
				return this.waitingForActionToFinish;
			}
			set {
				this.waitingForActionToFinish = value;
				this.NotifyPropertyChanged(() => WaitingForActionToFinish);
			}
		}

		private void OnAppInstallTaskItemClick(string message) {
			if (message == Messages.TaskIsSelectedChanged) {
				this.SetSelectAllAndActionButtonStatus();
			}
		}

		private void SetSelectAllAndActionButtonStatus() {
			var tasks = appInstallService.AppInstallTasks.ToList();
			// The Count check is needed because All is true on an empty list. With no tasks both
			// flags are false; with three tasks of which one is selected, IsSelectedAll is false
			// and IsActionEnabled is true.
			this.IsSelectedAll = tasks.Count > 0 && tasks.All(item => item.IsSelected);
			this.IsActionEnabled = tasks.Any(item => item.IsSelected);
		}

		public DeviceState DeviceState {
			get {
				// Always asks the device service for the current state; the value stored by the
				// setter is never returned.
				return this.deviceService.GetDeviceState();
			}
			set {
				this.deviceState = value;
				this.NotifyPropertyChanged(() => DeviceState);
			}
		}

		public ICommand PauseInstallTasks {
			get {
				return base.GetCommand(() => {
					// Each bulk command does nothing unless at least one task is selected, and
					// ToList takes a snapshot of the tasks before the check.
					if (this.appInstallService.AppInstallTasks.ToList().Any(item => item.IsSelected)) {
						this.appInstallService.PauseSelectedTasks();
					}
				});
			}
		}

		public ICommand PauseSingleInstallTask {
			get {
				return this.GetCommand<AppInstallTask>((task) => {
					this.appInstallService.PauseSingleTask(task);
				});
			}
		}

		public ICommand ContinueInstallTasks {
			get {
				return base.GetCommand(() => {
					if (this.appInstallService.AppInstallTasks.ToList().Any(item => item.IsSelected)) {
						this.appInstallService.ContinueSelectedTasks();
					}
				});
			}
		}

		public ICommand ContinueSingleInstallTask {
			get {
				return this.GetCommand<AppInstallTask>((task) => {
					this.appInstallService.ContinueSingleTask(task);
				});
			}
		}

		public ICommand RemoveInstallTasks {
			get {
				return base.GetCommand(() => {
					if (this.appInstallService.AppInstallTasks.ToList().Any(item => item.IsSelected)) {
						// Tasks are removed only if the confirmation dialog returns true.
						if (this.viewService.ShowDialog<DeletionConfirmDialogViewModel>()) { 
							this.appInstallService.RemoveSelectedTasks();
						}
						// Recomputed whether or not removal was confirmed, so the action buttons
						// turn off once no selected tasks remain.
						this.IsActionEnabled = this.appInstallService.AppInstallTasks.Any(item => item.IsSelected);
					}
				});
			}
		}

		public ICommand RemoveSingleInstallTask {
			get {
				return this.GetCommand<AppInstallTask>((task) => {
					this.appInstallService.RemoveSingleTask(task);
				});
			}
		}

		public ICommand OpenFiles {
			get {
				return this.GetCommand(() => {
					this.appInstallService.OpenFiles();
				});
			}
		}

		public ICommand CopyInstallTasks {
			get {
				return this.GetCommand(() => {
					if (this.appInstallService.AppInstallTasks.ToList().Any(item => item.IsSelected)) {
						this.appInstallService.TransferInstallSelectedTasks();
					}
				});
			}
		}

		public ICommand CopyInstallSingleTask {
			get {
				return this.GetCommand<AppInstallTask>((task) => {
					this.appInstallService.TransferSingleTask(task);
				});
			}
		}

		public ILogService logService { get; private set;}

		public bool IsActionEnabled { 
			get {
				return this.isActionEnabled;
			}
			set {
				// Notifies only on a real change, so repeated recomputation in
				// SetSelectAllAndActionButtonStatus raises no redundant events.
				if (this.isActionEnabled != value) {
					this.isActionEnabled = value;
					this.NotifyPropertyChanged(() => IsActionEnabled);
				}
			}
		}

		public bool IsSelectedAll { 
			get {
				return this.isSelectedAll;
			}
			set {
				if (this.isSelectedAll != value) {
					this.isSelectedAll = value;
					this.NotifyPropertyChanged(() => IsSelectedAll);
				}
			}
		}
	}
}
