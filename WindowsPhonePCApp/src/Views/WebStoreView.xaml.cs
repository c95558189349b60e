/*
 * Hosts a browser that loads the view model's store page whenever a WebStoreViewModel becomes the
 * data context, exposing the view model's install service to page scripts. Navigation requests
 * arrive as strings through the default Messenger and are applied to the browser. Every completed
 * navigation copies the back and forward availability into the navigation bar view model.
 */
using System.Windows.Controls;
using WindowsPhonePCApp.Framework;
using WindowsPhonePCApp.Utility;
using WindowsPhonePCApp.ViewModels;

namespace WindowsPhonePCApp.Views
{
    /// <summary>
    /// The web store: its page adds apps through window.external.AddInstallTasks, the install service.
    /// </summary>
    public partial class WebStoreView : UserControl
    {
        public WebStoreView()
        {
            InitializeComponent();
            this.DataContextChanged += ( sender, e ) => WebStoreView_DataContextChanged();
            this.Browser.Navigated += ( sender, e ) => UpdateNavigationState();
            Messenger.Default.Register<string>( OnNavigationMessage );
        }

        private WebStoreViewModel ViewModel
        {
            get
            {
                return this.DataContext as WebStoreViewModel;
            }
        }

        private void WebStoreView_DataContextChanged()
        {
            // When the data context is cleared or is another type, the cast yields null and the
            // browser is left as it is.
            if ( this.ViewModel != null )
            {
                // This is set before Navigate so that the first loaded page can already call into
                // the service.
                this.Browser.ObjectForScripting = this.ViewModel.appInstallService;
                this.Browser.Navigate( this.ViewModel.WebStoreSource );
            }
        }

        private void OnNavigationMessage( string message )
        {
            switch ( message )
            {
                case Messages.NavigationGoHome:
                    this.Browser.Navigate( this.ViewModel.WebStoreSource );
                    break;
                case Messages.NavigationGoBack:
                    // WebBrowser.GoBack throws when there is no history entry, hence the check;
                    // GoForward is guarded the same way.
                    if ( this.Browser.CanGoBack )
                    {
                        this.Browser.GoBack();
                    }
                    break;
                case Messages.NavigationGoForward:
                    if ( this.Browser.CanGoForward )
                    {
                        this.Browser.GoForward();
                    }
                    break;
                case Messages.NavigationRefresh:
                    this.Browser.Refresh();
                    break;
                case Messages.RunDebugScript:
                    // Runs the text of the control named ScriptTextBox inside the current page
                    // through eval.
                    var script = this.FindFrameworkElementByName<TextBox>( "ScriptTextBox" );
                    this.Browser.InvokeScript( "eval", script.Text );
                    break;
            }
        }

        /// <summary>
        /// Runs after every navigation, back and forward included, so the bar's buttons follow the
        /// browser history.
        /// </summary>
        private void UpdateNavigationState()
        {
            this.ViewModel.NavigationBarViewModel.CanGoBack = this.Browser.CanGoBack;
            this.ViewModel.NavigationBarViewModel.CanGoForward = this.Browser.CanGoForward;
        }
    }
}
