/*
 * Lists favorite cameras and wires the application bar to other pages. On each navigation to the
 * page, it marks Favorites as the current screen. It then picks the item template for the trial
 * state and caches the edit button. Next it subscribes to list selection, changes in the favorites
 * collection, and MainViewModel property changes, and it binds the list. Navigating away clears
 * the binding and removes those handlers. The edit button is enabled only while at least one
 * favorite exists. If the application has expired, none of this is set up.
 */
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Navigation;
using LanvoRa.TrafficCams.ViewModels;

namespace LanvoRa.TrafficCams.Views
{
    public partial class FavoritesView : PhoneApplicationPage, IMutablePage
    {
        /// <summary>
        /// This holds ApplicationBar.Buttons[2], assigned in OnNavigatedTo. UpdateButtons reads it,
        /// so it must be set before any UpdateButtons call.
        /// </summary>
        private ApplicationBarIconButton _editButton;

        private MainViewModel MainViewModel { get { return DataContext as MainViewModel; } }

        public UIElement MutableContent
        {
            get { return Content; }
            set { Content = value; }
        }

        public FavoritesView()
        {
            InitializeComponent();

            App.Current.CheckForApplicationExpiration(this);
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            if (!MainViewModel.IsApplicationExpired)
            {
                MainViewModel.CurrentScreen = Screen.Favorites;

                UpdateCameraItemTemplate();

                // The edit button is taken by position. The cast throws if the third application
                // bar entry is not an icon button.
                _editButton = (ApplicationBarIconButton)ApplicationBar.Buttons[2];

                camerasListBox.SelectionChanged += CamerasListBox_SelectionChanged;
                MainViewModel.CamerasViewModel.FavoriteCameraViewModels.CollectionChanged += FavoriteCameraViewModels_CollectionChanged;
                MainViewModel.PropertyChanged += MainViewModel_PropertyChanged;
                // This runs after _editButton is assigned and the handlers are attached, so the
                // button state is right from the first display.
                UpdateButtons();

                camerasListBox.SetBinding(
                    LongListSelector.ItemsSourceProperty,
                    new Binding("FavoriteCamerasCollectionViewSource.View"));
            }
        }

        protected override void OnNavigatingFrom(NavigatingCancelEventArgs e)
        {
            // OnNavigatingFrom also runs when the application has expired and nothing was
            // attached. Removing handlers that were never added is harmless.
            camerasListBox.ClearValue(LongListSelector.ItemsSourceProperty);

            camerasListBox.SelectionChanged -= CamerasListBox_SelectionChanged;
            MainViewModel.CamerasViewModel.FavoriteCameraViewModels.CollectionChanged -= FavoriteCameraViewModels_CollectionChanged;
            MainViewModel.PropertyChanged -= MainViewModel_PropertyChanged;
        }

        /// <summary>
        /// Any add, remove or reset of favorites re-evaluates whether editing is possible.
        /// </summary>
        void FavoriteCameraViewModels_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            UpdateButtons();
        }

        private void CamerasListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Navigate to an individual camera
            CameraViewModel selectedCamera = camerasListBox.SelectedItem as CameraViewModel;
            if (selectedCamera != null)
            {
                // The camera is stored on MainViewModel before navigating, so the details page can
                // find it.
                MainViewModel.SelectCamera(true, selectedCamera);
                // Clearing the selection fires SelectionChanged with null, which the check above
                // skips. It also lets the same camera be reopened.
                camerasListBox.SelectedItem = null;
                NavigationService.Navigate(new Uri("/Views/CameraDetailsView.xaml", UriKind.Relative));
            }
        }

        private void CamerasButton_Click(object sender, EventArgs e)
        {
            // Non-filtering mode
            MainViewModel.IsFiltering = false;

            NavigationService.Navigate(new Uri("/Views/CamerasView.xaml", UriKind.Relative));
        }

        private void MapButton_Click(object sender, EventArgs e)
        {
            NavigationService.Navigate(new Uri("/Views/MapView.xaml", UriKind.Relative));
        }

        private void EditButton_Click(object sender, EventArgs e)
        {
            NavigationService.Navigate(new Uri("/Views/EditFavoritesView.xaml", UriKind.Relative));
        }

        private void SettingsMenuItem_Click(object sender, EventArgs e)
        {
            NavigationService.Navigate(new Uri("/Views/SettingsView.xaml", UriKind.Relative));
        }

        private void AboutMenuItem_Click(object sender, EventArgs e)
        {
            NavigationService.Navigate(new Uri("/Views/AboutView.xaml", UriKind.Relative));
        }

        private void UpdateButtons()
        {
            // With zero favorites the edit button is disabled; one or more enables it.
            bool isThereAFavoriteCamera = MainViewModel.CamerasViewModel.FavoriteCameraViewModels.Count > 0;
            _editButton.IsEnabled = isThereAFavoriteCamera;
        }

        void MainViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                // Only IsTrialActive changes trigger a template swap; other property names are
                // ignored.
                case "IsTrialActive":
                    UpdateCameraItemTemplate();
                    break;
            }
        }

        private void UpdateCameraItemTemplate()
        {
            // Example: IsTrialVersion true and IsTrialActive false gives
            // "ExpiredTrialCameraItemTemplate"; the other three combinations give
            // "CameraItemTemplate".
            string cameraItemTemplateName = MainViewModel.IsTrialVersion && !MainViewModel.IsTrialActive ? "ExpiredTrialCameraItemTemplate" : "CameraItemTemplate";
            // The template must exist in App resources as a DataTemplate. Otherwise the list gets
            // null, or the cast throws.
            camerasListBox.ItemTemplate = (DataTemplate)App.Current.Resources[cameraItemTemplateName];
        }
    }
}
