/*
 * Backs the window's top bar: it holds the navigation bar view model, tracks which main tab is
 * shown, exposes commands that open help in an external process and show the feedback and settings
 * dialogs, and keeps a count of active install tasks. The count is refreshed from the install
 * service whenever any property of a hooked task raises PropertyChanged. For that, the constructor
 * hooks each task already in the collection, and rehooks the whole collection after every
 * collection change.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Windows.Input;
using Castor.Telemetry;
using WindowsPhonePCApp.Framework;
using WindowsPhonePCApp.Models;
using WindowsPhonePCApp.Services;
using WindowsPhonePCApp.Utility;

namespace WindowsPhonePCApp.ViewModels
{
    public class ChromeBarViewModel : ViewModel
    {
        private readonly IAppInstallService appInstallService;
        private readonly IViewService viewService;
        private readonly ILogService logService;

        public
        ChromeBarViewModel(
            NavigationBarViewModel navigationBarViewModel, 
            IAppInstallService appInstallService,
            IViewService viewService,
            ILogService logService            
            )
        {
            // Each of the four dependencies is rejected with an ArgumentNullException carrying its
            // parameter name, before any field is set or any event is hooked.
            Argument.Check(() => navigationBarViewModel).IsNotNull();
            Argument.Check(() => appInstallService).IsNotNull();
            Argument.Check(() => viewService).IsNotNull();
            Argument.Check(() => logService).IsNotNull();

            this.NavigationBarViewModel = navigationBarViewModel;
            this.appInstallService = appInstallService;
            this.viewService = viewService;
            this.logService = logService;

            // Starts on the store tab.
            CurrentTab = MainViewState.AppStoreTab;

            var tasks = appInstallService.AppInstallTasks;
            // On any change to the collection, every task still in it is rehooked; removing the
            // handler before adding it keeps each task at one subscription, however many times
            // this runs.
            tasks.CollectionChanged += (sender, e) =>
            {
                foreach (var task in tasks)
                {
                    task.PropertyChanged -= Task_PropertyChanged;
                    task.PropertyChanged += Task_PropertyChanged;
                }
            };

            // subscribe to already added tasks
            foreach (var task in tasks)
            {
                task.PropertyChanged -= Task_PropertyChanged;
                task.PropertyChanged += Task_PropertyChanged;
            }
        }

        private void Task_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // A change to any task property, not only its state, triggers a full recount from the
            // service rather than an incremental update.
            CurrentNum = appInstallService.GetNumberOfActiveTasks();
        }

        public NavigationBarViewModel NavigationBarViewModel { get; private set; }

        MainViewState currentTab;

        public MainViewState CurrentTab
        {
            get { return currentTab; }
            set
            {
                if (currentTab != value)
                {
                    currentTab = value;
                    NotifyPropertyChanged(() => CurrentTab);
                }
            }
        }
        public ICommand OnOpenHelpView
        {
            get
            {
                // The culture name is read when this property is read, not when the command runs;
                // a current culture of en-US puts mktid=en-US in the query.
                string helpUrl = $"http://helpdesk.example/help?mktid={Thread.CurrentThread.CurrentCulture.Name}";
                
                return GetCommand(() =>
                {
                    try
                    {
                        // Opens the address with the shell's default handler; a failure to launch
                        // is logged here instead of propagating to the view.
                        Process.Start(helpUrl);
                    }
                    catch (Exception ex)
                    {
                        logService.Error("Failed to launch help", ex);
                    }
                });
            }
        }
   
        public ICommand OnOpenFeedbackView
        {
            // Only the view model type is named; creating and displaying the dialog is left to the
            // view service.
            get { return GetCommand(() => viewService.ShowDialog<FeedbackViewModel>()); }
        }

        public ICommand OnSettingsView
        {
            get { return GetCommand(() => viewService.ShowDialog<SettingsViewModel>()); }
        }

        int currentNum;
        /// <summary>
        /// Number of active install tasks as reported by the service; it notifies only when the
        /// count actually changes, so task updates that leave the count the same cause no
        /// rebinding.
        /// </summary>
        public int CurrentNum
        {
            get { return currentNum; }
            set 
            {
                if (currentNum != value)
                {
                    currentNum = value;
                    NotifyPropertyChanged(() => CurrentNum);
                }
            }
        }
    }
}
