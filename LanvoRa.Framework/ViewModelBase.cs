/*
 * Base for view models. It starts single steps or step sequences and can delay a sequence until a
 * clock deadline through the registered timer service. It also merges model lists into view-model
 * lists and raises PropertyChanged. Change notices go through ThreadHelper to the UI thread, so
 * ThreadHelper must be given a dispatcher before any property changes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;

namespace LanvoRa.Framework
{
    /// <summary>
    /// A base class for view models
    /// </summary>
    public abstract class ViewModelBase : INotifyPropertyChanged
    {


        /// <summary>
        /// Parent view model
        /// </summary>
        public ViewModelBase Parent {get; private set;}
        public object ITimerService { get;  set; }


        protected ViewModelBase(ViewModelBase parent)
        {
            Parent = parent;
        }

        /// <summary>
        /// View model without parent
        /// </summary>
        protected ViewModelBase()
        {
        }

        protected void Execute(IStep step)
        {
            step.Execute();
        }

        /// <summary>
        /// Runs the steps in order, each after the previous one completes.
        /// </summary>
        protected void Execute(IEnumerable<IStep> steps)
        {
            var enumerator = new StepEnumerator(steps);
            enumerator.Enumerate();
        }

        /// <summary>
        /// A deadline 30 seconds ahead starts a 30-second timer, while a deadline at or before now
        /// runs the steps at once. An ITimerService must be registered in IoC.
        /// </summary>
        protected void ExecuteAt(DateTime deadline, IEnumerable<IStep> steps)
        {
            var now = DateTime.Now;
            if (deadline > now)
            {
                var timerService = IoC.GetInstance<ITimerService>();
                timerService.StartTimer(deadline - now, () => Execute(steps));
            }
            else
            {
                Execute(steps);
            }
        }

        protected void UpdateViewModelList<TModel, TViewModel>(IEnumerable<TModel> newList, IList<TViewModel> oldList, 
            Func<TModel, TViewModel, bool> compareItemIds, Action<TModel, TViewModel> replaceItemContent, Func<TModel, TViewModel, bool> compareItemContents,
            Func<TModel, TViewModel> instantiateItemViewModel)
        {
            // Runs the same merge without reporting which view models were removed or added.
            UpdateViewModelList(newList, oldList, compareItemIds, replaceItemContent, compareItemContents, instantiateItemViewModel, null, null);
        }

        /// <summary>
        /// Merges newList into oldList in place. For old [A, B] and new [B, C], it removes A,
        /// updates B through replaceItemContent, and appends a view model for C. Removed and added
        /// view models are also collected when those collections are given.
        /// </summary>
        protected void UpdateViewModelList<TModel, TViewModel>(IEnumerable<TModel> newList, IList<TViewModel> oldList,
            Func<TModel, TViewModel, bool> compareItemIds, Action<TModel, TViewModel> replaceItemContent, Func<TModel, TViewModel, bool> compareItemContents,
            Func<TModel, TViewModel> instantiateItemViewModel, ICollection<TViewModel> removedItems, ICollection<TViewModel> addedItems)
        {
            // Walks backwards so that RemoveAt does not shift items still to be visited.
            for (int i = oldList.Count - 1; i >= 0; i--)
            {
                var oldViewModel = oldList[i];
                var newModel = newList.FirstOrDefault(item => compareItemIds(item, oldViewModel));
                if (newModel != null)
                {
                    replaceItemContent(newModel, oldViewModel);
                }
                else
                {
                    oldList.RemoveAt(i);
                    if (removedItems != null) removedItems.Add(oldViewModel);
                }
            }

            foreach (var newModel in newList)
            {
                // Matches by content, not by id, so an item kept in the first pass counts as
                // present only if compareItemContents is true for it after replaceItemContent.
                if (oldList.Count(oldViewModel => compareItemContents(newModel, oldViewModel)) == 0)
                {
                    var newViewModel = instantiateItemViewModel(newModel);
                    oldList.Add(newViewModel);
                    if (addedItems != null) addedItems.Add(newViewModel);
                }
            }
        }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        /// <summary>
        /// Compares with object.Equals. Only a real change stores the value, raises the notice and
        /// returns true.
        /// </summary>
        protected bool SetField<T>(string name, ref T storage, T value)
        {
            if (!Equals(storage, value))
            {
                storage = value;
                OnPropertyChanged(name);
                return true;
            }
            return false;
        }

        protected bool SetField<T>(ref T storage, T value, string name)
        {
            return SetField(name, ref storage, value);
        }

        /// <summary>
        /// The lambda must be a plain member access such as () =&gt; Name, and any other body
        /// throws InvalidCastException.
        /// </summary>
        protected bool SetField<T>(Expression<Func<T>> property, ref T storage, T value)
        {
            return SetField(((MemberExpression)property.Body).Member.Name, ref storage, value);
        }

        protected void OnPropertyChanged<T>(Expression<Func<T>> property)
        {
            OnPropertyChanged(((MemberExpression)property.Body).Member.Name);
        }

        protected void OnPropertyChanged(string propertyName)
        {
      // Copying the handler first keeps one delegate for both the null check and the call.
      var handler = PropertyChanged;
            if (handler != null)
            {
                // Runs at once when already on the UI thread, and is otherwise queued to the
                // dispatcher.
                ThreadHelper.ExecuteOnUIThread(() => handler(this, new PropertyChangedEventArgs(propertyName)));
            }
        }
    }
}
