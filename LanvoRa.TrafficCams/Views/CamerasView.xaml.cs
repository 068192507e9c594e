/*
 * Lists cameras from the shared MainViewModel in a LongListSelector, with a sort toggle, a
 * debounced search box and links to other views. On the first visit OnNavigatedTo sends the user
 * to the location-access page. Later visits wire up the handlers, and OnNavigatingFrom detaches
 * them and drops the list binding. Changes on MainViewModel drive three things: the list's
 * ItemsSource is removed while sorting or loading, the Search or Normal visual state follows
 * IsFiltering, and the item template follows the trial state. UpdateButtons runs after every
 * view-model or collection change and relies on _searchButton, which OnNavigatedTo assigns.
 */
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using LanvoRa.TrafficCams.ViewModels;

namespace LanvoRa.TrafficCams.Views
{
    public partial class CamerasView : PhoneApplicationPage, IMutablePage
    {
        private ApplicationBarIconButton _searchButton;
        /// <summary>
        /// True while the ItemsSource binding is in place, so UpdateListBinding creates it only
        /// once after each loading or sorting phase.
        /// </summary>
        private bool _isListBound;
        /// <summary>
        /// Created on the first keystroke and reused afterwards, then restarted on every change to
        /// debounce the search.
        /// </summary>
        private DispatcherTimer _searchUpdateTimer;

        private MainViewModel MainViewModel
        {
            get { return this.DataContext as MainViewModel; }
        }

        #region Constructors

        public CamerasView()
        {
            this.InitializeComponent();

            App.Current.CheckForApplicationExpiration(this);
        }

        #endregion

        #region Interface Implementations

        public UIElement MutableContent
        {
            get { return base.Content; }
            set { base.Content = value; }
        }

        #endregion

        #region Protected Methods - PhoneApplicationPage

        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
            if (!this.MainViewModel.IsApplicationExpired)
            {
                if (!this.MainViewModel.UserSettings.HaveAskedForAccessToLocation)
                {
                    // The flag is saved before navigating so that coming back here does not
                    // redirect again. The return skips all wiring for this visit.
                    this.MainViewModel.UserSettings.HaveAskedForAccessToLocation = true;
                    NavigationService.Navigate(new Uri("/Views/AllowAccess.xaml", UriKind.Relative));
                    return;
                }

                this.MainViewModel.CurrentScreen = Screen.Cameras;

                this.UpdateCameraItemTemplate();

                this.sortOrderButton.Click += this.SortOrderButton_Click;
                this.searchTextBox.TextChanged += this.SearchTextBox_TextChanged;
                this.searchTextBox.KeyDown += this.SearchTextBox_KeyDown;
                this.clearSearchButton.Click += this.ClearSearchButton_Click;
                this.camerasListBox.SelectionChanged += this.CamerasListBox_SelectionChanged;
                this.MainViewModel.PropertyChanged += this.MainViewModel_PropertyChanged;
                this.MainViewModel.CamerasViewModel.CameraViewModels.CollectionChanged += this.CameraViewModels_CollectionChanged;

                // Index 3 is the search button in the XAML order cities, map, favorites, search.
                this._searchButton = (ApplicationBarIconButton)this.ApplicationBar.Buttons[3];

                // Needs _searchButton set first. The filtering state is applied without
                // transitions, so the page opens directly in Search or Normal.
                this.UpdateButtons();
                this.UpdateListBinding();
                this.UpdateFilteringState(false);
            }
        }

        protected override void OnNavigatingFrom(System.Windows.Navigation.NavigatingCancelEventArgs e)
        {
            // Reset so the next visit's UpdateListBinding binds again.
            this._isListBound = false;
            this.camerasListBox.ClearValue(LongListSelector.ItemsSourceProperty);
            this.sortOrderButton.Click -= this.SortOrderButton_Click;
            this.searchTextBox.TextChanged -= this.SearchTextBox_TextChanged;
            this.searchTextBox.KeyDown -= this.SearchTextBox_KeyDown;
            this.clearSearchButton.Click -= this.ClearSearchButton_Click;
            this.camerasListBox.SelectionChanged -= this.CamerasListBox_SelectionChanged;
            this.MainViewModel.PropertyChanged -= this.MainViewModel_PropertyChanged;
            this.MainViewModel.CamerasViewModel.CameraViewModels.CollectionChanged -= this.CameraViewModels_CollectionChanged;
        }

        protected override void OnBackKeyPress(CancelEventArgs e)
        {
            // While searching, Back closes the search instead of leaving the page.
            if (this.MainViewModel.IsFiltering)
            {
                e.Cancel = true;
                this.ClearSearch();
            }

            base.OnBackKeyPress(e);
        }

        #endregion

        #region Private Methods

        private void UpdateListBinding()
        {
            // While sorting or loading the list has no ItemsSource and shows nothing. Once both
            // flags are false the binding to CamerasCollectionViewSource.View is restored, and
            // _isListBound stops repeated notifications from recreating it.
            if (this.MainViewModel.IsSorting || this.MainViewModel.IsLoading)
            {
                this._isListBound = false;
                this.camerasListBox.ClearValue(LongListSelector.ItemsSourceProperty);
            }
            else if (!this._isListBound)
            {
                this.camerasListBox.SetBinding(LongListSelector.ItemsSourceProperty, new System.Windows.Data.Binding("CamerasCollectionViewSource.View"));
                this._isListBound = true;
            }
        }

