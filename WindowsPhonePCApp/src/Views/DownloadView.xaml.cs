/*
 * Code-behind for the install task list. It binds the list to the view model's install task
 * collection, keeps that collection sorted by the last chosen column and direction, and draws a
 * small arrow image in the sorted column's header. Header clicks choose the sort column and flip
 * its direction, while clicks on rows or on the select-all control change task selection. The item
 * context menu enables its commands according to what the install service allows for the clicked
 * task. The subscription to the task collection follows each DataContext change.
 */
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using WindowsPhonePCApp.Commands;
using WindowsPhonePCApp.Models;
using WindowsPhonePCApp.ViewModels;

namespace WindowsPhonePCApp.Views
{
    /// <summary>
    /// Interaction logic for DownloadView.xaml
    /// </summary>
    public partial class DownloadView : UserControl
    {
        /// <summary>
        /// Header currently showing the sort arrow; it is set to the default header once the list
        /// has loaded.
        /// </summary>
        private GridViewColumnHeader lastHeaderClicked;
        /// <summary>
        /// Property path used to re-sort the list when the collection changes; it starts as
        /// TimeStamp.
        /// </summary>
        private string sortByHeaderText;
        /// <summary>
        /// Stays at its default, Ascending, until a header is clicked.
        /// </summary>
        private ListSortDirection lastDirection;

        public DownloadView()
        {
            this.sortByHeaderText = "TimeStamp";
            InitializeComponent();
            this.DataContextChanged += ( sender, e ) => DownloadView_DataContextChanged( e );
            // The arrow can only be added once the list and its headers are loaded; this shows it
            // on the default column but does not sort.
            this.AppInstallTaskStatus.Loaded += ( sender, e ) => AppInstallTaskStatusViewLoaded();
        }

        private void AppInstallTaskStatusViewLoaded()
        {
            // Show the sort indicator on the default sort column
            this.lastHeaderClicked = DefaultSortByHeader;
            AddSortDirectionIndicator( this.lastHeaderClicked, this.lastDirection );
        }

        private void DownloadView_DataContextChanged( DependencyPropertyChangedEventArgs e )
        {
            // The old value is cast to DownloadViewModel and unsubscribed from its task
            // collection, so changes to that collection stop re-sorting this view.
            if ( e.OldValue != null )
            {
                ( ( DownloadViewModel )e.OldValue ).appInstallService.AppInstallTasks.CollectionChanged -= ItemsSourceCollectionChanged;
            }

            if ( this.DataContext != null )
            {
                this.AppInstallTaskStatus.ItemsSource = this.ViewModel.appInstallService.AppInstallTasks;
                this.ViewModel.appInstallService.AppInstallTasks.CollectionChanged += ItemsSourceCollectionChanged;
            }
        }

        private void ItemsSourceCollectionChanged( object sender, NotifyCollectionChangedEventArgs e )
        {
            // The re-sort is queued on the view's dispatcher, so it runs on the UI thread after
            // the collection change has been handled. It uses the column and direction remembered
            // from the last header click, which is TimeStamp ascending at first.
            this.Dispatcher.BeginInvoke( new Action( () =>
            {
                this.Sort( sortByHeaderText, this.lastDirection );
            } ) );
        }

        private DownloadViewModel ViewModel
        {
            get
            {
                return ( DownloadViewModel )this.DataContext;
            }
        }

        private void ToggleSelectAllTasks( object sender, RoutedEventArgs e )
        {
            // The checkbox applies its own new checked state, while a header click applies the
            // opposite of the checkbox's current state without changing the checkbox. When
            // IsChecked is null, the negation is also null and ?? gives false.
            bool isSelected = false;
            if ( sender is CheckBox )
            {
                isSelected = this.SelectAll.IsChecked ?? false;
                // Marking the event handled stops it from bubbling further up to parent elements.
                e.Handled = true;
            }
            else if ( sender is GridViewColumnHeader )
            {
                isSelected = !this.SelectAll.IsChecked ?? false;
            }

            // Every item in the list gets the same selection value.
            foreach ( var item in this.AppInstallTaskStatus.Items )
            {
                var appInstallTask = ( AppInstallTask )item;
                appInstallTask.IsSelected = isSelected;
            }
        }

