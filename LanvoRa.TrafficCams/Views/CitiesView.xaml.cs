/*
 * Shows the states and cities list and sends the chosen city back to the previous page. Each
 * navigation to the page binds the list and subscribes to selection, and navigating away clears
 * both. If the application has expired, neither is set up. Picking a city hands it to
 * MainViewModel.GoToCity and then navigates back.
 */
using Microsoft.Phone.Controls;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Navigation;
using LanvoRa.TrafficCams.ViewModels;

namespace LanvoRa.TrafficCams.Views
{
    public partial class CitiesView : PhoneApplicationPage, IMutablePage
    {
        /// <summary>
        /// This is null when DataContext is not a MainViewModel. OnNavigatedTo dereferences it, so
        /// the DataContext must be set by then.
        /// </summary>
        private MainViewModel MainViewModel { get { return DataContext as MainViewModel; } }

        public UIElement MutableContent
        {
            get { return Content; }
            set { Content = value; }
        }

        public CitiesView()
        {
            InitializeComponent();

            App.Current.CheckForApplicationExpiration(this);
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            if (!MainViewModel.IsApplicationExpired)
            {
                // The path resolves against the page's DataContext. The binding is rebuilt on each
                // visit because OnNavigatingFrom clears it.
                citiesListBox.SetBinding(
                    LongListSelector.ItemsSourceProperty,
                    new Binding("StatesCollectionViewSource.View"));

                citiesListBox.SelectionChanged += CitiesListBox_SelectionChanged;
            }
        }

        protected override void OnNavigatingFrom(NavigatingCancelEventArgs e)
        {
            citiesListBox.ClearValue(LongListSelector.ItemsSourceProperty);

            citiesListBox.SelectionChanged -= CitiesListBox_SelectionChanged;
        }

        private void CitiesListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Navigate to a city on a map
            CityViewModel selectedCity = citiesListBox.SelectedItem as CityViewModel;
            // Clearing SelectedItem raises SelectionChanged again with null, and this check
            // ignores that second call.
            if (selectedCity != null)
            {
                MainViewModel.GoToCity(selectedCity);
                // Clearing the selection lets the same city be picked again on a later visit.
                citiesListBox.SelectedItem = null;
                NavigationService.GoBack();
            }
        }
    }
}