        private void UpdateFilteringState(bool useTransitions)
        {
            VisualStateManager.GoToState(this, this.MainViewModel.IsFiltering ? "Search" : "Normal", useTransitions);
        }

        private void MainViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "IsLoading":
                case "IsSorting":
                    this.UpdateListBinding();
                    break;
                case "IsFiltering":
                    this.UpdateFilteringState(true);
                    break;
                case "IsTrialActive":
                    this.UpdateCameraItemTemplate();
                    break;
            }

            // Runs for every property, not just the ones handled above, so the search button's
            // state follows IsFiltering and view changes.
            this.UpdateButtons();
        }

        private void UpdateCameraItemTemplate()
        {
            // For an expired trial, every item uses the ExpiredTrialCameraItemTemplate application
            // resource.
            string templateName = this.MainViewModel.IsTrialVersion && !this.MainViewModel.IsTrialActive
                ? "ExpiredTrialCameraItemTemplate"
                : "CameraItemTemplate";

            this.camerasListBox.ItemTemplate = (DataTemplate)App.Current.Resources[templateName];
        }

        private void SortOrderButton_Click(object sender, RoutedEventArgs e)
        {
            this.MainViewModel.IsSortingByProximity = !this.MainViewModel.IsSortingByProximity;
        }

        private void CamerasListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            CameraViewModel cameraViewModel = this.camerasListBox.SelectedItem as CameraViewModel;
            if (cameraViewModel != null)
            {
                this.MainViewModel.SelectCamera(false, cameraViewModel);
                // Clearing the selection lets the same camera be tapped again after coming back.
                // The SelectionChanged this raises finds no CameraViewModel and does nothing.
                this.camerasListBox.SelectedItem = null;
                NavigationService.Navigate(new Uri("/Views/CameraDetailsView.xaml", UriKind.Relative));
            }
        }

        private void CitiesButton_Click(object sender, EventArgs e)
        {
            NavigationService.Navigate(new Uri("/Views/CitiesView.xaml", UriKind.Relative));
        }

        private void MapButton_Click(object sender, EventArgs e)
        {
            NavigationService.Navigate(new Uri("/Views/MapView.xaml", UriKind.Relative));
        }

        private void FavoritesButton_Click(object sender, EventArgs e)
        {
            NavigationService.Navigate(new Uri("/Views/FavoritesView.xaml", UriKind.Relative));
        }

        private void SearchButton_Click(object sender, EventArgs e)
        {
            // The same button either opens search and focuses the box, or closes search when it is
            // already open.
            if (!this.MainViewModel.IsFiltering)
            {
                this.MainViewModel.IsFiltering = true;
                this.searchTextBox.Focus();
            }
            else
            {
                this.ClearSearch();
            }
        }

        private void SettingsMenuItem_Click(object sender, EventArgs e)
        {
            NavigationService.Navigate(new Uri("/Views/SettingsView.xaml", UriKind.Relative));
        }

        private void AboutMenuItem_Click(object sender, EventArgs e)
        {
            NavigationService.Navigate(new Uri("/Views/AboutView.xaml", UriKind.Relative));
        }

        private void SearchTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (this._searchUpdateTimer == null)
            {
                this._searchUpdateTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(600) };
                this._searchUpdateTimer.Tick += this.SearchUpdateTimer_Tick;
            }

            // Stop then Start restarts the 600 ms countdown, so the source updates only once
            // typing pauses. For example, keys at 0, 200 and 400 ms give a single update at 1000
            // ms.
            this._searchUpdateTimer.Stop();
            this._searchUpdateTimer.Start();
        }

        private void SearchUpdateTimer_Tick(object sender, EventArgs e)
        {
            // Stopping makes each countdown fire once. The TextBox binding is Explicit, so this is
            // the only place FilterText receives the typed text.
            this._searchUpdateTimer.Stop();
            this.searchTextBox.GetBindingExpression(TextBox.TextProperty).UpdateSource();
        }

        private void SearchTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                // Enter is swallowed and focus moves to the page, which dismisses the keyboard. A
                // pending debounce still applies the text.
                e.Handled = true;
                this.Focus();
            }
        }

        private void ClearSearchButton_Click(object sender, RoutedEventArgs e)
        {
            this.ClearSearch();
        }

        private void ClearSearch()
        {
            // The visual state returns to Normal at once with transitions, while IsFiltering turns
            // false 0.3 s later. That change then requests Normal again through
            // MainViewModel_PropertyChanged.
            VisualStateManager.GoToState(this, "Normal", true);
            this.Focus();

            DispatcherTimer timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(0.3) };
            // Each call creates its own timer, and the handler stops it so it fires once.
            timer.Tick += (c, d) =>
            {
                timer.Stop();
                this.MainViewModel.IsFiltering = false;
            };
            timer.Start();
        }

        private void CameraViewModels_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            this.UpdateButtons();
        }

        private void UpdateButtons()
        {
            // Counts only CameraViewModel items in the view, and a null view counts as having no
            // cameras.
            bool hasCameras = this.MainViewModel.CamerasCollectionViewSource.View != null &&
                this.MainViewModel.CamerasCollectionViewSource.View.OfType<CameraViewModel>().Count() > 0;

            // Staying enabled while filtering keeps the button available to close a search that
            // matched nothing.
            this._searchButton.IsEnabled = hasCameras || this.MainViewModel.IsFiltering;
        }

        #endregion
    }
}
