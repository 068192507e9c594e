/*
 * Shows the map at the MainViewModel's location and zoom, with the cameras as pushpins while the
 * map is zoomed in enough, and the current position while tracking. The user's moves go back to
 * MainViewModel: SetCurrentMapTargetLocation while the map pans, CurrentMapLocation and
 * CurrentMapZoom once it settles. A pushpin's tap shows its camera's name and distance; a tap on
 * those opens the camera's details. The "locate me" menu item toggles tracking, and asking for
 * tracking without access to the location opens the access page.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Data;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Controls.Maps;
using Microsoft.Phone.Shell;
using LanvoRa.TrafficCams.Controls;
using LanvoRa.TrafficCams.ViewModels;

namespace LanvoRa.TrafficCams.Views
{
    public partial class MapView : PhoneApplicationPage, IMutablePage
    {
        private ApplicationBarMenuItem _locateMeMenuItem;

        /// <summary>
        /// Null when the DataContext is not a MainViewModel; every handler below dereferences it
        /// without a check.
        /// </summary>
        private MainViewModel MainViewModel
        {
            get { return DataContext as MainViewModel; }
        }

        /// <summary>
        /// Reads and writes the page's own Content, so a replacement removes the map and both
        /// layers from view.
        /// </summary>
        public UIElement MutableContent
        {
            get { return Content; }
            set { Content = value; }
        }

        public MapView()
        {
            InitializeComponent();

            // Called after InitializeComponent, so the page's XAML content already exists when
            // this page is handed over as an IMutablePage.
            App.Current.CheckForApplicationExpiration(this);
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            // On an expired app nothing is attached; OnNavigatingFrom still removes the handlers,
            // and removing handlers that were never added does nothing.
            if (!MainViewModel.IsApplicationExpired)
            {
                MainViewModel.CurrentScreen = Screen.Map;

                map.Center = MainViewModel.CurrentMapLocation;
                map.ZoomLevel = MainViewModel.CurrentMapZoom;
                map.MapPan += Map_MapPan;
                map.ViewChangeEnd += Map_ViewChangeEnd;

                // The path is read from the page's DataContext, so the layer shows that collection
                // source's filtered, sorted view; OnNavigatingFrom clears this binding.
                camerasLayer.SetBinding(MapPushpinLayer.PlacesProperty, new Binding("MapCamerasCollectionViewSource.View"));
                camerasLayer.PushpinClick += CamerasLayer_PushpinClick;
                camerasLayer.PushpinDetailsClick += CamerasLayer_PushpinDetailsClick;
                // MainViewModel is itself the place here, so this layer's one pin follows its
                // Location and IsDisabled.
                locationLayer.Places = new IPlace[] { MainViewModel };

                // Assumes the locate-me item is first among the page's menu items; reordering them
                // would relabel another item.
                _locateMeMenuItem = (ApplicationBarMenuItem)ApplicationBar.MenuItems[0];
                UpdateLocateMeMenuItem();

                MainViewModel.PropertyChanged += MainViewModel_PropertyChanged;
                MainViewModel.NeedAccessToLocation += MainViewModel_NeedAccessToLocation;
            }
        }

        /// <summary>
        /// Undoes each subscription of OnNavigatedTo; without it, coming back to the page would
        /// attach every handler again and each event would be handled twice.
        /// </summary>
        protected override void OnNavigatingFrom(NavigatingCancelEventArgs e)
        {
            map.MapPan -= Map_MapPan;
            map.ViewChangeEnd -= Map_ViewChangeEnd;

            camerasLayer.ClearValue(MapPushpinLayer.PlacesProperty);
            camerasLayer.PushpinClick -= CamerasLayer_PushpinClick;
            camerasLayer.PushpinDetailsClick -= CamerasLayer_PushpinDetailsClick;
            locationLayer.Places = null;

            MainViewModel.PropertyChanged -= MainViewModel_PropertyChanged;
            MainViewModel.NeedAccessToLocation -= MainViewModel_NeedAccessToLocation;
        }

        /// <summary>
        /// TargetCenter is where the pan will end, so MainViewModel gets the destination before the
        /// map arrives there.
        /// </summary>
        private void Map_MapPan(object sender, MapDragEventArgs e)
        {
            MainViewModel.SetCurrentMapTargetLocation(map.TargetCenter);
        }

        private void Map_ViewChangeEnd(object sender, MapEventArgs e)
        {
            // If MainViewModel raises PropertyChanged for these, MainViewModel_PropertyChanged
            // writes them back to the map, here the very values just read.
            MainViewModel.CurrentMapLocation = map.Center;
            MainViewModel.CurrentMapZoom = map.ZoomLevel;
        }

        /// <summary>
        /// Names are matched as plain strings, so a renamed property in MainViewModel stops
        /// reaching the map without an error; other names are ignored.
        /// </summary>
        private void MainViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "CurrentMapLocation":
                    map.Center = MainViewModel.CurrentMapLocation;
                    break;
                case "CurrentMapZoom":
                    map.ZoomLevel = MainViewModel.CurrentMapZoom;
                    break;
                case "IsTrackingLocation":
                    UpdateLocateMeMenuItem();
                    break;
            }
        }

        private void MainViewModel_NeedAccessToLocation(object sender, EventArgs e)
        {
            NavigationService.Navigate(new Uri("/Views/AllowAccess.xaml", UriKind.Relative));
        }

        /// <summary>
        /// The paths are read from the tapped place, so a CameraViewModel shows its camera's name
        /// over a line such as "2.5 mi away - Camera is located in the median"; true adds the
        /// arrow.
        /// </summary>
        private void CamerasLayer_PushpinClick(object sender, PushpinEventArgs e)
        {
            camerasLayer.ShowPushpinDetails(e.Place, "Camera.Name", "DistanceStatusMessage", true);
        }

        private void CamerasLayer_PushpinDetailsClick(object sender, PushpinEventArgs e)
        {
            // Only a CameraViewModel place opens details; the camera is selected on MainViewModel
            // before the details page is navigated to.
            CameraViewModel cameraViewModel = e.Place as CameraViewModel;
            if (cameraViewModel != null)
            {
                MainViewModel.SelectCamera(false, cameraViewModel);
                NavigationService.Navigate(new Uri("/Views/CameraDetailsView.xaml", UriKind.Relative));
            }
        }

        private void LocateMeMenuItem_Click(object sender, EventArgs e)
        {
            // The label is not set here; it changes through the IsTrackingLocation case of
            // MainViewModel_PropertyChanged when the view model reports the change.
            MainViewModel.IsTrackingLocation = !MainViewModel.IsTrackingLocation;
        }

        private void UpdateLocateMeMenuItem()
        {
            _locateMeMenuItem.Text = MainViewModel.IsTrackingLocationMessage;
        }

        private void CamerasButton_Click(object sender, EventArgs e)
        {
            NavigationService.Navigate(new Uri("/Views/CamerasView.xaml", UriKind.Relative));
        }

        private void CitiesButton_Click(object sender, EventArgs e)
        {
            NavigationService.Navigate(new Uri("/Views/CitiesView.xaml", UriKind.Relative));
        }

        private void FavoritesButton_Click(object sender, EventArgs e)
        {
            NavigationService.Navigate(new Uri("/Views/FavoritesView.xaml", UriKind.Relative));
        }
    }
}
