/*
 * Shows a camera image that reloads itself on a timer, using two stacked Image elements as a
 * double buffer so the previous frame stays visible until the next one finishes downloading. A new
 * UriSource resets everything and starts a load; each load restarts the timer, and each tick loads
 * again until TimeoutInterval has passed since the first load of the current cycle. At that point
 * the control stops and enters the "TimedOut" visual state. A tap on the image, or the control
 * being loaded again, clears the timeout and starts a fresh cycle.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace LanvoRa.TrafficCams.Controls
{
    public partial class RefreshingImage : UserControl
    {
        /// <summary>
        /// Every change, including one to null, clears both images and restarts the load cycle
        /// through UriSourceChanged.
        /// </summary>
        public static readonly DependencyProperty UriSourceProperty =
                DependencyProperty.Register("UriSource", typeof(Uri), typeof(RefreshingImage),
                new PropertyMetadata(new PropertyChangedCallback(UriSourcePropertyChanged)));

        public Uri UriSource
        {
            get { return (Uri)GetValue(UriSourceProperty); }
            set { SetValue(UriSourceProperty, value); }
        }

        private static void UriSourcePropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            RefreshingImage refreshingImage = (RefreshingImage)obj;
            refreshingImage.UriSourceChanged((Uri)e.NewValue);
        }

        /// <summary>
        /// The delay between reloads, in milliseconds; zero or a negative value means no timer
        /// runs, so the image loads only once.
        /// </summary>
        public static readonly DependencyProperty RefreshIntervalProperty =
                DependencyProperty.Register("RefreshInterval", typeof(int), typeof(RefreshingImage),
                new PropertyMetadata(new PropertyChangedCallback(RefreshIntervalPropertyChanged)));

        public int RefreshInterval
        {
            get { return (int)GetValue(RefreshIntervalProperty); }
            set { SetValue(RefreshIntervalProperty, value); }
        }

        private static void RefreshIntervalPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            RefreshingImage refreshingImage = (RefreshingImage)obj;
            refreshingImage.RestartTimer();
        }

        /// <summary>
        /// When true the timer is stopped, so the image currently shown stays in place and no
        /// timeout is ever reached.
        /// </summary>
        public static readonly DependencyProperty IsRefreshDisabledProperty =
                DependencyProperty.Register("IsRefreshDisabled", typeof(bool), typeof(RefreshingImage),
                new PropertyMetadata(new PropertyChangedCallback(IsRefreshDisabledPropertyChanged)));

        public bool IsRefreshDisabled
        {
            get { return (bool)GetValue(IsRefreshDisabledProperty); }
            set { SetValue(IsRefreshDisabledProperty, value); }
        }

        private static void IsRefreshDisabledPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            RefreshingImage refreshingImage = (RefreshingImage)obj;
            refreshingImage.RestartTimer();
        }

        /// <summary>
        /// Milliseconds, counted from the first load of a cycle, after which refreshing stops; it
        /// defaults to 30000 and is read on each tick, so a change takes effect at the next tick.
        /// </summary>
        public static readonly DependencyProperty TimeoutIntervalProperty =
                DependencyProperty.Register("TimeoutInterval", typeof(int), typeof(RefreshingImage),
                new PropertyMetadata(30000));

        public int TimeoutInterval
        {
            get { return (int)GetValue(TimeoutIntervalProperty); }
            set { SetValue(TimeoutIntervalProperty, value); }
        }

        /// <summary>
        /// The text is copied straight into the timeout text block rather than bound, so the block
        /// changes only when this value changes.
        /// </summary>
        public static readonly DependencyProperty TimeoutMessageProperty =
                DependencyProperty.Register("TimeoutMessage", typeof(string), typeof(RefreshingImage),
                new PropertyMetadata(new PropertyChangedCallback(TimeoutMessagePropertyChanged)));

        public string TimeoutMessage
        {
            get { return (string)GetValue(TimeoutMessageProperty); }
            set { SetValue(TimeoutMessageProperty, value); }
        }

        private static void TimeoutMessagePropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            var control = (RefreshingImage)obj;
            control.timeoutMessageTextBlock.Text = (string)e.NewValue;
        }       

        /// <summary>
        /// Set by the first load of a cycle and cleared whenever a cycle restarts; the timeout is
        /// measured from it, not from the latest load.
        /// </summary>
        private DateTime? _firstLoadTime;
        private DispatcherTimer _timer;
        /// <summary>
        /// Alternates between 0 and 1 and picks which of the two images receives the next bitmap.
        /// </summary>
        private int _nextImageIndex;
        private List<Image> _images;
        /// <summary>
        /// Records that the timer stopped because of the timeout, so a tap or a reload of the
        /// control knows it should restart the cycle.
        /// </summary>
        private bool _isTimedOut;

        public RefreshingImage()
        {
            _timer = new DispatcherTimer();
            _timer.Tick += new EventHandler(Timer_Tick);

            InitializeComponent();

            Loaded += new RoutedEventHandler(RefreshingImage_Loaded);

            // The order matters: index 0 is image1 and index 1 is image2, and the handlers use 1 -
            // index to find the other image.
            _images = new List<Image>();
            _images.Add(image1);
            _images.Add(image2);

            this.image1.ImageOpened += new EventHandler<RoutedEventArgs>(Image_ImageOpened);
            this.image1.ImageFailed += new EventHandler<ExceptionRoutedEventArgs>(Image_ImageFailed);
            this.image1.MouseLeftButtonDown += new MouseButtonEventHandler(Image_MouseLeftButtonDown);

            this.image2.ImageOpened += new EventHandler<RoutedEventArgs>(Image_ImageOpened);
            this.image2.ImageFailed += new EventHandler<ExceptionRoutedEventArgs>(Image_ImageFailed);
            this.image2.MouseLeftButtonDown += new MouseButtonEventHandler(Image_MouseLeftButtonDown);
        }
        
        /// <summary>
        /// Runs each time the control enters the visual tree, such as when the user comes back to
        /// the page.
        /// </summary>
        private void RefreshingImage_Loaded(object sender, RoutedEventArgs e)
        {
            if (_isTimedOut)
            {
                // Back on the page, a timed-out image loads again.
                _firstLoadTime = null;
                LoadImage(UriSource);
            }

            _isTimedOut = false;
            // Passing false switches to "Normal" without playing the transition.
            VisualStateManager.GoToState(this, "Normal", false);
        }

        private void UriSourceChanged(Uri newUriSource)
        {
            // The timer is stopped first so that a tick cannot load the old URI while the control
            // resets.
            _timer.Stop();
            _firstLoadTime = null;
            this.loadingTextBlock.Text = "loading...";
            // Both buffers are cleared, and the brand image stays hidden until a new frame opens.
            this.image1.Source = this.image2.Source = null;
            this.brandImage.Visibility = System.Windows.Visibility.Collapsed;
            _isTimedOut = false;
            VisualStateManager.GoToState(this, "Normal", true);

            LoadImage(newUriSource);
        }

        /// <summary>
        /// Does nothing for a null URI, so the timer is not restarted and the cycle ends there.
        /// </summary>
        private void LoadImage(Uri uriSource)
        {
            Helpers.Logger.Log("--- Loading image {0} with {1}.", _nextImageIndex, uriSource);
            
            if (uriSource != null)
            {
                var image = new BitmapImage();
                // Ignoring the image cache makes each reload fetch a fresh frame instead of
                // returning the cached one for the same URI.
                image.CreateOptions = BitmapCreateOptions.IgnoreImageCache;
                image.UriSource = uriSource;
                _images[_nextImageIndex].Source = image;

                // The next load goes to the other image, so with index 0 this load fills image1
                // and the next one fills image2.
                _nextImageIndex = 1 - _nextImageIndex;

                if (!_firstLoadTime.HasValue)
                {
                    _firstLoadTime = DateTime.Now;
                }

                RestartTimer();
            }
        }

        /// <summary>
        /// Stops the timer and starts it again only when refresh is enabled and the interval is
        /// positive; a value of 5000 gives a tick every five seconds.
        /// </summary>
        private void RestartTimer()
        {
            _timer.Stop();
            var refreshInterval = RefreshInterval;
            if (!IsRefreshDisabled && refreshInterval > 0)
            {
                _timer.Interval = TimeSpan.FromMilliseconds(refreshInterval);
                _timer.Start();
            }
        }

        /// <summary>
        /// Raises the image that just finished to the top, so a slow or failed download never hides
        /// the last good frame.
        /// </summary>
        private void Image_ImageOpened(object sender, RoutedEventArgs e)
        {
            int index = _images.IndexOf((Image)sender);

            _images[index].SetValue(Canvas.ZIndexProperty, 1);
            _images[1 - index].SetValue(Canvas.ZIndexProperty, 0);
            
            brandImage.Visibility = System.Windows.Visibility.Visible;
        }

        /// <summary>
        /// Changes only the loading text; the other image keeps whatever frame it already shows.
        /// </summary>
        private void Image_ImageFailed(object sender, RoutedEventArgs e)
        {
            this.loadingTextBlock.Text = "unavailable";
        }

        private void Timer_Tick(object sender, EventArgs e)
        {
            var currentTime = DateTime.Now;
            // With a 5000 ms interval and the 30000 ms default, ticks reload about every five
            // seconds until one finds more than 30 seconds have passed since _firstLoadTime; only
            // then does the timeout apply.
            if (_firstLoadTime.HasValue && (currentTime - _firstLoadTime.Value).TotalMilliseconds > TimeoutInterval)
            {
                _timer.Stop();
                _isTimedOut = true;
                VisualStateManager.GoToState(this, "TimedOut", true);
            }
            else
            {
                LoadImage(UriSource);
            }
        }

        /// <summary>
        /// Tapping does something only after a timeout, and it then starts a fresh cycle with a new
        /// first-load time.
        /// </summary>
        private void Image_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (_isTimedOut)
            {
                _isTimedOut = false;
                VisualStateManager.GoToState(this, "Normal", true);
                _firstLoadTime = null;
                LoadImage(UriSource);
            }
        }
    }
}
