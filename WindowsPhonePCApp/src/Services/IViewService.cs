/*
 * Declares showing the view for a view model type, optionally running an action on the view model;
 * ShowDialog returns a bool.
 */
using System;
using WindowsPhonePCApp.Framework;

namespace WindowsPhonePCApp.Services
{
    public interface IViewService
    {
        void Show<T>() where T : ViewModel;

        void Show<T>(Action<T> viewModelAction) where T : ViewModel;

        bool ShowDialog<T>() where T : ViewModel;

        bool ShowDialog<T>(Action<T> viewModelAction) where T : ViewModel;
    }
}
