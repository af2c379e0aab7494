/*
 * Backs an editor for the points to consider on a lab's test submission, where a user adds and
 * removes submission points and ticks generic and client points to include. LoadInformation
 * fetches an info record for the lab. Its callback then starts three parallel downloads that fill
 * GenericPoints, ClientPoints and SubmissionPoints, using the agent, client and lab ids from that
 * record. Save posts the combined list, and its completion handler rebuilds the lists from the
 * server's reply and from cached generic and client JSON. All three lists share one selection,
 * SelectedPoint, which is exposed per list through the Selected…Point properties.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Linq.Expressions;
using System.Net;
using System.Windows;
using NorvoVio.Models;
using DalbeNia.Web.Models;
using ObvoTia.Helpers;
using RalreTra.Shared;
using RalreTra.ViewModels;

namespace NorvoVio.ViewModels
{
    public class SubmissionPointsToConsiderViewModel : ViewModelBase
    {

        #region Commands
        private RelayCommand _NewPointCommand;
        private RelayCommand _RemovePointCommand;
        private RelayCommand _SaveCommand;
        private RelayCommand _CloseCommand;
        /// <summary>
        /// Set by the first download. Its LabId, AgentId and ClientId feed the three follow-up
        /// requests and the save URL, so it must be set before LoadSubmissionPointsToConsider or
        /// Save runs.
        /// </summary>
        private PointsToConsiderInfo info;
        /// <summary>
        /// Raw JSON of the generic and client lists as downloaded. A successful save parses these
        /// again to rebuild both lists with UsePoint as it was in that JSON.
        /// </summary>
        private string genericPointsString;
        private string clientPointsString;

        public SubmissionPointsToConsiderViewModel() : base()
        {
            SetupCommands();
        }

        /// <summary>
        /// Each command is built from its execute handler alone, because each execute handler calls
        /// its own CanExecute method itself.
        /// </summary>
        private void SetupCommands()
        {
            this.NewPointCommand = new RelayCommand(NewPointCommandExecute);
            this.RemovePointCommand = new RelayCommand(RemovePointCommandExecute);
            this.SaveCommand = new RelayCommand(SaveCommandExecute);
            this.CloseCommand = new RelayCommand(CloseCommandExecute);
        }


        public RelayCommand NewPointCommand
        {
            get { return _NewPointCommand; }
            set
            {
                _NewPointCommand = value;
                RaisePropertyChanged(() => NewPointCommand);
            }
        }

        private bool NewPointCommandCanExecute()
        {
            return true;
        }

        /// <summary>
        /// Adds a blank point to the current SubmissionPoints collection and selects it so it can
        /// be edited at once. SubmissionPoints must already be loaded for the add to work.
        /// </summary>
        private void NewPointCommandExecute()
        {
            if (NewPointCommandCanExecute() == true)
            {
                PointToConsiderItem newPoint = new PointToConsiderItem();
                SubmissionPoints.Add(newPoint);
                SelectedPoint = newPoint;
            }
        }

        public RelayCommand RemovePointCommand
        {
            get { return _RemovePointCommand; }
            set
            {
                _RemovePointCommand = value;
                RaisePropertyChanged(() => RemovePointCommand);
            }
        }

        private bool RemovePointCommandCanExecute()
        {
            // The Contains check matters because SelectedPoint is shared with the generic and
            // client lists. A point selected there is not in SubmissionPoints and so cannot be
            // removed from it.
            return SelectedPoint != null && SubmissionPoints != null && SubmissionPoints.Contains(SelectedPoint);
        }

        private void RemovePointCommandExecute()
        {
            if (RemovePointCommandCanExecute() == true)
            {
                // SelectedPoint is left pointing at the removed item. A second click without a new
                // selection therefore fails the Contains check and shows the message.
                SubmissionPoints.Remove(SelectedPoint);
            }
            else
            {
                MessageBox.Show("Please select a point to consider to remove.");
            }
        }

        public RelayCommand SaveCommand
        {
            get { return _SaveCommand; }
            set
            {
                _SaveCommand = value;
                RaisePropertyChanged(() => SaveCommand);
            }
        }

        private bool SaveCommandCanExecute()
        {
            return true;
        }

        private void SaveCommandExecute()
        {
            if (SaveCommandCanExecute() == true)
            {
                this.Save();
            }
        }

        public RelayCommand CloseCommand
        {
            get { return _CloseCommand; }
            set
            {
                _CloseCommand = value;
                RaisePropertyChanged(() => CloseCommand);
            }
        }

        private bool CloseCommandCanExecute()
        {
            return true;
        }

        private void CloseCommandExecute()
        {
            // The view-model closes nothing itself. It only raises Close for its subscribers and
            // does nothing if there are none.
            if (CloseCommandCanExecute() == true && Close != null)
            {
                Close.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Each command is disposed and then cleared through its setter, so each clearing also
        /// raises PropertyChanged. Nothing is done when disposing is false.
        /// </summary>
        protected override void DoDispose(bool disposing)
        {
            if (disposing == true)
            {
                if (NewPointCommand != null)
                {
                    NewPointCommand.Dispose();
                    NewPointCommand = null;
                }
                if (RemovePointCommand != null)
                {
                    RemovePointCommand.Dispose();
                    RemovePointCommand = null;
                }
                if (CloseCommand != null)
                {
                    CloseCommand.Dispose();
                    CloseCommand = null;
                }
                if (SaveCommand != null)
                {
                    SaveCommand.Dispose();
                    SaveCommand = null;
                }
            }
        }

        #endregion

        public event EventHandler Close;


        /// <summary>
        /// Starts the load chain and returns at once. Results arrive later through the
        /// DownloadStringCompleted handlers.
        /// </summary>
        public void LoadInformation(Int32 labId)
        {
            WebClient wc = WebFactory.ReturnWebClient();
            wc.DownloadStringCompleted += new DownloadStringCompletedEventHandler(wc_PointsToConsiderInfo_DownloadStringCompleted);
            wc.DownloadStringAsync(WebFactory.BuildUri("api/lookupmaintenance/returnpointstoconsiderinfo/?labId=" + labId.ToString()));
        }

        void wc_PointsToConsiderInfo_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            WebClient wc = (WebClient)sender;
            // Each handler unsubscribes from and disposes the client it was given, so every
            // WebClient here serves exactly one request.
            wc.DownloadStringCompleted -= wc_PointsToConsiderInfo_DownloadStringCompleted;
            if (e.Error == null)
            {
                // info must be assigned before the next call, because all three follow-up requests
                // read their ids from it.
                info = JsonConvert.DeserializeObject<PointsToConsiderInfo>(e.Result);

                LoadSubmissionPointsToConsider();
            }
            else
            {
                // On failure the error goes to WebErrorHelper and no follow-up requests are made,
                // so the three lists stay unset.
                WebErrorHelper.ProcessWebError(e.Error);
            }
            wc.Dispose();
        }


        private void LoadSubmissionPointsToConsider()
        {
            // The three downloads run in parallel and may complete in any order. Each handler
            // fills only its own list, so none of them waits on another.
            LoadGenericPoints();
            LoadClientPoints();

            WebClient wc = WebFactory.ReturnWebClient();
            wc.DownloadStringCompleted += new DownloadStringCompletedEventHandler(wc_PointsToConsiders_DownloadStringCompleted);
            // The lab id comes from the info record here, not from the labId passed to
            // LoadInformation.
            wc.DownloadStringAsync(WebFactory.BuildUri("api/lookupmaintenance/returnTestSubmissionPointsToConsider/?labId=" + info.LabId.ToString()));
        }

        void wc_PointsToConsiders_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            WebClient wc = (WebClient)sender;
            wc.DownloadStringCompleted -= wc_PointsToConsiders_DownloadStringCompleted;
            if (e.Error == null)
            {
                // The same JSON is parsed twice so that SubmissionPointsOriginal and
                // SubmissionPoints hold separate objects. Edits to items in the working list
                // therefore do not reach the original set.
                SubmissionPointsOriginal = JsonConvert.DeserializeObject<ObservableCollection<PointToConsiderItem>>(e.Result);
                SubmissionPoints = JsonConvert.DeserializeObject<ObservableCollection<PointToConsiderItem>>(e.Result);
            }
            else
            {
                WebErrorHelper.ProcessWebError(e.Error);
            }
            wc.Dispose();
        }

        private void LoadGenericPoints()
        { 
            WebClient wc = WebFactory.ReturnWebClient();
            wc.DownloadStringCompleted += new DownloadStringCompletedEventHandler(wc_GenericPoints_DownloadStringCompleted);
            wc.DownloadStringAsync(WebFactory.BuildUri("api/lookupmaintenance/returnGenericPointsToConsiderByAgent/?AgentID=" + info.AgentId.ToString()));
        }

        void wc_GenericPoints_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            WebClient wc = (WebClient)sender;
            wc.DownloadStringCompleted -= wc_GenericPoints_DownloadStringCompleted;
            if (e.Error == null)
            {
                // The raw string is kept alongside the parsed list so the save completion handler
                // can rebuild the list from it.
                genericPointsString = e.Result;
                GenericPoints = JsonConvert.DeserializeObject<ObservableCollection<PointToConsiderItem>>(e.Result);
            }
            else
            {
                WebErrorHelper.ProcessWebError(e.Error);
            }
            wc.Dispose();
        }

        private void LoadClientPoints()
        {
            WebClient wc = WebFactory.ReturnWebClient();
            wc.DownloadStringCompleted += new DownloadStringCompletedEventHandler(wc_ClientPoints_DownloadStringCompleted);
            wc.DownloadStringAsync(WebFactory.BuildUri("api/lookupmaintenance/returnActiveClientPointsToConsider/?clientId=" + info.ClientId.ToString()));
        }

        void wc_ClientPoints_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            WebClient wc = (WebClient)sender;
            wc.DownloadStringCompleted -= wc_ClientPoints_DownloadStringCompleted;
            if (e.Error == null)
            {
                clientPointsString = e.Result;
                ClientPoints = JsonConvert.DeserializeObject<ObservableCollection<PointToConsiderItem>>(e.Result);
            }
            else
            {
                WebErrorHelper.ProcessWebError(e.Error);
            }
            wc.Dispose();
        }


        /// <summary>
        /// Call only after every load has finished: GenericPoints, ClientPoints, SubmissionPoints
        /// and info must all be set, or this throws. Ticked generic and client points are copied
        /// into a copy of SubmissionPoints as new items carrying only the Point text, so the posted list
        /// holds kept, added and ticked points together. Example: 3 submission points plus 2 ticked
        /// generic and 1 ticked client point posts 6 items.
        /// </summary>
        private void Save()
        {
            // These queries are lazy and only run in the loops below, so the ticks they read are
            // the ones set at that moment.
            IEnumerable<PointToConsiderItem> tickedGenericPoints = GenericPoints.Where(v => v.UsePoint == true);
            IEnumerable<PointToConsiderItem> tickedClientPoints = ClientPoints.Where(v => v.UsePoint == true);

            List<PointToConsiderItem> postedPoints = new List<PointToConsiderItem>(SubmissionPoints);

            foreach (PointToConsiderItem tickedPoint in tickedGenericPoints)
            {
                // Only Point is copied, and every other property of the new item keeps its
                // default. For example, two ticked generic points add two such items, each
                // carrying only its text.
                postedPoints.Add(new PointToConsiderItem { Point = tickedPoint.Point });
            }

            foreach (PointToConsiderItem tickedPoint in tickedClientPoints)
            {
                postedPoints.Add(new PointToConsiderItem { Point = tickedPoint.Point });
            }

            // The copies go into a separate list, so SubmissionPoints is left as it was if the
            // upload fails and saving again posts each ticked point once.
            WebClient wc = WebFactory.ReturnWebClient();

            wc.UploadStringCompleted += new UploadStringCompletedEventHandler(wc_PointsToConsiders_UploadStringCompleted);
            // The body is the whole combined list as JSON, so the server receives the full set of
            // points rather than the changes.
            wc.UploadStringAsync(WebFactory.BuildUri("api/lookupmaintenance/updatePointsToConsider/?labId=" + info.LabId.ToString()), JsonConvert.SerializeObject(postedPoints));
        }

        void wc_PointsToConsiders_UploadStringCompleted(object sender, UploadStringCompletedEventArgs e)
        {
            WebClient wc = (WebClient)sender;
            wc.UploadStringCompleted -= wc_PointsToConsiders_UploadStringCompleted;
            if(e.Error == null)
            {
                // Selection is cleared because every list below is replaced with new objects, so
                // the old selected item would no longer be in any of them.
                SelectedPoint = null;
                // The server's reply becomes the new submission list. As on load, it is parsed
                // twice to give two separate object sets.
                SubmissionPointsOriginal = JsonConvert.DeserializeObject<ObservableCollection<PointToConsiderItem>>(e.Result);
                SubmissionPoints = JsonConvert.DeserializeObject<ObservableCollection<PointToConsiderItem>>(e.Result);
                // Parsing the cached JSON again gives fresh generic and client items with UsePoint
                // as downloaded, so points just posted are not ticked for the next save. For
                // example: tick two generic points and save; after success both show unticked, and
                // saving again adds no generic copies.
                GenericPoints = JsonConvert.DeserializeObject<ObservableCollection<PointToConsiderItem>>(genericPointsString);
                ClientPoints = JsonConvert.DeserializeObject<ObservableCollection<PointToConsiderItem>>(clientPointsString);
            }
            else
            {
                WebErrorHelper.ProcessWebError(e.Error);
            }
            wc.Dispose();
        }

        /// <summary>
        /// Recomputed on every read. It has no field of its own, so the SelectedPoint setter raises
        /// its change notice.
        /// </summary>
        public bool CanEditPoint
        {
            get { return SelectedPoint != null; }
        }

        #region bindings
        private PointToConsiderItem _selectedPoint;
        public PointToConsiderItem SelectedPoint
        {
            get { return _selectedPoint; }
            set
            {
                // object.Equals skips the update, and all its notices, when the same item or one
                // that Equals counts as equal is set again.
                if (object.Equals(value, this.SelectedPoint) == false)
                {
                    _selectedPoint = value;
                    RaisePropertyChanged(() => SelectedPoint);
                    // The per-list selection properties are derived from SelectedPoint, so each
                    // change notifies all three of them and CanEditPoint. Any list that does not
                    // hold the new point then reads null.
                    RaisePropertyChanged<PointToConsiderItem>(() => SelectedGenericPoint);
                    RaisePropertyChanged<PointToConsiderItem>(() => SelectedClientPoint);
                    RaisePropertyChanged<PointToConsiderItem>(() => SelectedSubmissionPoint);
                    RaisePropertyChanged<Boolean>(() => CanEditPoint);
                }
            }
        }

        public PointToConsiderItem SelectedGenericPoint
        {
            get
            {
                // Returns SelectedPoint only if this list holds it, compared with ==, and null
                // otherwise. For example, selecting a client point makes this getter return null.
                if (GenericPoints != null && GenericPoints.Where(v => v == this.SelectedPoint).Any())
                {
                    return this.SelectedPoint;
                }
                else
                {
                    return null;
                }
            }
            set
            {
                // Writes go to the shared SelectedPoint, whose setter then notifies all three list
                // selections.
                this.SelectedPoint = value;
            }
        }

        public PointToConsiderItem SelectedClientPoint
        {
            get
            {
                // Same rule as SelectedGenericPoint, checked against ClientPoints.
                if (ClientPoints != null && ClientPoints.Where(v => v == this.SelectedPoint).Any())
                {
                    return this.SelectedPoint;
                }
                else
                {
                    return null;
                }
            }
            set
            {
                this.SelectedPoint = value;
            }
        }

        public PointToConsiderItem SelectedSubmissionPoint
        {
            get
            {
                // Same rule, checked against SubmissionPoints. This is the only one of the three
                // lists the remove command acts on.
                if (SubmissionPoints != null && SubmissionPoints.Where(v => v == this.SelectedPoint).Any())
                {
                    return this.SelectedPoint;
                }
                else
                {
                    return null;
                }
            }
            set
            {
                this.SelectedPoint = value;
            }
        }

        #endregion

        #region properties

        /// <summary>
        /// These setters raise PropertyChanged only when a different collection is assigned. Adding
        /// or removing items inside an ObservableCollection raises its own CollectionChanged
        /// instead.
        /// </summary>
        private ObservableCollection<PointToConsiderItem> _genericPoints;
        public ObservableCollection<PointToConsiderItem> GenericPoints
        {
            get { return _genericPoints; }
            set
            {
                if (object.Equals(value, this.GenericPoints) == false)
                {
                    _genericPoints = value;
                    RaisePropertyChanged(() => GenericPoints);
                }
            }
        }

        private ObservableCollection<PointToConsiderItem> _clientPoints;
        public ObservableCollection<PointToConsiderItem> ClientPoints
        {
            get { return _clientPoints; }
            set
            {
                if (object.Equals(value, this.ClientPoints) == false)
                {
                    _clientPoints = value;
                    RaisePropertyChanged(() => ClientPoints);
                }
            }
        }

        private ObservableCollection<PointToConsiderItem> _submissionPoints;
        public ObservableCollection<PointToConsiderItem> SubmissionPoints
        {
            get { return _submissionPoints; }
            set
            {
                if (object.Equals(value, this.SubmissionPoints) == false)
                {
                    _submissionPoints = value;
                    RaisePropertyChanged(() => SubmissionPoints);
                }
            }
        }

        private ObservableCollection<PointToConsiderItem> _submissionPointsOriginal;
        public ObservableCollection<PointToConsiderItem> SubmissionPointsOriginal
        {
            get { return _submissionPointsOriginal; }
            set
            {
                if (object.Equals(value, this.SubmissionPointsOriginal) == false)
                {
                    _submissionPointsOriginal = value;
                    RaisePropertyChanged(() => SubmissionPointsOriginal);
                }
            }
        }


        #endregion
    }
}
