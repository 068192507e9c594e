/*
 * Code-behind for a settings page that wires up its privacy link and cache-clearing button only
 * while the page is shown and the app has not expired. Handlers are attached in OnNavigatedTo and
 * detached in OnNavigatingFrom, so repeated visits never stack duplicate subscriptions. Clearing
 * the cache rewrites the current user settings through the persistence service with the clear flag
 * set, which deletes every stored file except settings and favorites.
 */
namespace LanvoRa.TrafficCams.Views
{
    using System.Windows;
    using System.Windows.Navigation;
    using Microsoft.Phone.Tasks;
    using LanvoRa.Framework;
    using LanvoRa.TrafficCams.Backend.Models;
    using LanvoRa.TrafficCams.Backend.Services.LocalDataPersistence;
    using LanvoRa.TrafficCams.ViewModels;

    public partial class SettingsView : IMutablePage
    {
        public SettingsView()
        {
            this.InitializeComponent();

            App.Current.CheckForApplicationExpiration(this);
        }

        /// <summary>
        /// Lets code that holds the page as an IMutablePage replace its whole content.
        /// </summary>
        public UIElement MutableContent
        {
            get
            {
                return this.Content;
            }

            set
            {
                this.Content = value;
            }
        }

        private MainViewModel MainViewModel
        {
            get
            {
                return this.DataContext as MainViewModel;
            }
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            // Back from the privacy statement's browser, the page is usable again.
            this.IsEnabled = true;

            // On an expired app the handlers are never attached, so both controls do nothing when
            // clicked.
            if (!this.MainViewModel.IsApplicationExpired)
            {
                this.privacyStatementLink.Click += this.PrivacyStatementLink_Click;
                this.clearCacheButton.Click += this.ClearCacheButton_Click;
            }
        }

        protected override void OnNavigatingFrom(NavigatingCancelEventArgs e)
        {
            // Removing a handler that was never added has no effect, so this is correct even when
            // the expired branch skipped attaching.
            this.privacyStatementLink.Click -= this.PrivacyStatementLink_Click;
            this.clearCacheButton.Click -= this.ClearCacheButton_Click;
        }

        private void PrivacyStatementLink_Click(object sender, RoutedEventArgs e)
        {
            this.IsEnabled = false;

            var task = new WebBrowserTask
            {
                URL = "http://www.vendor.example/products/trafficcams/privacy.php"
            };

            task.Show();
        }

        private void ClearCacheButton_Click(object sender, RoutedEventArgs e)
        {
            var persistenceService = IoC.GetInstance<ILocalDataPersistenceService>();
            // The settings are rewritten in the same call that deletes the other files, so the
            // user's settings survive the clear.
            persistenceService.PersistUserSettings(this.MainViewModel.UserSettings, true);
        }
    }
}
