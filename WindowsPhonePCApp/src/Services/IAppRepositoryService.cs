/*
 * Declares loading the list of app install tasks and saving it.
 */
using System.Collections.Generic;
using WindowsPhonePCApp.Models;

namespace WindowsPhonePCApp.Services
{
    public interface IAppRepositoryService
    {
        List<AppInstallTask> GetAppInstallTasks();

        void SaveApps(List<AppInstallTask> appInstallTasks);
    }
}
