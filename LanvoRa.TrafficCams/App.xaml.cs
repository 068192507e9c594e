using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using LanvoRa.TrafficCams.ViewModels;
using LanvoRa.Framework;

namespace LanvoRa.TrafficCams
{
    public partial class App : Application
    {
        private bool phoneApplicationInitialized = false;

        public static new App Current
        {
            get
            {
                return (App)Application.Current;
            }
        }

        public PhoneApplicationFrame RootFrame { get; private set; }

        public MainViewModel MainViewModel { get; private set; }

        public App()
        {
            Helpers.Logger.Log("============ App constructor =============");

            UnhandledException += new EventHandler<ApplicationUnhandledExceptionEventArgs>(Application_UnhandledException);

            ThreadHelper.InitializeWithDispatcher(Deployment.Current.Dispatcher);

            InitializeInversionOfControl();

            InitializeComponent();            

            InitializePhoneApplication();
        }

        public bool CheckForApplicationExpiration(PhoneApplicationPage page)
        {
            if (MainViewModel.IsApplicationExpired)
            {
                ShowApplicationExpired(page);
                return true;
            }
            else
            {
                MainViewModel.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler((sender, e) =>
                {
                    if (e.PropertyName == "IsApplicationExpired" && MainViewModel.IsApplicationExpired)
                    {
                        ShowApplicationExpired(page);
                    }
                });
                return false;
            }
        }        

        // Code to execute when the application is launching (eg, from Start)
        // This code will not execute when the application is reactivated
        private void Application_Launching(object sender, LaunchingEventArgs e)
        {
            Helpers.Logger.Log("------- Launching -------");
            MainViewModel.IsFiltering = false;
        }

        // Code to execute when the application is activated (brought to foreground)
        // This code will not execute when the application is first launched
        private void Application_Activated(object sender, ActivatedEventArgs e)
        {
            Helpers.Logger.Log("------- Activated -------");
        }

        // Code to execute when the application is deactivated (sent to background)
        // This code will not execute when the application is closing
        private void Application_Deactivated(object sender, DeactivatedEventArgs e)
        {
            MainViewModel.SaveUserSettings(synchronous: true);

            Helpers.Logger.Log("------- Deactivated -------");
        }

        // Code to execute when the application is closing (eg, user hit Back)
        // This code will not execute when the application is deactivated
        private void Application_Closing(object sender, ClosingEventArgs e)
        {
            MainViewModel.SaveUserSettings(synchronous: true);
            MainViewModel.Shutdown();

            Helpers.Logger.Log("------- Closing -------");
        }

        // Code to execute if a navigation fails
        private void RootFrame_NavigationFailed(object sender, NavigationFailedEventArgs e)
        {
            if (System.Diagnostics.Debugger.IsAttached)
            {
                // A navigation has failed; break into the debugger
                System.Diagnostics.Debugger.Break();
            }
        }

        // Code to execute on Unhandled Exceptions
        private void Application_UnhandledException(object sender, ApplicationUnhandledExceptionEventArgs e)
        {
            if (System.Diagnostics.Debugger.IsAttached)
            {
                // An unhandled exception has occurred; break into the debugger
                System.Diagnostics.Debugger.Break();
            }
        }

        private void InitializeInversionOfControl()
        {
            IoC.RegisterInstance(typeof(Backend.Services.DataAccess.IDataAccessService), new Services.DataAccess.ProductionDataAccessServiceJson());
            IoC.RegisterInstance(typeof(Backend.Services.Location.ILocationService), new Services.Location.ProductionLocationService());
            IoC.RegisterInstance(typeof(Backend.Services.LocalDataPersistence.ILocalDataPersistenceService), new Services.LocalDataPersistence.ProductionLocalDataPersistenceService());
            IoC.RegisterInstance(typeof(IBackend), new Backend.Backend.ServerBackend());
            IoC.RegisterInstance(typeof(ITimerService), new Services.Dispatcher.TimerService());
            IoC.RegisterInstance(typeof(Backend.Services.Timing.ICameraDistanceTimeService), new Services.Timing.CameraDistanceTimeService());
        }

        // Do not add any additional code to this method.
        private void InitializePhoneApplication()
        {
            if (phoneApplicationInitialized)
                return;

            // Create the frame but don't set it as RootVisual yet; this allows the splash
            // screen to remain active until the application is ready to render.
            RootFrame = new PhoneApplicationFrame();
            this.RootFrame.Navigated += this.RootFrame_Navigated;
            this.RootFrame.NavigationFailed += this.RootFrame_NavigationFailed;

            MainViewModel = new MainViewModel();

            RootFrame.DataContext = MainViewModel;

            phoneApplicationInitialized = true;
        }

        // Do not add any additional code to this method.
        private void RootFrame_Navigating(object sender, NavigatingCancelEventArgs e)
        {
        }

        // Do not add any additional code to this method.
        private void RootFrame_Navigated(object sender, NavigationEventArgs e)
        {
            // Set the root visual to allow the application to render.
            if (RootVisual != RootFrame)
                RootVisual = RootFrame;

            // Remove the handler because it is no longer necessary.
            RootFrame.Navigated -= this.RootFrame_Navigated;
        }

        private static void ShowApplicationExpired(PhoneApplicationPage page)
        {
            if (page != null)
            {
                page.ApplicationBar = null;
            }
            var mutablePage = page as IMutablePage;
            if (mutablePage != null)
            {
                mutablePage.MutableContent = new Controls.ApplicationExpiredControl();
            }
        }

        private void CameraItemTemplate_ImageFailed(object sender, RoutedEventArgs e)
        {
            var image = (FrameworkElement)sender;
            var grid = image.Parent as Grid;
            if (grid != null)
            {
                var textBlock = grid.Children[0] as TextBlock;
                if (textBlock != null)
                {
                    textBlock.Text = "unavailable";
                }
            }
        }
    }
}
