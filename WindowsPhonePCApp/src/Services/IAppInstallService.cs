/*
 * Declares the contract for the list of app install tasks. It covers an observable task collection
 * and a flag with a change event. It also has queries on whether a task can pause, start or be
 * copy-installed, and actions on one task or on the selected ones.
 */
using System;
using System.Collections.ObjectModel;
using WindowsPhonePCApp.Models;

namespace WindowsPhonePCApp.Services
{
    public interface IAppInstallService
    {
        event EventHandler ClickButtonEnabledChanged;

        bool ClickButtonEnabled { get; set; }

        ObservableCollection<AppInstallTask> AppInstallTasks { get; }

        bool CanTaskPause(AppInstallTask appInstallTask);

        bool CanTaskStart(AppInstallTask appInstallTask);

        bool CanCopyInstall(AppInstallTask appInstallTask);

        void Close();

        void PauseSingleTask(AppInstallTask appInstallTask);

        void PauseSelectedTasks();

        void ContinueSingleTask(AppInstallTask appInstallTask);

        void ContinueSelectedTasks();

        void RemoveSingleTask(AppInstallTask appInstallTask);

        void RemoveSelectedTasks();

        void OpenFiles();

        void TransferSingleTask(AppInstallTask appInstallTask);

        void TransferInstallSelectedTasks();

        /// <summary>
        /// The tests pass several links in one string separated by commas, such as "a, b,", and
        /// give installFrom as a name such as "Regular".
        /// </summary>
        void AddInstallTasks(string taskUrls, string installFrom);

        int GetNumberOfActiveTasks();
    }
}
