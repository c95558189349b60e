/*
 * Opens a window for a view model type using a naming convention. The view type is found by
 * swapping "ViewModel" for "View" in the view model's full type name and is created by reflection.
 * The view model comes from the Dependency container, and the caller's action can set it up before
 * binding. SetViewModels then gives the window and each nested UserControl its DataContext. Show
 * opens the window without blocking, while ShowDialog blocks until the window closes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using Shared;
using WindowsPhonePCApp.Framework;
using WindowsPhonePCApp.Utility;

namespace WindowsPhonePCApp.Services
{
    public class ViewService : IViewService
    {
        public void Show<T>() where T : ViewModel
        {
            // An empty action lets the parameterless overload reuse the configuring one unchanged.
            this.Show<T>(viewModel => { });
        }

        public void Show<T>(Action<T> viewModelAction) where T : ViewModel
        {
            Argument.Check(() => viewModelAction).IsNotNull();
            var window = GetWindow<T>();
            var dataContext = Dependency.Resolve<T>();
            // The action runs before binding, so values it sets are already present when the view
            // first reads its DataContext.
            viewModelAction(dataContext);
            SetViewModels(window, dataContext);
            window.Show();
        }

        public Boolean ShowDialog<T>() where T : ViewModel
        {
            return this.ShowDialog<T>(viewModel => { });
        }

        public Boolean ShowDialog<T>(Action<T> viewModelAction) where T : ViewModel
        {
            Argument.Check(() => viewModelAction).IsNotNull();

            var window = GetWindow<T>();
            var dataContext = Dependency.Resolve<T>();

            viewModelAction(dataContext);
            SetViewModels(window, dataContext);
            // The main window becomes the owner, which keeps the dialog above it.
            window.Owner = Application.Current.MainWindow;

            // ShowDialog returns a nullable bool, so both false and null become false here.
            return window.ShowDialog() == true;
        }

        /// <summary>
        /// Replaces the word ViewModel with View
        /// </summary>
        /// <seealso cref="http://stackoverflow.com/questions/3692137/mvvm-wpf-viewmodel-first-appoach-view-and-viewmodel-creation"/>
        private static Window GetWindow<T>() where T : ViewModel
        {
            // Replace changes every occurrence, including the namespace:
            // "WindowsPhonePCApp.ViewModels.MainWindowViewModel" becomes
            // "WindowsPhonePCApp.Views.MainWindowView".
            String viewName = typeof(T).FullName.Replace("ViewModel", "View");
            return (Window)Assembly.GetExecutingAssembly().CreateInstance(viewName);
        }

        private static void SetViewModels<T>(Window view, T dataContext) where T : ViewModel
        {
            view.DataContext = dataContext;

            IEnumerable<UserControl> childUserControls = view.FindLogicalDescendants<UserControl>(false);
            foreach (UserControl childUserControl in childUserControls)
            {
                ViewModel parentViewModel = dataContext;
                // The ancestor list is reversed so the walk starts at the outermost control. Each
                // step reads, through GetPropValue, a value named after that control's type with
                // "View" swapped for "ViewModel". For example, an AppListView ancestor reads
                // AppListViewModel from the current view model.
                var parentControlList = childUserControl.FindLogicalAncestors<UserControl>(true).Reverse();
                foreach (UserControl parentControl in parentControlList)
                {
                    String viewModelName = parentControl.GetType().Name.Replace("View", "ViewModel");
                    parentViewModel = parentViewModel.GetPropValue<ViewModel>(viewModelName);
                }
                childUserControl.DataContext = parentViewModel;
            }
        }
    }
}
