/*
 * Provides the harness for the app tests. Parallel runs are turned off because each test changes
 * process-wide environment variables and clears IoC instances. AppTest gives each test a fresh
 * storage folder, an optional local camera data server and the means to launch the app. Ui lets
 * the test thread act as the dispatcher thread and pump it while waiting. RecordingStep logs the
 * order in which steps run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Windows.Threading;
using LanvoRa.Framework;
using LanvoRa.TrafficCams.Stubs;
using LanvoRa.TrafficCams.ViewModels;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LanvoRa.TrafficCams.Tests
{
    /// <summary>
    /// The test's thread serves as the UI thread: its dispatcher runs while a test waits.
    /// </summary>
    public static class Ui
    {
        /// <summary>
        /// Binds ThreadHelper to the calling thread's dispatcher. AppTest's constructor calls this
        /// for every test.
        /// </summary>
        public static void Init()
        {
            ThreadHelper.InitializeWithDispatcher(Dispatcher.CurrentDispatcher);
        }

        /// <summary>
        /// Polls the condition, and throws a TimeoutException if it still fails after 20 seconds.
        /// </summary>
        public static void WaitUntil(Func<bool> condition)
        {
            var deadline = DateTime.Now.AddSeconds(20);
            while (!condition())
            {
                if (DateTime.Now > deadline)
                    throw new TimeoutException("The condition did not hold within 20 s.");
                var frame = new DispatcherFrame();
                // The frame ends only once this Background-priority item runs, so queued work of
                // higher priority is processed first.
                Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() => frame.Continue = false));
                Dispatcher.PushFrame(frame);
                // The short sleep gives thread-pool work time to progress between polls.
                System.Threading.Thread.Sleep(5);
            }
        }
    }

    /// <summary>
    /// A step that appends its name to a shared log and completes within Execute itself, so the log
    /// order is the execution order.
    /// </summary>
    public sealed class RecordingStep : IStep
    {
        private readonly List<string> _log;
        private readonly string _name;

        public RecordingStep(List<string> log, string name)
        {
            _log = log;
            _name = name;
        }

        public void Execute()
        {
            _log.Add(_name);
            Completed(this, EventArgs.Empty);
        }

        /// <summary>
        /// The empty default delegate lets Execute raise Completed with no subscriber and no null
        /// check.
        /// </summary>
        public event EventHandler Completed = delegate { };
    }

    /// <summary>
    /// Each test gets its own storage folder and, for the app, its own camera data server.
    /// </summary>
    public abstract class AppTest : IDisposable
    {
        /// <summary>
        /// The GUID makes the folder unique for each test instance.
        /// </summary>
        protected readonly string Storage = Path.Combine(Path.GetTempPath(), "trafficcams-" + Guid.NewGuid().ToString("N"));
        private CameraDataServer _server;

        protected AppTest()
        {
            Environment.SetEnvironmentVariable("TRAFFICCAMS_STORAGE", Storage);
            // The position variable is cleared and IoC instances are dropped, so nothing set by an
            // earlier test carries over.
            Environment.SetEnvironmentVariable("TRAFFICCAMS_POSITION", null);
            IoC.ClearInstances();
            Ui.Init();
        }

        protected string ServerAddress { get; private set; }

        protected void StartServer()
        {
            int port = FreePort();
            _server = new CameraDataServer(port, "CameraData.json");
            UseServer("http://127.0.0.1:" + port);
        }

        protected void UseServer(string address)
        {
            ServerAddress = address;
            Environment.SetEnvironmentVariable("TRAFFICCAMS_SERVER", address);
        }

        protected static int FreePort()
        {
            // Binding to port 0 lets the system choose a free port, which is read and then
            // released for the server to use.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// Starts the app as the start program does and waits until loading ends.
        /// </summary>
        protected MainViewModel Start()
        {
            var mainViewModel = Program.Launch();
            Program.WaitWhileLoading(mainViewModel);
            return mainViewModel;
        }

        protected MainViewModel StartAt(string cityName)
        {
            var mainViewModel = Start();
            // Single throws unless exactly one city has this exact name.
            var city = mainViewModel.CitiesViewModel.CityViewModels.Single(c => c.City.Name == cityName);
            mainViewModel.GoToCity(city);
            Program.WaitWhileLoading(mainViewModel);
            return mainViewModel;
        }

        public void Dispose()
        {
            // Timers are stopped before the server is disposed and the server variable is cleared.
            var timerService = IoC.GetInstance<ITimerService>();
            if (timerService != null)
                timerService.StopAllTimers();
            if (_server != null)
                _server.Dispose();
            Environment.SetEnvironmentVariable("TRAFFICCAMS_SERVER", null);
            try
            {
                Directory.Delete(Storage, true);
            }
            catch (IOException)
            {
                // A save still on the thread pool may hold the folder: it is a temporary one.
            }
        }
    }
}
