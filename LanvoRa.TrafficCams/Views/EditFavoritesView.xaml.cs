/*
 * Lets the user edit the favorite cameras list by checking items in a LongListSelector and then
 * using the application bar to move the checked favorites up or down or delete them. OnNavigatedTo
 * fetches the three buttons by position, clears old checks and binds the list, and
 * OnNavigatingFrom removes that binding again. Checkbox handlers queue UpdateButtons on the
 * dispatcher, which sets each button's enabled state from CamerasViewModel. All state is reached
 * through the MainViewModel read from the page's DataContext.
 */
using System;
using System.Linq;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using LanvoRa.TrafficCams.ViewModels;

namespace LanvoRa.TrafficCams.Views
{
    public partial class EditFavoritesView : IMutablePage
    {
        private ApplicationBarIconButton _moveUpButton;
        private ApplicationBarIconButton _moveDownButton;
        private ApplicationBarIconButton _deleteButton;

        /// <summary>
        /// This is null when the DataContext is not a MainViewModel, and UpdateButtons is the only
        /// member that checks for that.
        /// </summary>
        private MainViewModel MainViewModel
        {
            get { return DataContext as MainViewModel; }
        }

        public EditFavoritesView()
        {
            InitializeComponent();
            App.Current.CheckForApplicationExpiration(this);
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            // When the application has expired, the page sets up nothing, so the button fields and
            // the list binding stay unset.
            if (!MainViewModel.IsApplicationExpired)
            {
                // A trial that is no longer active swaps in the expired-trial item template before
                // the list is bound.
                if (MainViewModel.IsTrialVersion && !MainViewModel.IsTrialActive)
                {
                    camerasListBox.ItemTemplate =
                        (System.Windows.DataTemplate) Resources["ExpiredTrialCameraItemTemplate"];
                }

                // Buttons are taken by position, so the application bar must declare them in the
                // order up, down, delete.
                _moveUpButton = (ApplicationBarIconButton) ApplicationBar.Buttons[0];
                _moveDownButton = (ApplicationBarIconButton) ApplicationBar.Buttons[1];
                _deleteButton = (ApplicationBarIconButton) ApplicationBar.Buttons[2];

                // Make sure we get rid of all old page state; checked items remain
                // stored across navigations.
                foreach (CameraViewModel cameraViewModel in MainViewModel.CamerasViewModel.FavoriteCameraViewModels)
                {
                    cameraViewModel.IsChecked = false;
                }

                // The source is rebound on every arrival because OnNavigatingFrom clears it.
                camerasListBox.SetBinding(
                    LongListSelector.ItemsSourceProperty,
                    new System.Windows.Data.Binding("FavoriteCamerasCollectionViewSource.View"));
            }
        }

        protected override void OnNavigatingFrom(NavigatingCancelEventArgs e)
        {
            // Unbind so that we do not clean up the data in the collection; LongListSelector
            // is messing with it on exit.
            camerasListBox.ClearValue(LongListSelector.ItemsSourceProperty);
        }

        private void MoveUpButton_Click(object sender, EventArgs e)
        {
            MainViewModel.CamerasViewModel.MoveCheckedFavoriteUp();

            // After the move, the first checked favorite in list order is the one brought into
            // view if the list is not already showing it.
            CameraViewModel firstCheckedViewModel =
                MainViewModel.CamerasViewModel.FavoriteCameraViewModels
                .Where(c => c.IsChecked)
                .ToList().First();

            if (!camerasListBox.GetItemsInView().Contains(firstCheckedViewModel))
            {
                camerasListBox.AnimateTo(firstCheckedViewModel);
            }
        }

        private void MoveDownButton_Click(object sender, EventArgs e)
        {
            MainViewModel.CamerasViewModel.MoveCheckedFavoriteDown();

            // Reversing before First picks the last checked favorite in list order.
            CameraViewModel lastCheckedViewModel =
                MainViewModel.CamerasViewModel.FavoriteCameraViewModels
                .Where(c => c.IsChecked)
                .Reverse()
                .ToList().First();

            if (!camerasListBox.GetItemsInView().Contains(lastCheckedViewModel))
            {
                // Scrolls to the item five places above it, clamped at zero: index 8 targets index
                // 3, and index 2 targets index 0.
                int newIndex = Math.Max(0,
                    MainViewModel.CamerasViewModel.FavoriteCameraViewModels.IndexOf(lastCheckedViewModel) - 5);
                CameraViewModel newItem = MainViewModel.CamerasViewModel.FavoriteCameraViewModels[newIndex];
                camerasListBox.AnimateTo(newItem);
            }
        }

        private void DeleteButton_Click(object sender, EventArgs e)
        {
            int count =
                MainViewModel.CamerasViewModel.FavoriteCameraViewModels
                .Where(c => c.IsChecked)
                .ToList().Count;

            if (count > 0)
            {
                // One checked item asks "Delete favorite?"; three ask "Delete 3 favorites?".
                string title = (count == 1) ? "Delete favorite?" : string.Format("Delete {0} favorites?", count);

                if (System.Windows.MessageBox.Show(
                    title, "Delete", System.Windows.MessageBoxButton.OKCancel)
                    == System.Windows.MessageBoxResult.OK)
                {
                    // The checked items are copied to a list first so that removals made by
                    // RemoveFavorite do not change the sequence being walked.
                    foreach (CameraViewModel cameraViewModel in
                        MainViewModel.CamerasViewModel.FavoriteCameraViewModels
                            .Where(c => c.IsChecked)
                            .ToList())
                    {
                        MainViewModel.CamerasViewModel.RemoveFavorite(cameraViewModel);
                    }

                    if (MainViewModel.CamerasViewModel.FavoriteCameraViewModels.Count == 0)
                    {
                        // Because we're within an async operation reponse handler and
                        // navigating toward the current page, we may lose the navigation;
                        // try to avoid this with a dispatcher call.
                        Dispatcher.BeginInvoke(NavigationService.GoBack);
                    }
                    else
                    {
                        // The remaining favorites may call for different button states, so they
                        // are recalculated here.
                        UpdateButtons();
                    }
                }
            }
        }

        private void CheckBox_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            // Don't know how to bind a button IsEnabled property.
            Dispatcher.BeginInvoke(UpdateButtons);
        }

        /// <summary>
        /// This is deferred like the checked handler, so the button states are read after this
        /// event finishes.
        /// </summary>
        private void CheckBox_Unchecked(object sender, System.Windows.RoutedEventArgs e)
        {
            Dispatcher.BeginInvoke(UpdateButtons);
        }

        private void UpdateButtons()
        {
            if (MainViewModel != null)
            {
                // Each button's enabled state follows the matching Can query on CamerasViewModel.
                _deleteButton.IsEnabled = MainViewModel.CamerasViewModel.CanDeleteFavorite();
                _moveUpButton.IsEnabled = MainViewModel.CamerasViewModel.CanMoveFavoriteUp();
                _moveDownButton.IsEnabled = MainViewModel.CamerasViewModel.CanMoveFavoriteDown();
            }
        }

        // For IMutablePage.
        public System.Windows.UIElement MutableContent
        {
            // Exposes the page's whole Content so that code holding the page as an IMutablePage
            // can read or replace it.
            get { return base.Content; }
            set { base.Content = value; }
        }
    }
}
