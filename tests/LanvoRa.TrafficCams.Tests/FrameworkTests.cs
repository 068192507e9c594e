using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using LanvoRa.Framework;
using LanvoRa.TrafficCams.Backend.Backend;
using LanvoRa.TrafficCams.Backend.Backend.LocalQueries;
using LanvoRa.TrafficCams.Backend.Backend.PersistCommands;
using LanvoRa.TrafficCams.Backend.Models;
using LanvoRa.TrafficCams.Backend.Services.LocalDataPersistence;
using LanvoRa.TrafficCams.Services.Dispatcher;
using LanvoRa.TrafficCams.Services.LocalDataPersistence;
using Xunit;

namespace LanvoRa.TrafficCams.Tests
{
    public class FrameworkTests : AppTest
    {
        [Fact]
        public void StepsGoThroughTheBackendInOrderAndCompleteOnTheUiThread()
        {
            IoC.RegisterInstance(typeof(ILocalDataPersistenceService), new ProductionLocalDataPersistenceService());
            IoC.RegisterInstance(typeof(IBackend), new ServerBackend());
            var persist = new PersistFavoritesCommand(new[] { new Favorite("A"), new Favorite("B") });
            var query = new FavoritesLocalQuery();
            var completedOn = new List<Thread>();
            persist.Completed += delegate { completedOn.Add(Thread.CurrentThread); };
            query.Completed += delegate { completedOn.Add(Thread.CurrentThread); };

            new StepEnumerator(new IStep[] { persist, query }).Enumerate();
            Ui.WaitUntil(() => completedOn.Count == 2);

            Assert.Equal(new[] { "A", "B" }, query.Response.Select(f => f.WebId));
            Assert.All(completedOn, thread => Assert.Same(Thread.CurrentThread, thread));

            // A Handle method may take a base type of the step that it answers.
            IoC.RegisterInstance(typeof(IBackend), new StepNamingBackend());
            var named = new NamedQuery();
            new StepEnumerator(new IStep[] { named }).Enumerate();
            Ui.WaitUntil(() => named.Response != null);
            Assert.Equal("NamedQuery", named.Response);
        }

        private sealed class NamedQuery : QueryStep<string>
        {
        }

        private sealed class StepNamingBackend : BackendBase
        {
            public void Handle(QueryStep<string> query, Action<string> reply)
            {
                reply(query.GetType().Name);
            }
        }

        private sealed class Item
        {
            public string Id;
            public int Value;
        }

        private sealed class ItemViewModel
        {
            public Item Item;
        }

        private sealed class TestViewModel : ViewModelBase
        {
            public void Update(IEnumerable<Item> items, IList<ItemViewModel> viewModels, ICollection<ItemViewModel> removed, ICollection<ItemViewModel> added)
            {
                UpdateViewModelList(items, viewModels, (item, vm) => item.Id == vm.Item.Id, (item, vm) => vm.Item = item,
                    (item, vm) => vm.Item == item, item => new ItemViewModel { Item = item }, removed, added);
            }

            public void RunAt(DateTime deadline, IEnumerable<IStep> steps)
            {
                ExecuteAt(deadline, steps);
            }
        }

        [Fact]
        public void UpdateViewModelListKeepsReplacesRemovesAndAdds()
        {
            var a = new ItemViewModel { Item = new Item { Id = "a", Value = 1 } };
            var b = new ItemViewModel { Item = new Item { Id = "b", Value = 1 } };
            var viewModels = new List<ItemViewModel> { a, b };
            var newB = new Item { Id = "b", Value = 2 };
            var removed = new List<ItemViewModel>();
            var added = new List<ItemViewModel>();

            new TestViewModel().Update(new[] { newB, new Item { Id = "c", Value = 1 } }, viewModels, removed, added);

            Assert.Equal(new[] { "b", "c" }, viewModels.Select(vm => vm.Item.Id));
            Assert.Same(b, viewModels[0]);
            Assert.Same(newB, b.Item);
            Assert.Equal(new[] { a }, removed);
            Assert.Equal("c", added.Single().Item.Id);
        }

        [Fact]
        public void ExecuteAtRunsPastDeadlinesAtOnceAndLaterOnesThroughTheTimerService()
        {
            var timerService = new TimerService();
            IoC.RegisterInstance(typeof(ITimerService), timerService);
            var log = new List<string>();
            var viewModel = new TestViewModel();

            viewModel.RunAt(DateTime.Now.AddSeconds(-1), new[] { new RecordingStep(log, "past") });
            viewModel.RunAt(DateTime.Now.AddMilliseconds(300), new[] { new RecordingStep(log, "soon") });
            viewModel.RunAt(DateTime.Now.AddMilliseconds(400), new[] { new RecordingStep(log, "stopped") });
            Assert.Equal(new[] { "past" }, log);

            Ui.WaitUntil(() => log.Count == 2);
            timerService.StopAllTimers();
            Thread.Sleep(300);
            Ui.WaitUntil(() => true);
            Assert.Equal(new[] { "past", "soon" }, log);
        }

        public sealed class CommandTarget
        {
            public bool Allowed;
            public List<string> Log = new List<string>();

            public event EventHandler CanGoChanged = delegate { };

            public bool CanGo()
            {
                return Allowed;
            }

            public IEnumerable<IStep> Go()
            {
                yield return new RecordingStep(Log, "first");
                Log.Add("between");
                yield return new RecordingStep(Log, "second");
            }

            public IStep GoOnce(object parameter)
            {
                return new RecordingStep(Log, "once " + parameter);
            }

            public void Allow()
            {
                Allowed = true;
                CanGoChanged(this, EventArgs.Empty);
            }
        }

        [Fact]
        public void ReflectiveCommandAsksItsGuardAndRunsTheStepsTheMethodReturns()
        {
            var target = new CommandTarget();
            var type = typeof(CommandTarget);
            var command = new ReflectiveCommand(target, type.GetMethod("Go"), type.GetMethod("CanGo"), type.GetEvent("CanGoChanged"));
            var changedBy = new List<object>();
            command.CanExecuteChanged += (sender, e) => changedBy.Add(sender);

            Assert.False(command.CanExecute(null));
            target.Allow();
            Assert.Same(command, changedBy.Single());
            Assert.True(command.CanExecute(null));

            command.Execute(null);
            new ReflectiveCommand(target, type.GetMethod("GoOnce"), null, null).Execute(7);

            Assert.Equal(new[] { "first", "between", "second", "once 7" }, target.Log);
        }

        [Fact]
        public void PeriodicStepExecutorRunsAtOnceThenEachIntervalUntilStopped()
        {
            var log = new List<string>();
            var executor = new PeriodicStepExecutor(50, () => new[] { new RecordingStep(log, "tick") });

            executor.Start();
            Assert.Single(log);
            Ui.WaitUntil(() => log.Count >= 3);
            executor.Stop();
            int count = log.Count;
            Thread.Sleep(150);
            Ui.WaitUntil(() => true);

            Assert.Equal(count, log.Count);
        }
    }
}
