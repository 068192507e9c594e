/*
 * The start of the app here, in place of the phone's: it does what App does (the UI thread's
 * dispatcher handed to ThreadHelper, the services registered, MainViewModel created, Launching),
 * runs the dispatcher until loading ends, and prints what the cameras page and the cities page
 * show. Given a city's name, it chooses that city as the cities page does and prints the cameras
 * again. It saves and shuts down as Closing does.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows.Threading;
using LanvoRa.Framework;
using LanvoRa.TrafficCams.ViewModels;

namespace LanvoRa.TrafficCams.Stubs
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            var mainViewModel = Launch();
            WaitWhileLoading(mainViewModel);

            PrintCameras(mainViewModel);
            Console.WriteLine("cities");
            foreach (StateViewModel stateViewModel in mainViewModel.StatesCollectionViewSource.View)
            {
                Console.WriteLine("  " + stateViewModel.Key);
                foreach (var cityViewModel in stateViewModel)
                    Console.WriteLine("    " + cityViewModel.City.Name);
            }

            int result = 0;
            if (args.Length > 0)
            {
                var city = mainViewModel.CitiesViewModel.CityViewModels.FirstOrDefault(c => string.Equals(c.City.Name, args[0], StringComparison.OrdinalIgnoreCase));
                if (city == null)
                {
                    Console.Error.WriteLine("No city is named " + args[0] + ".");
                    result = 1;
                }
                else
                {
                    mainViewModel.GoToCity(city);
                    WaitWhileLoading(mainViewModel);
                    PrintCameras(mainViewModel);
                }
            }

            Close(mainViewModel);
            return result;
        }

        /// <summary>
        /// What App does at the start, on the calling thread as the UI thread.
        /// </summary>
        public static MainViewModel Launch()
        {
            ThreadHelper.InitializeWithDispatcher(Dispatcher.CurrentDispatcher);

            // As App.InitializeInversionOfControl registers them.
            IoC.RegisterInstance(typeof(Backend.Services.DataAccess.IDataAccessService), new Services.DataAccess.ProductionDataAccessServiceJson());
            IoC.RegisterInstance(typeof(Backend.Services.Location.ILocationService), new Services.Location.ProductionLocationService());
            IoC.RegisterInstance(typeof(Backend.Services.LocalDataPersistence.ILocalDataPersistenceService), new Services.LocalDataPersistence.ProductionLocalDataPersistenceService());
            IoC.RegisterInstance(typeof(IBackend), new Backend.Backend.ServerBackend());
            IoC.RegisterInstance(typeof(ITimerService), new Services.Dispatcher.TimerService());
            IoC.RegisterInstance(typeof(Backend.Services.Timing.ICameraDistanceTimeService), new Services.Timing.CameraDistanceTimeService());

            var mainViewModel = new MainViewModel();
            // Launching
            mainViewModel.IsFiltering = false;
            return mainViewModel;
        }

        /// <summary>
        /// What App does on Closing.
        /// </summary>
        public static void Close(MainViewModel mainViewModel)
        {
            mainViewModel.SaveUserSettings(synchronous: true);
            mainViewModel.Shutdown();
        }

        /// <summary>
        /// Runs the UI thread's dispatcher until loading ends, for a minute at the most.
        /// </summary>
        public static void WaitWhileLoading(MainViewModel mainViewModel)
        {
            var frame = new DispatcherFrame();
            PropertyChangedEventHandler loadingChanged = (sender, e) =>
            {
                if (e.PropertyName == "IsLoading" && !mainViewModel.IsLoading)
                    frame.Continue = false;
            };
            var timeout = new DispatcherTimer { Interval = TimeSpan.FromMinutes(1) };
            timeout.Tick += (sender, e) => frame.Continue = false;
            mainViewModel.PropertyChanged += loadingChanged;
            timeout.Start();
            if (mainViewModel.IsLoading)
                Dispatcher.PushFrame(frame);
            timeout.Stop();
            mainViewModel.PropertyChanged -= loadingChanged;
            if (mainViewModel.IsLoading)
                throw new TimeoutException("Loading did not end within a minute.");
        }

        private static void PrintCameras(MainViewModel mainViewModel)
        {
            Console.WriteLine(mainViewModel.IsSortingByProximity ? "cameras, nearest first" : "cameras, by name");
            var cameras = mainViewModel.CamerasCollectionViewSource.View.OfType<CameraViewModel>().ToList();
            if (cameras.Count == 0)
                Console.WriteLine("  " + mainViewModel.EmptyCamerasListMessage);
            foreach (var camera in cameras)
                Console.WriteLine("  {0}: {1}", camera.Camera.Name, camera.DistanceStatusMessage);
        }
    }
}
