/*
 * Names the two main view states, the app store tab and the PC tab.
 */
using WindowsPhonePCApp.Commands;
using WindowsPhonePCApp.Framework;

namespace WindowsPhonePCApp.Models
{
    public enum MainViewState { AppStoreTab, PCTab };
}
