/*
 * Shows the selected camera's image full size in a RefreshingImage and sets the state of the
 * previous, add-favorite and next buttons from the shared MainViewModel held in DataContext.
 * OnNavigatedTo binds the image to the selected camera. For a trial that is no longer active it
 * shows a placeholder and a buy link instead, then subscribes to PropertyChanged. OnNavigatingFrom
 * undoes every binding and subscription. UpdateAppBarButtons is the one place that enables or
 * disables the buttons, and it needs the button fields that OnNavigatedTo assigns.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using Microsoft.Phone.Tasks;
using LanvoRa.TrafficCams.ViewModels;

namespace LanvoRa.TrafficCams.Views
{
    public partial class CameraDetailsView : PhoneApplicationPage, IMutablePage
    {
        private ApplicationBarIconButton _previousButton;
        private ApplicationBarIconButton _addFavoriteButton;
        private ApplicationBarIconButton _nextButton;

        private MainViewModel MainViewModel
        {
            get { return this.DataContext as MainViewModel; }
        }

        #region Constructors

        public CameraDetailsView()
        {
            this.InitializeComponent();

            App.Current.CheckForApplicationExpiration(this);
        }

        #endregion

        #region Interface Implementations

        /// <summary>
        /// Lets code holding the page as IMutablePage read or replace its Content.
        /// </summary>
        public UIElement MutableContent
        {
            get { return base.Content; }
            set { base.Content = value; }
        }

        #endregion

        #region Protected Methods - PhoneApplicationPage

        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
            // When the application has expired nothing is bound or subscribed, so the button
            // fields stay null for this visit.
            if (!this.MainViewModel.IsApplicationExpired)
            {
                this.MainViewModel.CurrentScreen = Screen.CameraDetails;

                // Buttons are taken by position and match the XAML order previous, add favorite,
                // next. Reordering the XAML buttons would change which button each field controls.
                this._previousButton = (ApplicationBarIconButton)this.ApplicationBar.Buttons[0];
                this._addFavoriteButton = (ApplicationBarIconButton)this.ApplicationBar.Buttons[1];
                this._nextButton = (ApplicationBarIconButton)this.ApplicationBar.Buttons[2];

                // A trial version whose trial is no longer active gets the static placeholder
                // instead of the camera feed. The tap handler attached here is removed in
                // OnNavigatingFrom.
                if (this.MainViewModel.IsTrialVersion && !this.MainViewModel.IsTrialActive)
                {
                    this.image.UriSource = new Uri("../Images/StaticBig.jpg", UriKind.Relative);
                    this.trialMessage.Visibility = Visibility.Visible;
                    this.trialMessage.MouseLeftButtonDown += this.TrialMessage_MouseLeftButtonDown;
                }
                else
                {
                    this.image.SetBinding(Controls.RefreshingImage.UriSourceProperty,
                        new System.Windows.Data.Binding("SelectedCameraViewModel.FullImageUri"));
                }

                // Refresh rate and the disabled flag are bound in both cases, using paths relative
                // to the MainViewModel DataContext.
                this.image.SetBinding(Controls.RefreshingImage.RefreshIntervalProperty,
                    new System.Windows.Data.Binding("SelectedCameraViewModel.Camera.RefreshRate"));

                this.image.SetBinding(Controls.RefreshingImage.IsRefreshDisabledProperty,
                    new System.Windows.Data.Binding("SelectedCameraViewModel.Camera.IsDisabled"));

                // Must come after the button fields are assigned above.
                this.UpdateAppBarButtons();

                this.MainViewModel.PropertyChanged += this.MainViewModel_PropertyChanged;
            }
        }

        protected override void OnNavigatingFrom(System.Windows.Navigation.NavigatingCancelEventArgs e)
        {
            // Bindings are cleared first, so the IsRefreshDisabled true set afterwards stays as a
            // local value and the image stops refreshing once the page is left.
            this.image.ClearValue(Controls.RefreshingImage.UriSourceProperty);
            this.image.ClearValue(Controls.RefreshingImage.RefreshIntervalProperty);
            this.image.ClearValue(Controls.RefreshingImage.IsRefreshDisabledProperty);
            this.image.IsRefreshDisabled = true;
            
            // Removing a handler that was never added, as after an expired-application visit, has
            // no effect.
            this.trialMessage.MouseLeftButtonDown -= this.TrialMessage_MouseLeftButtonDown;
            this.MainViewModel.PropertyChanged -= this.MainViewModel_PropertyChanged;
        }

        #endregion

        #region Event Handlers

        void TrialMessage_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Disabling the page blocks further taps while the Marketplace detail page opens.
            this.IsEnabled = false;
            MarketplaceDetailTask marketplaceDetailTask = new MarketplaceDetailTask();
            marketplaceDetailTask.Show();
        }

        private void MainViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            this.UpdateAppBarButtons();
        }

        private void PreviousButton_Click(object sender, EventArgs e)
        {
            this.MainViewModel.SelectPreviousCamera();
            this.UpdateAppBarButtons();
        }

        private void AddFavoriteButton_Click(object sender, EventArgs e)
        {
            // Buttons are refreshed right after, so add favorite turns off once the selection
            // reports IsFavorite.
            this.MainViewModel.CamerasViewModel.AddFavorite(this.MainViewModel.SelectedCameraViewModel);
            this.UpdateAppBarButtons();
        }

        private void NextButton_Click(object sender, EventArgs e)
        {
            this.MainViewModel.SelectNextCamera();
            this.UpdateAppBarButtons();
        }

        #endregion

        #region Private Methods

        private void UpdateAppBarButtons()
        {
            // isValid short-circuits the next line, so IsFavorite is read only when a camera is
            // selected.
            bool isValid = (this.MainViewModel != null) && (this.MainViewModel.SelectedCameraViewModel != null);

            this._previousButton.IsEnabled = isValid;
            this._addFavoriteButton.IsEnabled = isValid && !this.MainViewModel.SelectedCameraViewModel.IsFavorite;
            this._nextButton.IsEnabled = isValid;
        }

        #endregion
    }
}
