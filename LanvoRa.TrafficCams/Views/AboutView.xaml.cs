/*
 * Code-behind for the About page: shows the assembly version, marked as trial when applicable, and
 * opens a web browser or an email draft when the logos or the feedback button are tapped. Handlers
 * are attached in OnNavigatedTo only when the app is not expired and detached in OnNavigatingFrom.
 * MutableContent exposes the page's Content through IMutablePage.
 */
using System;
using System.Reflection;
using System.Windows;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Tasks;
using LanvoRa.TrafficCams.ViewModels;

namespace LanvoRa.TrafficCams.Views
{
    public partial class AboutView : PhoneApplicationPage, IMutablePage
    {
        #region Constructors

        public AboutView()
        {
            this.InitializeComponent();
            App.Current.CheckForApplicationExpiration(this);
        }

        #endregion

        #region PhoneApplicationPage Members

        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
            // When the app is expired, nothing is attached and the version text stays unset; the
            // detaching in OnNavigatingFrom then has no effect, since removing a handler that was
            // never added does nothing.
            if (!App.Current.MainViewModel.IsApplicationExpired)
            {
                string version = string.Concat("version ", new AssemblyName(Assembly.GetExecutingAssembly().FullName).Version);
                if (App.Current.MainViewModel.IsTrialVersion)
                    version = "trial " + version;

                this.versionTextBlock.Text = version;

                this.trafficLandImage.MouseLeftButtonDown += this.TrafficLandImage_MouseLeftButtonDown;
                this.lanvoRaImage.MouseLeftButtonDown += this.LanvoRaImage_MouseLeftButtonDown;
                this.sendFeedbackButton.Click += this.SendFeedbackButton_Click;
            }
        }

        protected override void OnNavigatingFrom(System.Windows.Navigation.NavigatingCancelEventArgs e)
        {
            this.trafficLandImage.MouseLeftButtonDown -= this.TrafficLandImage_MouseLeftButtonDown;
            this.lanvoRaImage.MouseLeftButtonDown -= this.LanvoRaImage_MouseLeftButtonDown;
            this.sendFeedbackButton.Click -= this.SendFeedbackButton_Click;
        }

        #endregion

        #region Private Members

        private void TrafficLandImage_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Disables the page so further taps are ignored while the task launches; this class
            // never sets IsEnabled back to true.
            this.IsEnabled = false;

            WebBrowserTask browser = new WebBrowserTask();
            browser.URL = "http://www.trafficland.com/";
            browser.Show();
        }

        private void LanvoRaImage_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            this.IsEnabled = false;

            WebBrowserTask browser = new WebBrowserTask();
            browser.URL = "http://www.lanvora.example/";
            browser.Show();
        }

        private void SendFeedbackButton_Click(object sender, RoutedEventArgs e)
        {
            this.IsEnabled = false;

            EmailComposeTask task = new EmailComposeTask();
            task.To = "support@lanvora.example";
            task.Subject = "Traffic Cams " + this.versionTextBlock.Text + " feedback";
            task.Show();
        }

        #endregion

        #region IMutablePage Members

        public UIElement MutableContent
        {
            get { return this.Content; }
            set { this.Content = value; }
        }

        #endregion
    }
}