        private void OnSortAppInstallTasks( object sender, RoutedEventArgs e )
        {
            GridViewColumnHeader headerClicked = sender as GridViewColumnHeader;
            ListSortDirection direction = ListSortDirection.Ascending;
            // Clicks on the padding header, the filler area beyond the last column, are ignored.
            if ( headerClicked != null && headerClicked.Role != GridViewColumnHeaderRole.Padding )
            {
                // A newly clicked column starts ascending, and clicking the same column again
                // flips the direction. Because the default header is remembered as last clicked
                // with Ascending, the first click on it sorts descending.
                if ( headerClicked != this.lastHeaderClicked )
                {
                    direction = ListSortDirection.Ascending;
                }
                else if ( this.lastDirection == ListSortDirection.Ascending )
                {
                    direction = ListSortDirection.Descending;
                }
                else
                {
                    direction = ListSortDirection.Ascending;
                }

                // The header's Tag holds the property path to sort by; the path is also remembered
                // for re-sorting when the collection changes.
                String sortByHeaderText = headerClicked.Tag.ToString();
                Sort( sortByHeaderText, direction );

                if ( this.lastHeaderClicked != null )
                {
                    RemoveSortDirectionIndicator( this.lastHeaderClicked );
                }

                AddSortDirectionIndicator( headerClicked, direction );

                this.lastHeaderClicked = headerClicked;
                this.lastDirection = direction;
                this.sortByHeaderText = sortByHeaderText;
            }
        }

        /// <summary>
        /// Works on the default collection view of the task collection. Clearing first leaves a
        /// single sort key, and Refresh reorders the list at once.
        /// </summary>
        private void Sort( String sortBy, ListSortDirection direction )
        {
            ICollectionView dataView = CollectionViewSource.GetDefaultView( this.AppInstallTaskStatus.ItemsSource );
            dataView.SortDescriptions.Clear();
            SortDescription sortDescription = new SortDescription( sortBy, direction );
            dataView.SortDescriptions.Add( sortDescription );
            dataView.Refresh();
        }

        private void OnAppInstallTaskItemClick( object sender, MouseButtonEventArgs e )
        {
            ListViewItem itemClicked = sender as ListViewItem;
            if ( itemClicked != null )
            {
                // Each click flips the task's selection; clicks on items whose content is not a
                // task are ignored.
                AppInstallTask appInstallTask = itemClicked.Content as AppInstallTask;

                if ( appInstallTask != null )
                {
                    // Toggle Task Selection state
                    appInstallTask.IsSelected = !appInstallTask.IsSelected;
                }
            }
        }

        private static void RemoveSortDirectionIndicator( GridViewColumnHeader sortingColumnHeader )
        {
            // Headers whose content is not a StackPanel have no arrow, matching
            // AddSortDirectionIndicator.
            if ( !( sortingColumnHeader.Content is StackPanel ) )
            {
                return;
            }

            var columHeaderContent = ( StackPanel )sortingColumnHeader.Content;
            var images = columHeaderContent.Children;
            var count = images.Count;
            if ( count > 0 )
            {
                var last = images[ count - 1 ];
                // Only a trailing Image is removed, which is the arrow AddSortDirectionIndicator
                // appends, so the header's other content stays.
                if ( last is Image )
                {
                    images.RemoveAt( count - 1 );
                }
            }
        }

        private static void AddSortDirectionIndicator( GridViewColumnHeader sortingColumnHeader, ListSortDirection sortDirection )
        {
            if ( !( sortingColumnHeader.Content is StackPanel ) )
            {
                return;
            }

            // A 10 by 10 arrow with a 10-unit gap on its left, appended after the header's
            // existing content.
            Image sortIndicator = new Image() { Width = 10, Height = 10, Margin = new Thickness( 10, 0, 0, 0 ) };

            if ( sortDirection == ListSortDirection.Ascending )
            {
                sortIndicator.Source = new BitmapImage( new Uri( @"pack://application:,,,/resources/images/Sorting_Asc.png" ) );
            }
            else
            {
                sortIndicator.Source = new BitmapImage( new Uri( @"pack://application:,,,/resources/images/Sorting_Desc.png" ) );
            }

            var columHeaderContent = ( StackPanel )sortingColumnHeader.Content;
            columHeaderContent.Children.Add( sortIndicator );
        }

        /// <summary>
        /// Handles the Opened event of the ItemContextMenuStyle control.
        /// Set Enable/Disable of menu item
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void ItemContextMenuStyle_OnOpened( object sender, RoutedEventArgs e )
        {
            ContextMenu cm = sender as ContextMenu;
            var selectedTask = ( cm.PlacementTarget as ListViewItem ).Content as AppInstallTask;
            // Relies on the menu's layout: item 0 starts, item 1 pauses and item 3 copies and
            // installs; item 2 is not touched.
            var start = cm.Items[ 0 ] as MenuItem;
            var pause = cm.Items[ 1 ] as MenuItem;
            var copyInstall = cm.Items[ 3 ] as MenuItem;

            // Each item is enabled from the install service's answer for the task in the
            // right-clicked row.
            start.IsEnabled = this.ViewModel.appInstallService.CanTaskStart( selectedTask );
            pause.IsEnabled = this.ViewModel.appInstallService.CanTaskPause( selectedTask );
            copyInstall.IsEnabled = this.ViewModel.appInstallService.CanCopyInstall( selectedTask );
        }
    }
}
