/*
 * Loads the list of states for the traffic-camera app and keeps it fresh, exposing it as
 * StateViewModel items for binding. Update is an iterator of IStep objects: on its first run it
 * tries a locally stored copy, falls back to a server query when that copy is missing or expired,
 * and saves successful server results. The result goes into StatesInfo, whose setter syncs the
 * StateViewModels collection and schedules the next Update at the data's expiration date. An
 * ApplicationExpiredException stops further refreshes and flags the parent; other errors
 * reschedule a retry.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using LanvoRa.Framework;
using LanvoRa.TrafficCams.Backend.Backend.LocalQueries;
using LanvoRa.TrafficCams.Backend.Backend.PersistCommands;
using LanvoRa.TrafficCams.Backend.Backend.ServerQueries;
using LanvoRa.TrafficCams.Backend.Models;
using LanvoRa.TrafficCams.Services.DataAccess;

namespace LanvoRa.TrafficCams.ViewModels
{
    public class StatesViewModel : ViewModelBase
    {
        #region Fields

        /// <summary>
        /// Set on the first pass through Update so the local store is read only once; later
        /// refreshes always go straight to the server.
        /// </summary>
        private bool _isInitialized;
        private bool _isUpdating;
        private StatesInfo _statesInfo;

        #endregion

        #region Constructors

        public StatesViewModel(MainViewModel parent)
            : base(parent)
        {
            this.StateViewModels = new ObservableCollection<StateViewModel>();
        }

        #endregion

        #region Exposed Members

        public bool IsUpdating
        {
            get { return this._isUpdating; }
            private set
            {
                this.SetField("IsUpdating", ref this._isUpdating, value);
            }
        }

        public StatesInfo StatesInfo
        {
            get { return this._statesInfo; }
            private set
            {
                // The list is only synced and a refresh only scheduled when SetField reports a
                // change and the new value is not null, so clearing StatesInfo leaves
                // StateViewModels untouched.
                if (this.SetField("StatesInfo", ref this._statesInfo, value) && value != null)
                {
                    // The lambdas pair items by state Code, assign the updated State onto an
                    // existing view model, test whether it already holds the same instance, and
                    // build a new StateViewModel for unmatched states.
                    this.UpdateViewModelList<State, StateViewModel>(value.States, this.StateViewModels,
                        (item1, item2) => item1.Code == item2.State.Code,
                        (item1, item2) => item2.State = item1,
                        (item1, item2) => item2.State == item1,
                        item => new StateViewModel(this, item));

                    // Calling Update here only creates the iterator; because it is an iterator,
                    // none of its body runs until it is enumerated.
                    this.ExecuteAt(value.ExpirationDate, this.Update());
                }
            }
        }

        public Exception Error { get; private set; }

        public ObservableCollection<StateViewModel> StateViewModels { get; private set; }

        #endregion

        #region Overridden Members

        public new MainViewModel Parent
        {
            get { return (MainViewModel)base.Parent; }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Each yield hands a query or command out to be run, and the code after it reads that
        /// step's Response, so the caller must finish each step before resuming the enumeration.
        /// </summary>
        public IEnumerable<IStep> Update()
        {
            this.IsUpdating = true;
            StatesInfo statesInfo = null;

            if (!this._isInitialized)
            {
                this._isInitialized = true;

                StatesLocalQuery statesLocalQuery = new StatesLocalQuery();
                yield return statesLocalQuery;
                statesInfo = statesLocalQuery.Response;
            }

            // A local copy that has passed its ExpirationDate is treated like a missing one and
            // replaced from the server.
            if (statesInfo == null || statesInfo.ExpirationDate < DateTime.Now)
            {
                this.Parent.BeginServerAccess();
                StatesServerQuery statesServerQuery = new StatesServerQuery();
                yield return statesServerQuery;
                this.Parent.EndServerAccess();
                statesInfo = statesServerQuery.Response;

                if (statesInfo.Error == null)
                {
                    PersistStatesCommand persistStatesCommand = new PersistStatesCommand(statesInfo);
                    yield return persistStatesCommand;
                }
            }

            // A null statesInfo also lands here, clearing Error and setting StatesInfo to null
            // without scheduling another refresh.
            if (statesInfo == null || statesInfo.Error == null)
            {
                this.Error = null;
                this.StatesInfo = statesInfo;
            }
            else
            {
                if (statesInfo.Error is ApplicationExpiredException)
                {
                    this.Error = statesInfo.Error;
                    this.StatesInfo = null;
                    this.Parent.IsApplicationExpired = true;
                }
                else
                {
                    this.Error = statesInfo.Error;
                    // Retries at the expiration date carried by the failed response, while the
                    // previous StatesInfo stays in place.
                    this.ExecuteAt(statesInfo.ExpirationDate, this.Update());
                }
            }

            // Not reached if the enumeration is abandoned early, in which case IsUpdating stays
            // true.
            this.IsUpdating = false;
        }

        #endregion
    }
}
