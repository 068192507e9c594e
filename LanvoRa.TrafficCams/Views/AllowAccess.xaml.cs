/*
 * Page that asks the user to allow location use. The constructor has App check for expiry, and App
 * may swap the whole page content for the expiry control through MutableContent. Button handlers
 * are attached on each arrival and removed on each departure. Allow turns on both location flags
 * in the shared view model before returning; cancel returns without changes.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using LanvoRa.TrafficCams.ViewModels;

namespace LanvoRa.TrafficCams.Views
{
    public partial class AllowAccess : PhoneApplicationPage, IMutablePage
    {
        /// <summary>
        /// Inherited from the root frame, whose DataContext App sets to the shared MainViewModel.
        /// </summary>
        private MainViewModel MainViewModel
        {
            get
            {
                return DataContext as MainViewModel;
            }
        }

        /// <summary>
        /// Exposes the page's Content so App can replace it with the expiry control without knowing
        /// the page type.
        /// </summary>
        public UIElement MutableContent
        {
            get
            {
                return Content;
            }
            set
            {
                Content = value;
            }
        }

        public AllowAccess()
        {
            InitializeComponent();

            App.Current.CheckForApplicationExpiration(this);
        }

        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
            // When expired, the buttons are no longer on screen, so no handlers are attached.
            if (!MainViewModel.IsApplicationExpired)
            {
                this.privacyStatementLink.Click += new RoutedEventHandler(PrivacyStatementLink_Click);
                this.allowButton.Click += new RoutedEventHandler(AllowButton_Click);
                this.cancelButton.Click += new RoutedEventHandler(CancelButton_Click);
            }
        }

        /// <summary>
        /// Detaching here pairs with OnNavigatedTo, so coming back to the page does not attach each
        /// handler twice; removing a handler that was never added does nothing.
        /// </summary>
        protected override void OnNavigatingFrom(System.Windows.Navigation.NavigatingCancelEventArgs e)
        {
            this.privacyStatementLink.Click -= PrivacyStatementLink_Click;
            this.allowButton.Click -= AllowButton_Click;
            this.cancelButton.Click -= CancelButton_Click;
        }

        private void PrivacyStatementLink_Click(object sender, RoutedEventArgs e)
        {
            // Disabling the page stops repeated taps while the browser task launches.
            IsEnabled = false;
            var task = new Microsoft.Phone.Tasks.WebBrowserTask { URL = "http://www.vendor.example/products/trafficcams/privacy.php" };
            task.Show();
        }

        private void AllowButton_Click(object sender, RoutedEventArgs e)
        {
            // Access is granted before tracking is switched on, then the page returns to the
            // previous one.
            MainViewModel.AllowAccessToLocation = true;
            MainViewModel.IsTrackingLocation = true;
            NavigationService.GoBack();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            NavigationService.GoBack();
        }
    }
}
