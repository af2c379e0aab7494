/*
 * Backs a WPF markup window in which particles are marked as points on sample photos, in three
 * modes: lab markup, review or audit of a sample by id; a trainee marking, or reviewing, a
 * training sample; and a tutor editing a master sample. Each constructor sets the mode flags and
 * then starts asynchronous WebClient requests, and their completion handlers fill properties and
 * start the loads that depend on them. Edits go into SampleMarkup, while OrigSampleMarkup and
 * OrigSample hold separately deserialized copies that HasChanges compares against. Save, refer,
 * complete and audit post the sample with its markup and rebuild both copies from the reply; the
 * IsSaving, IsCompleting, IsReferring and IsRejecting flags refuse overlapping requests and hold
 * up CloseSave. In lab markup an inactivity countdown first warns and then times the markup out,
 * while a separate ten-minute timer calls the lock renewal endpoint.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using RalreTra.ViewModels;
using NorvoVio.Models;
using AnimalType = NorvoVio.Models.AnimalType;
using WebFactory = RalreTra.Shared.WebFactory;
using System.Collections.ObjectModel;
using System.Net;
using System.Windows;
using FecpakG2DataSync.Helpers;
using Newtonsoft.Json;
using MarkupWindowLibrary.Markup;
using MarkupWindowLibrary.Models;
using FecpakG2DataSync.Shared;
using DalbeNia.Web.Models;
using System.Windows.Threading;
using RalreTra.Shared;
using RalreTra.Helpers;

using CyneRex.Models;
using SampleWithMarkup = NorvoVio.Models.SampleWithMarkup;

namespace MarkupWindowLibrary
{
	/// <summary>
	/// Bound as the data context of the markup window. Property change notices raised through the
	/// base class drive the view, and DoDispose is the override that stops the timers and releases
	/// the commands.
	/// </summary>
	public class MarkupViewModel : ViewModelBase
	{
		/// <summary>
		/// Id of the lab sample, used in most request URLs. In the master and trainee modes it
		/// becomes the master sample's OriginalSampleID, so photos, particle types and animal type
		/// come from the lab sample the training sample was made from.
		/// </summary>
		private int sampleId;
		/// <summary>
		/// Created only when the view model is not a review. Each tick sends one renewal request.
		/// </summary>
		private DispatcherTimer renewCountdown;
		/// <summary>
		/// Ticks once a second and lowers RemainingTime. The reference is only read or replaced
		/// under countdownLock.
		/// </summary>
		private DispatcherTimer countdownDt;
		/// <summary>
		/// Total inactivity allowance in minutes. restartInactiveTimer counts down all but the last
		/// minute, and the RemainingTime setter uses that last minute for the warning, so 9 + 1 =
		/// 10 minutes pass before the timeout.
		/// </summary>
		private double countdownDeaultTimeMinutes = 10;
		private object countdownLock = new object();
		private bool _IsMasterSample; //Is tutor sample

		/// <summary>
		/// Each busy flag is set when its request starts and cleared first in that request's
		/// completion handler. While one is set, the matching action shows a "please wait" message
		/// instead of sending again, and CloseSave refuses to close.
		/// </summary>
		private bool _IsSaving;
		private bool _IsCompleting;
		private bool _IsReferring;
		private bool _IsRejecting;
		private bool _IsReview;
		private bool _IsAudit;
		private bool _IsLabMarkup;


		private RelayCommand _CloseCommand;
		private RelayCommand _SaveCommand;
        private RelayCommand _ReloadImagesCommand;
		private RelayCommand _ReferCommand;
		private RelayCommand _ShowReferredReasonCommand;

		//Actions
		internal Action ZoomInAction;
		/// <summary>
		/// Set by the view so that the zoom commands can act on its image control. When no action
		/// is assigned, the command does nothing.
		/// </summary>
		internal Action ZoomOutAction;
		// Makes the sample comments window (a Window, held as object as WPF types are kept out of
		// what runs under test); the window's opener may give one of its own.
		internal Func<object> NewCommentsWindow = () => new ViewSampleCommentsWindow();

		private RelayCommand _ClearSelectedParticlesCommand;
		private RelayCommand _AddRejectedReasonWindowCommand;
		private RelayCommand _CompleteCommand;
		private RelayCommand _OpenSampleCommand;
		private RelayCommand _ViewSampleCommentsCommand;
		private RelayCommandGeneric<ParticleType> _SelectParticleTypeCommand;
		private RelayCommandGeneric<IList<double>> _AddRemoveMarkupPointCommand;
		private RelayCommand _HelpCommand;

        // Training Variables
		private TrainingSample _TraineeSample;
		private MasterSample _TrainingParentSample;

		private string _ClientCountry;

        //Sample Referral
		private string _RejectedReason;
		/// <summary>
		/// Holds a second deserialization of the markup last received from the server, kept
		/// index-aligned with SampleMarkup, so HasChanges can compare the two pairwise by position.
		/// </summary>
		private ObservableCollection<SampleMarkup> _OrigSampleMarkup;
		private ObservableCollection<SampleMarkup> _SampleMarkup;
		private ObservableCollection<MasterSampleMarkup> _CorrectMarkup;
		/// <summary>
		/// Untouched list of the tutor's points. CorrectMarkup is rebuilt from it before each
		/// scoring, because checkMarkCorrect removes each tutor point it matches from
		/// CorrectMarkup.
		/// </summary>
		private List<MasterSampleMarkup> _FullCorrectMarkup;
		/// <summary>
		/// Set when the trainee's markup arrives before the parent sample, whose MasterID is needed
		/// to fetch the tutor markup. The parent sample handler reads the flag, clears it and
		/// starts that fetch.
		/// </summary>
		private bool correctMarkupPending;
		private AnimalType _AnimalType;
		private bool _ShowMarkupTrainingResults;
		/// <summary>
		/// Built by calculateScore and shown to a first-attempt trainee once the training save
		/// succeeds.
		/// </summary>
		string scoreMessage;
		bool continueTest;
		/// <summary>
		/// Cleared by every edit and set after a successful save, an audit completion or a timeout.
		/// CloseSave only prompts while it is false, and outside lab markup HasChanges always
		/// reports changes, so there this flag alone decides whether the prompt appears.
		/// </summary>
		bool isSaved;
		/// <summary>
		/// Editable selections bound in the view. CoccidiaAndTapewormRadioSet copies them from
		/// whichever sample matches the mode, and SetSampleCoccidiaAndTapeworm copies them back
		/// before each request.
		/// </summary>
		private int? _TapewormSelection;
		private int? _CoccidiaSelection;
		private ObservableCollection<Photo> _SamplePhotos;
		private Sample _Sample;
		private Sample _OrigSample;
		/// <summary>
		/// Set when the user chooses to save while closing. The save handler closes the window on
		/// success and always resets the flag, so a failed save leaves the window open.
		/// </summary>
		private bool _closeSave;
		private bool _BigexamplePhotos;
		private RelayCommand _ToggleExampleSizeCommand;
		private RelayCommand _ZoomIn;
		private RelayCommand _ZoomOut;
		private bool _ShowGrid;
		private bool _markupWarning;
		/// <summary>
		/// Time left in minutes, not seconds; RemainingTimeText formats it for display.
		/// </summary>
		private double _RemainingTime;
		private bool _ShowMarkupTimeoutMessage;
		private Batch _Batch;
		private ObservableCollection<ParticleTypePhoto> _ExampleParticlePhotos;
		private ObservableCollection<ParticleType> _ParticleTypes;
		private ParticleType _SelectedParticleType;
		private bool _ShowNotices;
		private ObservableCollection<TechnicianSampleMarkupDetailShared> _MarkupTechRecords;
		private TechnicianSampleMarkupDetailShared _SelectedMarkupTechRecord;
		/// <summary>
		/// Kept so that a reload can cancel a request for technician points that is still running
		/// before it starts a new one.
		/// </summary>
		private WebClient LoadTechnicianMarkupChangesWc;
		private ObservableCollection<TechnicianSampleMarkupPointShared> _MarkupTechPoints;
		private bool _TechMarkupShowRemovedPoints;
		/// <summary>
		/// Technician record chosen as the source of results. While it is set, particle counts come
		/// from FilteredMarkupPoints and adding or removing points is refused.
		/// </summary>
		private TechnicianSampleMarkupDetailShared _FinalTechnicianMarkup;
		private IEnumerable<TechnicianSampleMarkupPointShared> _FilteredMarkupPoints;
		/// <summary>
		/// Each display percent is divided by 100 for its matching double property, so the default
		/// scale of 50 gives a Scale of 0.5 and a brightness of 100 gives 1.0.
		/// </summary>
		private int _ScalePercent = 50;
		private int _BrightnessPercent = 100;
		private int _GammaPercent = 50;
		private int _ContrastPercent = 100;
		private int _SaturationPercent = 100;

		/// <summary>
		/// Trainee sample markup or review.
		/// </summary>
		public MarkupViewModel(TrainingSample sample, bool isReview)
		{
			// The collections are created before anything else, because the loads started below,
			// SetParticleCounts and the completion handlers all read them.
			SetSampleMarkup(new ObservableCollection<SampleMarkup>());
			_OrigSampleMarkup = new ObservableCollection<SampleMarkup>();
			SetupCommands();

			IsReview = isReview;
			// Must be set before LoadTrainingLookups, which reads ParentID, BatchID and
			// TrainingSampleID from it. IsReview is set first because LoadTrainingLookups only
			// loads the trainee's own markup in review.
			TraineeSample = sample;
			IsLabMarkup = false;
			LoadTrainingLookups();
		}

		/// <summary>
		/// Opens a tutor's master sample. Because the sample is already in hand, the dependent
		/// loads start at once instead of waiting for a sample request.
		/// </summary>
		public MarkupViewModel(MasterSample sample)
		{
			SetSampleMarkup(new ObservableCollection<SampleMarkup>());
			_OrigSampleMarkup = new ObservableCollection<SampleMarkup>();
			SetupCommands();

			IsReview = true;
			IsLabMarkup = false;
			IsMasterSample = true;
			// Photos, particle types, animal type and technician records are all requested by this
			// id.
			sampleId = sample.OriginalSampleID;
			TrainingParentSample = sample;

			// Starts as saved, so closing without edits does not prompt. Any edit clears the flag,
			// and because HasChanges is always true outside lab markup, CloseSave will prompt from
			// then on.
			isSaved = true;

            // IsMasterSample is already true at this point, so LoadBatch reads the batch id from
            // TrainingParentSample rather than from the null TraineeSample.
            LoadBatch();
			InitializeSampleData();
		}

		/// <summary>
		/// Lab markup, review or audit of a sample.
		/// </summary>
		public MarkupViewModel(int sampleId, bool isReview, bool isAudit)
		{
			// IsAudit's setter calls SetParticleCounts, which returns at once while ParticleTypes
			// is null, so setting the flags before the collections exist does nothing to the
			// counts.
			SetupCommands();

			this.sampleId = sampleId;
			IsReview = isReview;
			IsLabMarkup = true;
			IsAudit = isAudit;

			SetSampleMarkup(new ObservableCollection<SampleMarkup>());
			_OrigSampleMarkup = new ObservableCollection<SampleMarkup>();

			SetParticleCounts();
			LoadClientCountry();
			// Only the sample itself is requested here. Its completion handler calls
			// InitializeSampleData, so photos, particle types, markup and technician records load
			// once the sample is known.
			LoadSample();

			// The inactivity countdown runs only for plain markup. restartInactiveTimer also
			// requires IsLabMarkup, and StartCountdown checks RunCountdown, whose ViewOnly part
			// depends on the staff member's permissions.
			if (!IsReview && !isAudit)
			{
				restartInactiveTimer();
			}
			// Lock renewal also runs during an audit, where each tick sends the current audit id
			// instead of the sample id.
			if(!IsReview)
			{
				
				StartRenewTimer();
			}
		}

		/// <summary>
		/// The five requests run at the same time and may complete in any order. SetParticleCounts
		/// does nothing until both particle types and markup are present, and each of their setters
		/// or handlers recounts, so the counts are right whichever reply lands last.
		/// </summary>
		void InitializeSampleData()
		{
			LoadSamplePhotos();
			LoadParticleTypes();
			LoadSampleMarkup();
			LoadAnimalType();
			ReloadTechnicianMarkups(); //Load tech review if in lab
		}


		/// <summary>
		/// Each RelayCommand receives only its execute delegate. For that reason, every execute
		/// method that has a CanExecute check calls that check itself.
		/// </summary>
		private void SetupCommands()
		{
            AddRemoveMarkupPointCommand = new RelayCommandGeneric<IList<double>>(AddRemoveMarkupPointCommandExecute);
			CloseCommand = new RelayCommand(CloseCommandExecute);
			SaveCommand = new RelayCommand(SaveCommandExecute);
            ReloadImagesCommand = new RelayCommand(ReloadImagesCommandExecute);
			ReferCommand = new RelayCommand(ReferCommandExecute);
			AddRejectedReasonWindowCommand = new RelayCommand(AddRejectedReasonWindowCommandExecute);
			CompleteCommand = new RelayCommand(CompleteCommandExecute);
            SelectParticleTypeCommand = new RelayCommandGeneric<ParticleType>(SelectParticleTypeCommandExecute);
			OpenSampleCommand = new RelayCommand(OpenSampleCommandExecute);
			ViewSampleCommentsCommand = new RelayCommand(ViewSampleCommentsCommandExecute);
			HelpCommand = new RelayCommand(HelpCommandExecute);
			ClearSelectedParticlesCommand = new RelayCommand(ClearSelectedParticlesCommandExecute);

            ToggleExampleSizeCommand = new RelayCommand(ToggleExampleSizeCommandExecute);

			ShowReferredReasonCommand = new RelayCommand(ShowReferredReasonCommandExecute);

			this.SetupCommand(() => GoToNextTrainingSampleCommand, GoToNextTrainingSampleCommandExecute);
			this.SetupCommand(() => RecalculateResultCommand, RecalculateResultCommandExecute);
			this.SetupCommand(() => ToggleNoticeCommand, ToggleNoticeCommandExecute);
			this.SetupCommand(() => ClearSelectedTechMarkupCommand, ClearSelectedTechMarkupCommandExecute);
			this.SetupCommand(() => CompleteAuditCommand, CompleteAuditCommandExecute);
			this.SetupCommand(()=> UseSelectedForResultsCommand, UseSelectedForResultsCommandExecute);
			this.SetupCommand(()=> ClearSelectionForResultsCommand, ClearSelectionForResultsCommandExecute);
			this.SetupCommand(() => ZoomIn, ZoomInExecute);
			this.SetupCommand(() => ZoomOut, ZoomOutExecute);
		}



		#region Timer

		/// <summary>
		/// False for view-only, review and audit. StartCountdown tests it after stopping any
		/// running countdown, so calling it in these modes only stops the timer.
		/// </summary>
		public bool RunCountdown
		{
			get { return !ViewOnly && !IsReview && !IsAudit; }
		}

        /// <summary>
        /// Stops any previous timer first, so only one renewal timer exists. The first renewal is
        /// sent ten minutes after the start, not at once.
        /// </summary>
        private void StartRenewTimer()
        {
            //start a timer
            StopRenewTimer();
            renewCountdown = new DispatcherTimer();
            renewCountdown.Interval = TimeSpan.FromMinutes(10);
            renewCountdown.Tick += renewCountdown_Tick;
            renewCountdown.Start();
        }

        private void StopRenewTimer()
        {
            if (renewCountdown != null)
            {
                renewCountdown.Stop();
                renewCountdown.Tick -= renewCountdown_Tick;
                renewCountdown = null;
            }
        }

        /// <summary>
        /// Uses a new WebClient for each tick. The audit endpoint takes the audit id in the path,
        /// while the markup endpoint takes the sample id as a query value.
        /// </summary>
        void renewCountdown_Tick(object sender, EventArgs e)
        {
            WebClient wc = WebFactory.ReturnWebClient();
            wc.DownloadStringCompleted += markup_wc_renew;
            if (IsAudit)
            {
                wc.DownloadStringAsync(WebFactory.BuildUri(string.Format("api/markupaudit/RenewAuditLock/{0}", SampleMarkupManager.CurrentAuditId)));
            }
            else
            {
                wc.DownloadStringAsync(WebFactory.BuildUri("api/markup/renewsamplelock/?sampleID=" + sampleId.ToString()));
            }
        }

        /// <summary>
        /// Unhooks and disposes the client. An error is reported, but the timer keeps running, so
        /// the next tick tries again.
        /// </summary>
        private void markup_wc_renew(object sender, DownloadStringCompletedEventArgs e)
        {
            WebClient wc = (WebClient)sender;
            wc.DownloadStringCompleted -= markup_wc_renew;
            if (e.Error != null)
            {
                ObvoTia.Helpers.WebErrorHelper.ProcessWebError(e.Error);
            }
            wc.Dispose();
        }

		/// <summary>
		/// Starts the countdown.
		/// </summary>
		/// <param name="countdownTime">The countdown time.Markup Inactive Timeout.</param>
		private void StartCountdown(double countdownTime)
		{
			// Stops first so a restart never leaves two timers decrementing RemainingTime. Setting
			// RemainingTime before the timer starts goes through its setter, which for a positive
			// value only raises change notices.
			StopCountdown();
			if (!RunCountdown)
				return;


			RemainingTime = countdownTime;
			lock (countdownLock)
			{
				countdownDt = new DispatcherTimer();
				countdownDt.Interval = TimeSpan.FromSeconds(1);
				countdownDt.Tick += countdownDt_Tick;

				countdownDt.Start();
			}
		}

		/// <summary>
		/// Stops the countdown.
		/// </summary>
		private void StopCountdown()
		{
			// Unhooking Tick as well as stopping means a stopped timer can no longer lower
			// RemainingTime.
			lock (countdownLock)
			{
				if (countdownDt != null)
				{
					countdownDt.Stop();
					countdownDt.Tick -= countdownDt_Tick;

					countdownDt = null;
				}
			}
		}

		/// <summary>
		/// Restarts the inactive timeout timer.
		/// </summary>

		public void restartInactiveTimer()
		{
			// Called from outside to restart the countdown, for example after activity. Clearing
			// markupWarning means the next expiry starts a one-minute warning instead of timing
			// out. Each tick subtracts 1/60 of a minute, so the 9 minutes take 540 ticks. Because
			// that fraction is rounded, the value may stop a hair above zero and reach it on the
			// next tick.
			if (!IsReview && IsLabMarkup)
			{
				markupWarning = false;
				StartCountdown(countdownDeaultTimeMinutes - 1); //show message a minute before and then timeout
			}
		}

		/// <summary>
		/// Handles the Tick event of the countdownDt control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
		private void countdownDt_Tick(object sender, EventArgs e)
		{
			//one second in minutes
			RemainingTime -= 0.0166666666666666666;
		}

		#endregion

		#region Properties

		/// <summary>
		/// Also notifies IsTraineeReview, which is computed from this flag.
		/// </summary>
		public bool IsMasterSample
		{
			get
			{
				return _IsMasterSample;
			}
			set
			{
				_IsMasterSample = value;
				RaisePropertyChanged(() => IsMasterSample);
				RaisePropertyChanged(() => IsTraineeReview);
			}
		}

		/// <summary>
		/// Computed on every read and only notified when ShowMarkupTrainingResults changes. Once
		/// training results are shown, the view is view-only in every mode.
		/// </summary>
		public bool ViewOnly
		{
			get
			{
				if (ShowMarkupTrainingResults)
				{
					return true;
				}
				if (IsLabMarkup)
				{
					// In lab markup, a staff member with neither markup nor controller permission
					// only views. In review, a staff member with markup permission but neither
					// controller nor validation permission also only views, while the same staff
					// member may edit outside review.
					return (!WebFactory.Staff.MarkupControllerPerm && !WebFactory.Staff.MarkupPerm) || (WebFactory.Staff.MarkupPerm && (!WebFactory.Staff.MarkupControllerPerm && !WebFactory.Staff.CanDoValidationMarkup) && IsReview);
				}
				// Outside lab markup, a trainee reviewing their own sample only views, but a
				// tutor's master sample stays editable even though it is opened as a review.
				return IsReview && !IsMasterSample;
			}
		}

		/// <summary>
		/// Raises a notice only on a real change, which lets the view show busy state from the four
		/// busy flags.
		/// </summary>
		public bool IsSaving
		{
			get { return _IsSaving; }
			set
			{
				if (value != IsSaving)
				{
					_IsSaving = value;
					RaisePropertyChanged(() => IsSaving);
				}
			}
		}

		public bool IsCompleting
		{
			get { return _IsCompleting; }
			set
			{
				if (value != IsCompleting)
				{
					_IsCompleting = value;
					RaisePropertyChanged(() => IsCompleting);
				}
			}
		}

		public bool IsReferring
		{
			get { return _IsReferring; }
			set
			{
				if (value != IsReferring)
				{
					_IsReferring = value;
					RaisePropertyChanged(() => IsReferring);
				}
			}
		}

		public bool IsRejecting
		{
			get { return _IsRejecting; }
			set
			{
				if (value != IsRejecting)
				{
					_IsRejecting = value;
					RaisePropertyChanged(() => IsRejecting);
				}
			}
		}

		/// <summary>
		/// REVIEW
		/// This is a review
		/// </summary>
		public bool IsReview
		{
			// Also notifies IsTraineeReview, which depends on it.
			get { return _IsReview; }
			set
			{
				if (value != IsReview)
				{
					_IsReview = value;
					RaisePropertyChanged(() => IsReview);
					RaisePropertyChanged(() => IsTraineeReview);
				}
			}
		}


		/// <summary>
		/// IsAudit
		/// Is this an audit?
		/// </summary>
		public bool IsAudit
		{
			get { return _IsAudit; }
			set
			{
				// Changing audit mode re-raises SampleMarkup and recounts particles from the
				// current source.
				if (value != IsAudit)
				{
					_IsAudit = value;
					RaisePropertyChanged(() => IsAudit);
					RaisePropertyChanged(() => SampleMarkup);
					SetParticleCounts();
				}
			}
		}


		/// <summary>
		/// IsLabMarkup
		/// Lab is marking up 
		/// </summary>
		public bool IsLabMarkup
		{
			get { return _IsLabMarkup; }
			set
			{
				if (value != IsLabMarkup)
				{
					_IsLabMarkup = value;
					RaisePropertyChanged(() => IsLabMarkup);
					RaisePropertyChanged(() => IsTraineeReview);
				}
			}
		}


		/// <summary>
		/// IsTraineeReview
		/// True when reviewing the trainee's own sample.
		/// </summary>
		public bool IsTraineeReview
		{
			// True only for a trainee viewing their own earlier attempt. It decides whether the
			// tutor markup is loaded after the trainee's markup, and whether results are shown
			// when it arrives.
			get { return !IsMasterSample && !IsLabMarkup && IsReview; } //is a trained sample for the trainee
		}


		#endregion

		#region Commands
		public RelayCommand CloseCommand
		{
			get { return _CloseCommand; }
			set
			{
				_CloseCommand = value;
				RaisePropertyChanged(() => CloseCommand);
			}
		}

		bool CloseCommandCanExecute()
		{
			return true;
		}

		/// <summary>
		/// Closes the window.
		/// </summary>
		void CloseCommandExecute()
		{
			// Always passes; the check is kept so that all execute methods share the same shape.
			if (CloseCommandCanExecute())
			{
				// Raised with this view model as sender. With no subscriber, nothing happens.
				if (Close != null) Close(this, EventArgs.Empty);
			}
		}
		public event EventHandler Close;

		public RelayCommand SaveCommand
		{
			get { return _SaveCommand; }
			set
			{
				_SaveCommand = value;
				RaisePropertyChanged(() => SaveCommand);
			}
		}

		bool SaveCommandCanExecute()
		{
			return true;
		}

		void SaveCommandExecute()
		{
			if (SaveCommandCanExecute())
			{
				// All busy checks and the choice of endpoint for the mode are made inside
				// SaveSampleAndMarkup.
				SaveSampleAndMarkup();
			}
		}

        public RelayCommand ReloadImagesCommand
        {
            get { return _ReloadImagesCommand; }
            set
            {
                _ReloadImagesCommand = value;
                RaisePropertyChanged(() => ReloadImagesCommand);
            }
        }

        bool ReloadImagesCommandCanExecute()
        {
            return true;
        }

        void ReloadImagesCommandExecute()
        {
            if (ReloadImagesCommandCanExecute())
            {
               // Reloading the markup clears SampleMarkup and OrigSampleMarkup and refills both
               // from the server, so unsaved point edits are dropped.
               LoadSamplePhotos();
			   LoadSampleMarkup();
            }
        }


		public RelayCommand ReferCommand
		{
			get { return _ReferCommand; }
			set
			{
				_ReferCommand = value;
				RaisePropertyChanged(() => ReferCommand);
			}
		}

		bool ReferCommandCanExecute()
		{
			return true;
		}

		void ReferCommandExecute()
		{
			if (ReferCommandCanExecute())
			{
				ReferSample();
			}
		}

		public RelayCommand ShowReferredReasonCommand
		{
			get { return _ShowReferredReasonCommand; }
			set
			{
				_ShowReferredReasonCommand = value;
				RaisePropertyChanged(() => ShowReferredReasonCommand);
			}
		}
		private void ShowReferredReasonCommandExecute()
		{
            string title = "Referral Reason";
            // A trainee sample takes precedence over a lab sample. With neither loaded, no window
            // is shown.
            if (TraineeSample != null)
            {
                var w = new RalreTra.Controls.MessageDisplayWindow(title, TraineeSample.RejectedReason);
                w.ShowDialog();
            }
            else if (Sample != null)
            {
                // A lab sample's reason text is titled as an issue when it is rejected, and as a
                // referral otherwise.
                if (Sample.Rejected)
                    title = "Sample Issue";
                var w = new RalreTra.Controls.MessageDisplayWindow(title, Sample.RejectedReason);
                w.ShowDialog();
            }
		}

        /// <summary>
        /// Camera Zoom Exec
        /// </summary>
        private void ZoomInExecute()
        {
            if(ZoomInAction != null)
                    ZoomInAction();
        }

        private void ZoomOutExecute()
        {
            if (ZoomOutAction != null)
                    ZoomOutAction();
        }

		public bool ShowReferralButton
		{
			// A trainee sample shows the button only when it is rejected and in review. A lab
			// sample shows it in review when it is either referred or rejected.
			get
			{
				// if trainee sample is set to rejected show... trainee should be informed when the sample for tutor is cleared
				if(TraineeSample != null)
					return (TraineeSample.Rejected.Value && IsReview);
				else
					return Sample != null && ((Sample.Referred || Sample.Rejected) && IsReview);
			}
		}

		public string ViewReferralButtonText
		{
			get
			{
				// Rejection is checked before referral, so a lab sample that is both rejected and
				// referred shows "View Sample Issue". When nothing applies, the result is null.
				if (TraineeSample != null)
				{
					if (TraineeSample.Rejected.Value)
						return "View Referral Reason";

				}
				if (Sample != null)
				{
                    if (Sample.Rejected)
                    {
                        return "View Sample Issue";
                    }
                    else if (Sample.Referred)
                    {
                        return "View Referral Reason";
                    }
				}
				return null;
			}
		}

		public RelayCommand ClearSelectedParticlesCommand
		{
			get { return _ClearSelectedParticlesCommand; }
			set
			{
				_ClearSelectedParticlesCommand = value;
				RaisePropertyChanged(() => ClearSelectedParticlesCommand);
			}
		}

		bool ClearSelectedParticlesCommandCanExecute()
		{
			// The command works per particle type, so it needs a selected type.
			return SelectedParticleType != null;
		}

		/// <summary>
		/// Clears the selected particle types from the markup.
		/// </summary>
		void ClearSelectedParticlesCommandExecute()
		{
			if (ClearSelectedParticlesCommandCanExecute())
			{
				// Marks the markup unsaved even if the user then answers No.
				isSaved = false;
				if (MessageBox.Show(string.Format("Are you sure you want to remove all '{0}' Particle points?", SelectedParticleType.FullName), "Remove Particle Points?", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
				{
					// Takes points of the selected type whether active or not. ToList below takes
					// a copy, because removing from the collection while enumerating this lazy
					// query would throw.
					var markupToRemove = this.SampleMarkup.Where(v => v.ParticleTypeID == SelectedParticleType.ParticleTypeID);

					if (markupToRemove.Any())
					{
						foreach (var sampleMarkup in markupToRemove.ToList())
						{
							// Points already stored on the server (positive MarkupID) are
							// deactivated so the next save sends them as inactive. Points never
							// saved are removed outright.
							if (sampleMarkup.MarkupID > 0) //saved markup
							{
								sampleMarkup.Active = false;
							}
							else
							{
								this.SampleMarkup.Remove(sampleMarkup);
							}
						}

						// Recounts this type from scratch; only active points are counted, so
						// deactivated ones drop out.
						SetSingleParticleCount(SelectedParticleType.ParticleTypeID);
					}
				}
					
				}
			else
			{
				MessageBox.Show("Please select a Particle Type to remove all markup points.");
			}
		}

		public RelayCommand AddRejectedReasonWindowCommand
		{
			get { return _AddRejectedReasonWindowCommand; }
			set
			{
				_AddRejectedReasonWindowCommand = value;
				RaisePropertyChanged(() => AddRejectedReasonWindowCommand);
			}
		}

		bool AddRejectedReasonWindowCommandCanExecute()
		{
			return true;
		}

		void AddRejectedReasonWindowCommandExecute()
		{
			this.AddRejectedReasonWindow();
		}

		/// <summary>
		/// Adds the rejected reason.
		/// </summary>
		private void AddRejectedReasonWindow()
		{
			// The sample the server recorded the issue on takes the place of the shown one, as a
			// referral's reply does, so a rejected lab sample is known here.
			var rejected = ShowRejectedReasonWindow();
			// The returned sample also becomes the original, so the recorded issue does not appear
			// as an unsaved change.
			if (rejected != null)
				Sample = OrigSample = rejected;

			continueTest = true;

			//Close if Sample was rejected.
			if (this.Close != null)
			{
				// Acts only when a Close handler exists. A rejected lab sample closes the window
				// straight away. A rejected trainee sample is saved instead, which goes through
				// training scoring, where a rejection scores 15 or 0.
				if (Sample != null && Sample.Rejected)
				{
					Close(this, EventArgs.Empty);
				}
				else if (TraineeSample != null)
				{
					if (TraineeSample.Rejected.Value)
					{
						SaveSampleAndMarkup();
					}
				}
			}
		}

		/// <summary>
		/// Asks for the issue in the dialog; gives the sample back when an issue was recorded on it.
		/// </summary>
		protected virtual Sample ShowRejectedReasonWindow()
		{
			AddRejectedReasonWindow w;

			//Get rejected reason from user.
			if (IsLabMarkup)
			{
				w = new AddRejectedReasonWindow();
			}
			else
			{
				// Trainee mode passes the training sample to the dialog; lab mode uses the dialog
				// without one. Either way the dialog is given sampleId and shown modally.
				w = new AddRejectedReasonWindow(TraineeSample);
			}

			w.RejectSingle(sampleId);

			w.ShowDialog();
			return w.RejectedSample;
		}

		// Kept apart, as the dialogs are, so the jobs run (e.g. under test) where the window types
		// cannot be loaded.
		protected virtual void ShowMessage(string message, string caption = "")
		{
			MessageBox.Show(message, caption);
		}

		protected virtual void ShowWebError(Exception error)
		{
			ObvoTia.Helpers.WebErrorHelper.ProcessWebError(error);
		}

		public RelayCommand CompleteCommand
		{
			get { return _CompleteCommand; }
			set
			{
				_CompleteCommand = value;
				RaisePropertyChanged(() => CompleteCommand);
			}
		}

		bool CompleteCommandCanExecute()
		{
			return true;
		}

		void CompleteCommandExecute()
		{
			if (CompleteCommandCanExecute())
			{
				CompleteSample();
			}
		}

		public RelayCommand OpenSampleCommand
		{
			get { return _OpenSampleCommand; }
			set
			{
				_OpenSampleCommand = value;
				RaisePropertyChanged(() => OpenSampleCommand);
			}
		}

		bool OpenSampleCommandCanExecute()
		{
			// Opening the full sample is offered only in lab markup, never for a master sample,
			// and only to staff with controller permission. The event carries sampleId.
			return !IsMasterSample
				&& IsLabMarkup
				&& WebFactory.Staff.MarkupControllerPerm;
		}

		public event EventHandler<GenericSelectedEventArgs> OpenSample;

		void OpenSampleCommandExecute()
		{
			if (OpenSampleCommandCanExecute() && OpenSample != null)
			{
				OpenSample(this, new GenericSelectedEventArgs(sampleId));
			}
		}

		/// <summary>
		/// Opens the sample comments.
		/// </summary>
		public RelayCommand ViewSampleCommentsCommand
		{
			get { return _ViewSampleCommentsCommand; }
			set
			{
				_ViewSampleCommentsCommand = value;
				RaisePropertyChanged(() => ViewSampleCommentsCommand);
			}
		}


		bool ViewSampleCommentsCommandCanExecute()
		{
			return WebFactory.Staff.MarkupControllerPerm || WebFactory.Staff.MarkupPerm;
		}

		/// <summary>
		/// Views the sample comments.
		/// </summary>
		void ViewSampleCommentsCommandExecute()
		{
			if (ViewSampleCommentsCommandCanExecute())
			{
				// The factory result is cast to Window here, so a factory that returns anything
				// else throws an invalid cast exception. Setting DataContext to this view model
				// lets the comments window bind to the same sample.
				Window w = (Window)NewCommentsWindow();
				w.DataContext = this;
				w.ShowDialog();
			}
		}
		public RelayCommandGeneric<ParticleType> SelectParticleTypeCommand
		{
			get { return _SelectParticleTypeCommand; }
			set
			{
				_SelectParticleTypeCommand = value;
				RaisePropertyChanged(() => SelectParticleTypeCommand);
			}
		}

		bool SelectParticleTypeCommandCanExecute(ParticleType param)
		{
			return param != null;
		}

		void SelectParticleTypeCommandExecute(ParticleType param)
		{
			if (SelectParticleTypeCommandCanExecute(param))
			{
				SelectedParticleType = param;
			}
		}

		public RelayCommand GoToNextTrainingSampleCommand { get; set; }
		private void GoToNextTrainingSampleCommandExecute()
		{
			// A StudentTestOrder of 1 or less is treated as the last test in the batch. The
			// message reads Batch.BatchName, so the batch request must have completed first.
			if (TraineeSample.StudentTestOrder <= 1)
			{
				MessageBox.Show("You have completed test batch " + Batch.BatchName);
			}
			else
			{
				SampleMarkupManager.GetNextTrainingTest();
			}

			// Closes after either branch, without going through CloseSave.
			Close(this, EventArgs.Empty);
		}

		public RelayCommand RecalculateResultCommand { get; set; }
		private void RecalculateResultCommandExecute()
		{
			TrainingRecalculate();
		}

		public RelayCommand ToggleNoticeCommand { get; set; }

		private void ToggleNoticeCommandExecute()
		{
			ShowNotices = !ShowNotices;
		}

		public RelayCommand ClearSelectedTechMarkupCommand { get; set; }

		private void ClearSelectedTechMarkupCommandExecute()
		{
			SelectedMarkupTechRecord = null;
		}

		#region CompleteTechnical

		public RelayCommand CompleteAuditCommand { get; set; }
		private void CompleteAuditCommandExecute()
		{
			CompleteAudit(AuditAction.CheckSave);
		}
		private void CompleteAudit(AuditAction auditAction)
		{
			// Reuses IsSaving, so normal saves and CloseSave wait for the audit request as well.
			IsSaving = true;//for all purposes
			// Read as a nullable value; its Value is taken below, so an audit must be current
			// before this runs.
			var auditId = SampleMarkupManager.CurrentAuditId;


			WebClient savewc = WebFactory.ReturnWebClient();
			savewc.UploadStringCompleted += CompleteAudit_wc_UploadStringCompleted;

			// Copies the coccidia and tapeworm selections onto Sample before it is serialized.
			SetSampleCoccidiaAndTapeworm();

			// When a technician markup has been chosen for results, its id is sent so the server
			// can use it in place of the shown markup.
			int? selectedTechniciaMarkupId = null;
			if (FinalTechnicianMarkup != null)
			{
				selectedTechniciaMarkupId = FinalTechnicianMarkup.Id;
			}

			var markupWithSample = new SampleWithMarkup
			{
				Markup = SampleMarkup,
				Sample = Sample,
				IsAudit = IsAudit,
				FinalMarkupId = selectedTechniciaMarkupId
			};


			var auditMarkup = new Models.AuditSampleWithMarkup
			{
				AuditAction = auditAction,
				SampleWithMarkup = markupWithSample,
				AuditId = auditId.Value
			};

			// The reply is handled in CompleteAudit_wc_UploadStringCompleted, which may call this
			// method again with a different action.
			savewc.UploadStringAsync(WebFactory.BuildUri("api/markup/CompleteAuditMarkup/"),
				JsonConvert.SerializeObject(auditMarkup));
		}

		private void CompleteAudit_wc_UploadStringCompleted(object sender, UploadStringCompletedEventArgs e)
		{
			// Cleared first. If the reply asks for an action, the new CompleteAudit call sets it
			// again.
			IsSaving = false;

			WebClient wc = (WebClient)sender;
			wc.UploadStringCompleted -= CompleteAudit_wc_UploadStringCompleted;

			if (e.Error == null)
			{

				var response = JsonConvert.DeserializeObject<AuditCompleteResponse>(e.Result);

				var completeResponse = new System.Text.StringBuilder();

				completeResponse.AppendLine("Audit completed successfully.");

				switch (response.AuditCompleteStatus)
				{
					// When results have already been sent, the user picks the action to send
					// again. The method returns before the message, the next-audit retrieval and
					// the close, so the window stays open until a later reply brings another
					// status. If the dialog gives no action, nothing is sent and the window stays
					// open.
					case AuditCompleteStatus.ResultsSent:
						var auditAction = PromptAuditAction(response);
						if(auditAction.HasValue)
						{
							CompleteAudit(auditAction.Value);
						}
						return;
					// Every other status adds its explanation lines to the shared success text; a
					// status not listed adds none.
					case AuditCompleteStatus.Saved:
						completeResponse.AppendLine("This count will be used when the results are sent out");
						break;
					case AuditCompleteStatus.SavedNoNotify:
						completeResponse.AppendLine("Results have already been sent out");
						completeResponse.AppendLine("This count will be used to update the result");
						completeResponse.AppendLine("The client will not be notified");
						break;
					case AuditCompleteStatus.SavedNotify:
						completeResponse.AppendLine("Results have already been sent out");
						completeResponse.AppendLine("This count will be used to update the result");
						completeResponse.AppendLine("The sample will be put into the notify list to contact the client");
						break;
					case AuditCompleteStatus.ChangesIgnored:
						completeResponse.AppendLine("The changes made have not been stored");
						break;
					case AuditCompleteStatus.ChangesSavedUsingExisting:
						completeResponse.AppendLine("The changes made have been stored");
						completeResponse.AppendLine("The existing counts will still be used for the result");
						break;
				}
				completeResponse.AppendLine("");
				completeResponse.AppendLine("You will be assigned the next sample to Audit.");

				ShowMessage( completeResponse.ToString(), "Sample Audit Completed");

				// Set before closing so that CloseSave, if called on close, does not prompt.
				isSaved = true;

				// Asks for the next audit sample before this window closes.
				MarkupWindowLibrary.Markup.SampleMarkupManager.AutoRetrieveSampleAuditMarkup();
				CloseCommand.Execute();
			}
			else
			{
				ShowWebError(e.Error);
			}
			wc.Dispose();
		}

		/// <summary>
		/// Asks, in the dialog, which action the audit is sent again with.
		/// </summary>
		protected virtual AuditAction? PromptAuditAction(AuditCompleteResponse response)
		{
			var dialog = new AuditActionDialog(response);
			dialog.ShowDialog();
			return dialog.Result;
		}

		#endregion

		public RelayCommand ClearSelectionForResultsCommand { get; set; }

		private void ClearSelectionForResultsCommandExecute()
		{
			// Clears the final flag on every record. Setting FinalTechnicianMarkup to null then
			// recounts from SampleMarkup and allows point edits again.
			foreach (var r in MarkupTechRecords)
			{
				r.IsFinal = false;
			}
			FinalTechnicianMarkup = null;
		}

		public RelayCommand UseSelectedForResultsCommand { get; set; }
		private void UseSelectedForResultsCommandExecute()
		{
			if (SelectedMarkupTechRecord == null)
			{
				MessageBox.Show("Please Select a technician Mark-up");
				return;
			}

			foreach (var r in MarkupTechRecords)
			{
				// Compares by reference, so exactly the selected record becomes final and every
				// other record loses the flag.
				r.IsFinal = r == SelectedMarkupTechRecord;
			}

			FinalTechnicianMarkup = SelectedMarkupTechRecord;
		}

        public RelayCommandGeneric<IList<double>> AddRemoveMarkupPointCommand
        {
            get { return _AddRemoveMarkupPointCommand; }
            set
            {
                _AddRemoveMarkupPointCommand = value;
                RaisePropertyChanged(() => AddRemoveMarkupPointCommand);
            }
        }

        bool AddRemoveMarkupPointCommandCanExecute(IList<double> param)
        {
            // Needs exactly two numbers, the first read as x and the second as y, plus a selected
            // type and an editable view.
            return !ViewOnly && param != null && param.Count == 2 && SelectedParticleType != null && !ShowMarkupTrainingResults;
        }

		void AddRemoveMarkupPointCommandExecute(IList<double> param)
		{
			if (AddRemoveMarkupPointCommandCanExecute(param))
			{
				// Points cannot be edited while a technician snapshot or a final technician markup
				// is shown, because the view is not showing SampleMarkup itself then. The hint
				// about clearing the final markup is added only in audit mode.
				if (SelectedMarkupTechRecord != null)
				{
					ShowMessage("Points cannot be added or removed while reviewing technician changes." + Environment.NewLine + "Please clear the selected technican review to make changes.");
					return;
				}

				if (FinalTechnicianMarkup != null)
				{
					var m = new System.Text.StringBuilder();
					m.AppendLine("Points cannot be added or removed while an existing technician Mark-up is used for results.");
					if (IsAudit)
					{
						m.AppendLine("Please clear using technican Mark-up for the final results to make changes.");
					}
					ShowMessage(m.ToString());
					return;
				}


				var x = param[0];
				var y = param[1];

				AddRemoveMarkupPoint(SelectedParticleType, x, y);
			}
		}

		public RelayCommand HelpCommand
		{
			get
			{
				return _HelpCommand;
			}
			set
			{
				_HelpCommand = value;
				RaisePropertyChanged(() => HelpCommand);
			}
		}

		/// <summary>
		/// Views the help document.
		/// </summary>
		public void HelpCommandExecute()
		{
			// Shows the shared help window without blocking and brings it to the front. DoDispose
			// closes it.
			Window w = SelectHelpWindow.GetCurrentHelpWindow();

			w.Show();
			w.Activate();
		}
		#endregion

		#region Training Properties

		public TrainingSample TraineeSample
		{
			get { return _TraineeSample; }
			set
			{
				_TraineeSample = value;
				RaisePropertyChanged(() => TraineeSample);
			}
		}

		public MasterSample TrainingParentSample
		{
			get { return _TrainingParentSample; }
			set
			{
				_TrainingParentSample = value;
				RaisePropertyChanged(() => TrainingParentSample);
			}
		}

		#endregion

		public string ClientCountry
		{
			get { return _ClientCountry; }
			set
			{
				_ClientCountry = value;
				RaisePropertyChanged(() => ClientCountry);
			}
		}

		public string RejectedReason
		{
			get { return _RejectedReason; }
			set
			{
				_RejectedReason = value;
				RaisePropertyChanged(() => RejectedReason);
			}
		}

		public ObservableCollection<SampleMarkup> OrigSampleMarkup
		{
			get { return _OrigSampleMarkup; }
		}

		/// <summary>
		/// Raises no notice. SampleMarkup has no setter, so the collection instance is only
		/// replaced here, in the constructors. Every later load empties and refills the same
		/// instance.
		/// </summary>
		private void SetSampleMarkup(ObservableCollection<SampleMarkup> col)
		{
			_SampleMarkup = col;
		}

		public ObservableCollection<SampleMarkup> SampleMarkup
		{
			get { return _SampleMarkup; }
		}

		public ObservableCollection<MasterSampleMarkup> CorrectMarkup
		{
			get { return _CorrectMarkup; }
			set
			{
				// Also notifies ResultPoints, which is computed from it. Removing items with
				// checkMarkCorrect does not raise these notices.
				if (!object.Equals(value, CorrectMarkup))
				{
					_CorrectMarkup = value;
					RaisePropertyChanged(() => CorrectMarkup);
					RaisePropertyChanged(() => ResultPoints);
				}
			}
		}

		public AnimalType AnimalType
		{
			get { return _AnimalType; }
			set
			{
				_AnimalType = value;
				RaisePropertyChanged(() => AnimalType);
				// New animal type data can switch the coccidia and tapeworm selectors on, so the
				// selections are refreshed from the sample.
				CoccidiaAndTapewormRadioSet();
			}
		}

		#region Markup
		private void AddRemoveMarkupPoint(ParticleType particle, double x, double y)
		{
			// Finds points of the same type within the particle's MarkSize of the click, measured
			// as straight-line distance, whether active or not. With MarkSize 20 and a point at
			// (100,100), a click at (110,105) is 11.2 away and hits it, while a click at (130,100)
			// is 30 away and adds a new point.
			var markups = SampleMarkup.Where(v => v.ParticleTypeID == particle.ParticleTypeID).Where(v => Math.Sqrt(Math.Pow(Math.Abs(v.X.Value - x), 2) + Math.Pow(Math.Abs(v.Y.Value - y), 2)) < particle.MarkSize);

			// Tells the incremental count update below whether the count goes up (true) or down
			// (false).
			bool singleCount = true;

			if (markups.Any()) //exists
			{
				var m = markups.First();
				// Points with a positive MarkupID are saved on the server and only toggle: active
				// goes inactive (count -1) and inactive goes active again (count +1). An unsaved
				// point is removed (count -1).
				if (m.MarkupID > 0) //not a new item
				{
					if (m.Active)
					{
						m.Active = false;
						singleCount = false;
					}
					else
					{
						m.Active = true;
					}
				}
				else
				{
					SampleMarkup.Remove(m);
					singleCount = false;
				}

			}
			else
			{
				// New points get the click coordinates cast to int and are treated as unsaved.
				SampleMarkup.Add(new SampleMarkup(sampleId, particle.ParticleTypeID, (int)x, (int)y));
			}
			// Notifies ParticleTypes before the count is changed below; the count change is made
			// on an item of that collection.
			this.RaisePropertyChanged(() => ParticleTypes);

			// Adjusts the count by one rather than recounting, so the count stays right only if it
			// matched the active points before this click.
			SetSingleParticleCount(particle.ParticleTypeID, singleCount);
			isSaved = false;
		}

		public void RemoveNearPoints(double x, double y)
		{
			// Walks backwards so that RemoveAt does not shift items that are still to be checked.
			for (int i = SampleMarkup.Count - 1; i >= 0; i--)
			{
				// Uses a square of 35 on each axis around the point, for any particle type. A
				// point at (100,100) is hit from (130,70), where both differences are 30, but not
				// from (136,100), where x differs by 36.
				if (Math.Abs(SampleMarkup[i].X.Value - x) < 35)
				{
					if (Math.Abs(SampleMarkup[i].Y.Value - y) < 35)
					{

						if (SampleMarkup[i].MarkupID > 0) //not a new item
						{
							SampleMarkup[i].Active = false;
						}
						else
						{
							SampleMarkup.RemoveAt(i);
						}
						// Recounts every type for each point it hits, because points of any type
						// can be removed.
						SetParticleCounts();
					}
				}
			}
		}

		#endregion

		#region Loading and Saving Sample And Markup

		private void LoadSample()
		{
			WebClient wc = WebFactory.ReturnWebClient();
			wc.DownloadStringCompleted += sample_wc_DownloadStringCompleted;
			wc.DownloadStringAsync(WebFactory.BuildUri("api/markup/sample/?sampleId=" + sampleId.ToString()));
		}

		void sample_wc_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
		{
			WebClient wc = (WebClient)sender;
			wc.DownloadStringCompleted -= sample_wc_DownloadStringCompleted;

			if (e.Error == null)
			{
				// Sample and OrigSample are deserialized separately from the same text, so they
				// are distinct objects, and edits to Sample show up when HasChanges compares the
				// two.
				Sample = JsonConvert.DeserializeObject<Sample>(e.Result);
				OrigSample = JsonConvert.DeserializeObject<Sample>(e.Result);
				RaisePropertyChanged(() => IsComplete);
				RaisePropertyChanged(() => ShowCorrect);

				// Runs only after the sample has arrived, which lets the animal type handler read
				// Sample when it sets the coccidia and tapeworm selections.
				InitializeSampleData();
			}
			else
			{
				ObvoTia.Helpers.WebErrorHelper.ProcessWebError(e.Error);
			}
			wc.Dispose();
		}

		private void LoadClientCountry()
		{
			WebClient wc = WebFactory.ReturnWebClient();
			wc.DownloadStringCompleted += ClientCountry_wc_DownloadStringCompleted;
			wc.DownloadStringAsync(WebFactory.BuildUri("api/markup/ClientCountry/?sampleId=" + sampleId.ToString()));
		}

		void ClientCountry_wc_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
		{
			WebClient wc = (WebClient)sender;
			wc.DownloadStringCompleted -= ClientCountry_wc_DownloadStringCompleted;
			if (e.Error == null)
			{
				// The reply is a JSON string, so it is deserialized rather than used as raw text.
				ClientCountry = JsonConvert.DeserializeObject<string>(e.Result);
			}
			else
			{
				ObvoTia.Helpers.WebErrorHelper.ProcessWebError(e.Error);
			}
			wc.Dispose();
		}

		private void LoadAnimalType()
		{
			WebClient wc = WebFactory.ReturnWebClient();
			wc.DownloadStringCompleted += animalType_DownloadStringCompleted;
			wc.DownloadStringAsync(WebFactory.BuildUri("api/markup/sampleAnimalType/?sampleId=" + sampleId.ToString()));
		}

		void animalType_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
		{
			WebClient wc = (WebClient)sender;
			wc.DownloadStringCompleted -= animalType_DownloadStringCompleted;
			if (e.Error == null)
			{
				AnimalType = JsonConvert.DeserializeObject<AnimalType>(e.Result);

			}
			else
			{
				ObvoTia.Helpers.WebErrorHelper.ProcessWebError(e.Error);
			}
			wc.Dispose();
		}

		private void LoadSamplePhotos()
		{
			WebClient wc = WebFactory.ReturnWebClient();
			wc.DownloadStringCompleted += samplePhotos_wc_DownloadStringCompleted;
			// Lab and training modes use different endpoints with the same sampleId. In training,
			// sampleId is the master sample's original sample id.
			if (IsLabMarkup)
				wc.DownloadStringAsync(WebFactory.BuildUri("api/markup/samplephotos/?sampleId=" + sampleId.ToString()));
			else
				wc.DownloadStringAsync(WebFactory.BuildUri("api/markuptraining/samplephotos/?sampleId=" + sampleId.ToString()));
		}

		void samplePhotos_wc_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
		{
			WebClient wc = (WebClient)sender;
			wc.DownloadStringCompleted -= samplePhotos_wc_DownloadStringCompleted;
			
			if (e.Error == null)
			{
				var photos = JsonConvert.DeserializeObject<IEnumerable<Photo>>(e.Result);
				// A null reply clears the photos; a failed request leaves the previous photos in
				// place.
				if (photos != null)
					SamplePhotos = new ObservableCollection<Photo>(photos);
				else
				{
					SamplePhotos = null;
				}
			}
			else
			{
				ObvoTia.Helpers.WebErrorHelper.ProcessWebError(e.Error);
			}
			wc.Dispose();
		}

		private void LoadSampleMarkup()
		{
			WebClient wc = WebFactory.ReturnWebClient();
			wc.DownloadStringCompleted += sampleMarkup_wc_DownloadStringCompleted;
			
			// When no branch applies (a trainee's first attempt), no request is sent and the
			// trainee starts from the empty collection. The tutor path uses MasterID, and the
			// trainee review path uses TrainingSampleID, not sampleId.
			if (IsLabMarkup)
				wc.DownloadStringAsync(WebFactory.BuildUri("api/markup/samplemarkup/?sampleId=" + sampleId.ToString()));
			else if(IsMasterSample) //tutor
				wc.DownloadStringAsync(WebFactory.BuildUri("api/markuptraining/tutorsamplemarkup/?sampleId=" + TrainingParentSample.MasterID.ToString()));
			else if(IsReview) //trainnee
				wc.DownloadStringAsync(WebFactory.BuildUri("api/markuptraining/traineemarkup/?sampleID=" + TraineeSample.TrainingSampleID.ToString()));
		}

		void sampleMarkup_wc_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
		{
			WebClient wc = (WebClient)sender;
			wc.DownloadStringCompleted -= sampleMarkup_wc_DownloadStringCompleted;
			if (e.Error == null)
			{
				var markup = JsonConvert.DeserializeObject<IEnumerable<SampleMarkup>>(e.Result);

				// Cleared and refilled in place so the view keeps the same collection instance.
				_SampleMarkup.Clear();

				// A null deserialization result leaves the collection empty.
				foreach (var m in markup ?? Enumerable.Empty<SampleMarkup>())
					_SampleMarkup.Add(m);

				// Does nothing until ParticleTypes has also arrived; the ParticleTypes setter
				// recounts when it does.
				SetParticleCounts();

				if (markup != null)
				{
					// The originals are a second copy, so switching a saved point off shows up in
					// HasChanges.
					_OrigSampleMarkup.Clear();
					foreach (var m in JsonConvert.DeserializeObject<IEnumerable<SampleMarkup>>(e.Result))
						_OrigSampleMarkup.Add(m);
				}

				// A trainee review compares against the tutor's points, which need the parent
				// sample's MasterID. If the parent sample has not arrived yet, the request is left
				// to its handler through correctMarkupPending.
				if (IsTraineeReview)
				{
					if (TrainingParentSample != null)
						LoadCorrectMarkup();
					else
						correctMarkupPending = true;
				}
			}
			else
			{
				ObvoTia.Helpers.WebErrorHelper.ProcessWebError(e.Error);
			}
			wc.Dispose();
		}

		/// <summary>
		/// Saves the sample and markup data.
		/// </summary>
		private void SaveSampleAndMarkup()
		{
			// Refuses while a completion or another save is running, because either reply would
			// replace the sample and markup under the new request.
			if (IsCompleting)
			{
				ShowMessage("Completing is progress. " + Environment.NewLine + "Please wait.");
				return;
			}
			if (IsSaving)
			{
				ShowMessage("Save in progress. " + Environment.NewLine + "Please wait.");
				return;
			}

			// Outside lab markup and master samples, saving means a trainee submission, which is
			// scored before it is sent.
			if (!IsLabMarkup && !IsMasterSample) //trainee review set
			{
				IsSaving = true;
				trainingsave();
			}
			else
			{

				IsSaving = true;

				WebClient savewc = WebFactory.ReturnWebClient();
				savewc.UploadStringCompleted += SaveSampleAndMarkup_wc_UploadStringCompleted;

				// Copies the selections onto the sample that matches the mode before it is
				// serialized.
				SetSampleCoccidiaAndTapeworm();

				// Tutor saves send the master sample and go to the training endpoint. Their reply
				// is not read back (see the handler).
				if (IsMasterSample) //save tutor markup
				{
					var markupWithSample = new MasterSampleWithMarkup
					{
						Markup = SampleMarkup, //ObservableCollection must match List
						Sample = TrainingParentSample
					};

					savewc.UploadStringAsync(WebFactory.BuildUri("api/markuptraining/MasterWithMarkupSave"),
						JsonConvert.SerializeObject(markupWithSample));
				}
				else
				{
					// Lab saves include the chosen final technician markup id, or null when none
					// is chosen.
					int? selectedTechniciaMarkupId = null;
					if (FinalTechnicianMarkup != null)
					{
						selectedTechniciaMarkupId = FinalTechnicianMarkup.Id;
					}

					var markupWithSample = new SampleWithMarkup
					{
						Markup = SampleMarkup,
						Sample = Sample,
						IsAudit = IsAudit,
						FinalMarkupId = selectedTechniciaMarkupId
					};

					savewc.UploadStringAsync(WebFactory.BuildUri("api/markup/save/"),
						JsonConvert.SerializeObject(markupWithSample));

				}
			}
		}

		void SaveSampleAndMarkup_wc_UploadStringCompleted(object sender, UploadStringCompletedEventArgs e)
		{
			// Cleared first, so a second save can start as soon as this reply is handled, even on
			// error.
			IsSaving = false;

			WebClient wc = (WebClient)sender;
			wc.UploadStringCompleted -= SaveSampleAndMarkup_wc_UploadStringCompleted;
			if (e.Error == null)
			{
				// A tutor save returns no lab sample, so only lab saves rebuild the sample and
				// markup from the reply.
				if (!IsMasterSample) //tutor markup returns no lab sample
				{
					var m = JsonConvert.DeserializeObject<SampleWithMarkup>(e.Result);

					if (m != null)
					{
						// The server's copy replaces the sample and markup, including the
						// MarkupIDs of newly stored points, so later toggles deactivate those
						// points instead of removing them.
						Sample = m.Sample;
						//copy markup onto existing markup collection so not to disrupt markup timeout
						_SampleMarkup.Clear();
						foreach (var s in m.Markup)
							_SampleMarkup.Add(s);

						// The filtered technician points and the counts are rebuilt from the
						// refreshed markup.
						SetFilteredMarkupPoints();
						SetParticleCounts();
						// A second deserialization gives the originals their own objects, so later
						// edits to the current markup are not mirrored into them.
						var m2 = JsonConvert.DeserializeObject<SampleWithMarkup>(e.Result);
						OrigSample = m2.Sample;
						_OrigSampleMarkup.Clear();
						foreach (var s in m2.Markup)
							_OrigSampleMarkup.Add(s);
					}

					// Technician records and points are reloaded after every lab save.
					ReloadTechnicianMarkups();
				}
				ShowMessage("Markup saved successfully", "Save Successful");

				isSaved = true;
				// Closes only when the save was started from CloseSave. The flag is reset below
				// whatever the outcome.
				if (_closeSave)
				{
					Close(this, EventArgs.Empty); //close window
				}
			}
			else
			{
				ShowWebError(e.Error);
			}
			wc.Dispose();
			_closeSave = false;
		}

		#endregion

		#region Curve Results

		/// <summary>
		/// Results to Be Sent to Server for Outputting
		/// </summary>
		public List<TraineeSampleMarkup> ResultPoints
		{
			// Built fresh on every read and empty unless training results are shown and both
			// collections exist.
			get
			{
				List<TraineeSampleMarkup> markupResults = new List<TraineeSampleMarkup>();
				if (ShowMarkupTrainingResults && CorrectMarkup != null && SampleMarkup != null)
				{
					// Works on a copy, so matching can consume tutor points without touching
					// CorrectMarkup.
					var tutorMarkupCopy = new List<MasterSampleMarkup>(CorrectMarkup);
					foreach (var point in SampleMarkup)
					{
						// For each trainee point, in collection order, takes the nearest
						// unconsumed tutor point of the same type within a straight-line distance
						// of 80. Matching is greedy: with a tutor point at (100,100), a trainee
						// point at (150,100) listed first takes it at distance 50, and a later
						// trainee point at (120,100) is marked incorrect even though it is closer.
						var result = tutorMarkupCopy.Where(s =>
							s.ParticleTypeID == point.ParticleTypeID && //ParticleType Matches
							Math.Sqrt( //Distance from tutor's markup point to trainee's markup point
							Math.Pow(s.Y - point.Y.Value, 2) +
							Math.Pow(s.X - point.X.Value, 2)) < 80).OrderBy(s => //Close than 80 units away
							Math.Sqrt(Math.Pow(s.Y - point.Y.Value, 2) +
							Math.Pow(s.X - point.X.Value, 2))); //ordered by closest point
						if (result.Any())
						{
							var firstMatch = result.First(); // get closest point for comparison
							// Removing the matched tutor point means each one pairs with at most
							// one trainee point. Whatever remains afterwards was missed.
							tutorMarkupCopy.Remove(firstMatch); // remove tutor point so we can check for missing trainee points
							markupResults.Add(new TraineeSampleMarkup(point.SampleID, firstMatch.ParticleTypeID, point.X.Value, point.Y.Value, true)); //mark as correct
						}
						else
						{
							markupResults.Add(new TraineeSampleMarkup(point.SampleID, point.ParticleTypeID, point.X.Value, point.Y.Value, false));
							//mark as incorrect
						}
					}
					// Leftover tutor points are added as incorrect and flagged Missed. They carry
					// sampleId, while trainee points carry their own SampleID.
					foreach (var p in tutorMarkupCopy)
					{
						markupResults.Add(new TraineeSampleMarkup(sampleId, p.ParticleTypeID, p.X, p.Y, false) { Missed = true } /*Markup Missed by trainee*/);
					}
				}
				return markupResults;
			}

		}

		#endregion

		#region Trainee Correctness

		public bool ShowMarkupTrainingResults
		{
			get
			{
				return _ShowMarkupTrainingResults;
			}
			set
			{
				// Showing results also makes ViewOnly true, which switches point editing off, so
				// ViewOnly is notified along with ResultPoints.
				if (value != ShowMarkupTrainingResults)
				{
					_ShowMarkupTrainingResults = value;
					RaisePropertyChanged(() => ShowMarkupTrainingResults);
					RaisePropertyChanged(() => ResultPoints);
					RaisePropertyChanged(() => ViewOnly);
				}
			}
		}

		#endregion

		#region Training Save
		/// <summary>
		/// Does the same scoring as trainingsave but posts to the recalculation endpoint. It
		/// neither turns results on nor sets IsSaving.
		/// </summary>
		private void TrainingRecalculate()
		{
			// Restores the full tutor list first, because earlier scoring removed the matched
			// points from CorrectMarkup.
			if (_FullCorrectMarkup != null)
				CorrectMarkup = new ObservableCollection<MasterSampleMarkup>(_FullCorrectMarkup);
			// Must run before calculateScore. After it, CorrectMarkup holds only the tutor points
			// that no trainee point matched, and the score message reads their count as the missed
			// eggs.
			var marks = GenerateTrainingMarkup();
			SetSampleCoccidiaAndTapeworm();
			TraineeSample.Score = calculateScore(marks);
			var markupWithSample = new CyneRex.Models.SampleWithMarkup
			{
				Markup = marks,
				Sample = TraineeSample
			};
			WebClient wc = WebFactory.ReturnWebClient();
			wc.UploadStringCompleted += trainingsave_wc_UploadStringCompleted;
			wc.UploadStringAsync(WebFactory.BuildUri("api/markuptraining/TrainingMarkupRecalcuate/"), JsonConvert.SerializeObject(markupWithSample));
		}


		private void trainingsave()
		{
			// Results are switched on before anything is sent, so the view locks editing and can
			// show the result points.
			ShowMarkupTrainingResults = true; //Show Marking Results

			if (_FullCorrectMarkup != null)
				CorrectMarkup = new ObservableCollection<MasterSampleMarkup>(_FullCorrectMarkup);
			// Same order as in TrainingRecalculate: matching consumes CorrectMarkup before the
			// score is computed.
			var marks = GenerateTrainingMarkup();
			SetSampleCoccidiaAndTapeworm();
			TraineeSample.Score = calculateScore(marks);
			var markupWithSample = new CyneRex.Models.SampleWithMarkup
			{
				Markup = marks,
				Sample = TraineeSample
			};
			WebClient wc = WebFactory.ReturnWebClient();
			wc.UploadStringCompleted += trainingsave_wc_UploadStringCompleted;
			wc.UploadStringAsync(WebFactory.BuildUri("api/markuptraining/trainingmarkupsave/"), JsonConvert.SerializeObject(markupWithSample));
		}

		private List<TraineeSampleMarkup> GenerateTrainingMarkup()
		{
			//point result
			var marks = new List<TraineeSampleMarkup>();

			// Includes every point in SampleMarkup, active or not. Coordinates are cast to int and
			// the training sample id is used.
			foreach (var point in SampleMarkup)
			{
				bool correct = checkMarkCorrect(point);
				marks.Add(new TraineeSampleMarkup(TraineeSample.TrainingSampleID, point.ParticleTypeID, (int)point.X, (int)point.Y, correct));
			}

			return marks;
		}

		/// <summary>
		/// Matches within 80 on each axis separately (a square), for the same type, and prefers the
		/// nearest tutor point by summed axis distance. With a tutor point at (100,100), a trainee
		/// point at (170,170) passes, since both differences are 70.
		/// </summary>
		private bool checkMarkCorrect(SampleMarkup point)
		{
			//is it within an acceptable distance from the tutor's markup?
			var result =
				CorrectMarkup.Where(
					s =>
					Math.Abs(s.X - (int)point.X) < 80 && Math.Abs(s.Y - (int)point.Y) < 80 &&
					s.ParticleTypeID == point.ParticleTypeID).OrderBy(
						s => Math.Abs(s.Y - point.Y.Value) + Math.Abs(s.X - point.X.Value));
				
				if (result.Any())
				{
					// Consumes the matched tutor point, so a second trainee point near the same
					// tutor point is not counted as correct.
					CorrectMarkup.Remove(result.First());  // remove correct tutor point

					return true;
				}
			
			return false;
		}

		private int calculateScore(List<TraineeSampleMarkup> marks)
		{
			int result;
			// Counts the marks that checkMarkCorrect accepted.
			int correctCount = correctMarks(marks);
			//score sample
			if (TrainingParentSample.ShouldBeRejected)
			{
				// A sample that should be referred scores 15 when the trainee referred it and 0
				// otherwise, whatever points were marked.
				if (TraineeSample.Rejected.GetValueOrDefault())
				{
					result = 15;
					scoreMessage = "Sample referred: Correct" + Environment.NewLine + "Score: " + result;
				}
				else
				{
					result = 0;
					scoreMessage = "Sample not referred: Incorrect" + Environment.NewLine + "Score: " + result;
				}
			}
			else
			{
				if (!TraineeSample.Rejected.GetValueOrDefault())
				{
					// Each correct point adds one and each other point subtracts one. With 8
					// points of which 6 are correct, the score is 6 - 2 = 4; with 5 points and 1
					// correct, it is 1 - 4 = -3.
					result = correctCount - (SampleMarkup.Count() - correctCount);

					// The total egg count adds the tutor points left unmatched in CorrectMarkup,
					// so with 6 correct and 3 missed the text reads "6/9". The incorrect count is
					// correct minus score: 6 - 4 = 2.
					scoreMessage = "Sample not referred: Correct" + Environment.NewLine + "" + correctCount + "/" + (correctCount + (CorrectMarkup.Count())) + " Eggs marked up" + Environment.NewLine + (correctCount - result) + " Eggs marked incorrectly" + Environment.NewLine + "Score: " + result;
				}
				else
				{
					result = 0;
					scoreMessage = "Sample referred: Incorrect" + Environment.NewLine + "Score: " + result;
				}
			}
			return result;
		}

		/// <summary>
		/// Counts the marks whose Correct flag is set.
		/// </summary>
		private int correctMarks(List<TraineeSampleMarkup> marks)
		{
			return marks.Where(s => s.Correct).Count();
		}

		private void trainingsave_wc_UploadStringCompleted(Object sender, UploadStringCompletedEventArgs e)
		{
			// Handles the replies to both the training save and the recalculation. IsSaving is
			// cleared in both cases, though only the save set it.
			IsSaving = false;
			WebClient wc = (WebClient)sender;
			wc.UploadStringCompleted -= trainingsave_wc_UploadStringCompleted;
			if (e.Error == null)
			{
				// The server's training sample replaces the local one. A null reply marks the work
				// as saved and closes the window.
				var sample = JsonConvert.DeserializeObject<CyneRex.Models.SampleWithMarkup>(e.Result);
				if (sample != null)
				{
					TraineeSample = sample.Sample;

					// Only a first attempt gets the score message; in review the results are
					// already shown.
					if (!IsReview)
					{
						MessageBox.Show(scoreMessage + Environment.NewLine + "Please review your mark-up.");
					}
					isSaved = true;
				}
				else
				{

					isSaved = true;
					Close(this, EventArgs.Empty);
				}
			}
			else
			{
				ObvoTia.Helpers.WebErrorHelper.ProcessWebError(e.Error);
			}
			wc.Dispose();
		}

		#endregion

		#region Refer or Reject


		/// <summary>
		/// Refers the sample to the manager.
		/// </summary>
		private void ReferSample()
		{
			// Only one referral can run at a time.
			if (IsReferring)
			{
				ShowMessage("Referring sample in progress. " + Environment.NewLine + "Please wait.");
				return;
			}

			// A cancelled dialog returns null and stops here, before any state changes.
			string reason = AskReferReason();
			if (reason == null)
				return;

			// The reason is written onto the current sample, which is then sent with the markup.
			Sample.RejectedReason = reason;//set referrered sample reason

			SetSampleCoccidiaAndTapeworm();

			IsReferring = true;

			WebClient wc = WebFactory.ReturnWebClient();
			wc.UploadStringCompleted += ReferSample_wc_UploadStringCompleted;
			// The request carries the audit flag, so the server knows the mode of the referral.
			var markupWithSample = new SampleWithMarkup { Markup = SampleMarkup, Sample = Sample, IsAudit = IsAudit };
			wc.UploadStringAsync(WebFactory.BuildUri("api/markup/refer/"), JsonConvert.SerializeObject(markupWithSample));
		}

		/// <summary>
		/// Asks for the referral reason in the dialog; null when it was cancelled.
		/// </summary>
		protected virtual string AskReferReason()
		{
			ReferSampleReasonWindow w = new ReferSampleReasonWindow();
			// ShowDialog returns a nullable bool; anything but true counts as cancelled.
			if (!w.ShowDialog().Value)
				return null;
			return w.ReferredReason;
		}

		void ReferSample_wc_UploadStringCompleted(object sender, UploadStringCompletedEventArgs e)
		{
			// Cleared before the reply is examined, so a failed referral can be tried again.
			IsReferring = false;

			WebClient wc = (WebClient)sender;

			wc.UploadStringCompleted -= ReferSample_wc_UploadStringCompleted;

			if (e.Error == null)
			{
				var m = JsonConvert.DeserializeObject<SampleWithMarkup>(e.Result);
				if (m != null)
				{
					// The sample and markup are replaced even when the returned sample has errors,
					// so any problems the server recorded on the sample reach the view.
					Sample = m.Sample;

					_SampleMarkup.Clear();
					foreach (var s in m.Markup)
						_SampleMarkup.Add(s);	
				    SetParticleCounts();
					// Only an error-free reply updates the originals, confirms, fetches the next
					// sample outside review and closes. Otherwise the window stays open with the
					// returned sample.
					if (!Sample.HasErrors)
					{
						var m2 = JsonConvert.DeserializeObject<SampleWithMarkup>(e.Result);
						OrigSample = m2.Sample;
						_OrigSampleMarkup.Clear();
						foreach (var s in m2.Markup)
							_OrigSampleMarkup.Add(s);

						ShowMessage("Sample markup saved and sample referred to manager." + (IsReview ? "" : Environment.NewLine + "You will be allocated another sample."), "Sample Referred");
						if(!IsReview)
							SampleMarkupManager.AutoRetrieveSampleMarkup(null);
						
						CloseCommand.Execute(); //CLOSE LOOP
					}
				}
			}
			else
			{
				ShowWebError(e.Error);
			}

			wc.Dispose();
		}

		/// <summary>
		/// Rejects the sample.
		/// </summary>
		private void RejectSample()
		{
			if (IsRejecting)
			{
				MessageBox.Show("Reporting Sample Issue in progress. " + Environment.NewLine + "Please wait.");
				return;
			}

			// Unlike the other busy checks, this one shows its message through MessageBox directly
			// rather than ShowMessage.
			IsRejecting = true;

			WebClient wc = WebFactory.ReturnWebClient();
			wc.DownloadStringCompleted += RejectSample_wc_DownloadStringCompleted;
			// The reason is escaped into the query string, and a null reason is sent as empty.
			wc.DownloadStringAsync(WebFactory.BuildUri("api/markup/Reject/?sampleId=" + sampleId.ToString() + "&rejectedReason=" + Uri.EscapeDataString(RejectedReason ?? "")));
		}

		void RejectSample_wc_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
		{
			IsRejecting = false;
			WebClient wc = (WebClient)sender;
			wc.DownloadStringCompleted -= RejectSample_wc_DownloadStringCompleted;
			if (e.Error == null)
			{
				var s = JsonConvert.DeserializeObject<Sample>(e.Result);
				if (s != null)
				{
					// A non-null reply and an error-free current Sample are required before the
					// window reports and closes.
					if (!Sample.HasErrors)
					{
						MessageBox.Show("Sample Issue reported.", "Sample Issue Reported");
						CloseCommand.Execute();
					}
				}
			}
			else
			{
				ObvoTia.Helpers.WebErrorHelper.ProcessWebError(e.Error);
			}
			wc.Dispose();
		}

		/// <summary>
		/// Completes the sample.
		/// </summary>
		private void CompleteSample()
		{
			// Refuses while a save or another completion is running.
			if (IsSaving)
			{
				ShowMessage("Save in progress. " + Environment.NewLine + "Please wait.");
				return;
			}

			if (IsCompleting)
			{
				ShowMessage("Completing is progress. " + Environment.NewLine + "Please wait.");
				return;
			}
			// A trainee completes by saving, which scores the attempt and shows results. Only lab
			// markup uses the completion endpoint.
			if(!IsLabMarkup)
			{
				continueTest = true;
				SaveSampleAndMarkup();

				
				return;
			}

			IsCompleting = true;

			WebClient wc = WebFactory.ReturnWebClient();
			wc.UploadStringCompleted += CompleteSample_wc_UploadStringCompleted;

			SetSampleCoccidiaAndTapeworm();

			int? selectedTechniciaMarkupId = null;
			if (FinalTechnicianMarkup != null)
			{
				selectedTechniciaMarkupId = FinalTechnicianMarkup.Id;
			}

			var markupWithSample = new SampleWithMarkup
			{
				Markup = SampleMarkup,
				Sample = Sample,
				IsAudit = IsAudit,
				FinalMarkupId = selectedTechniciaMarkupId
			};

			// The reply replaces sample and markup. When it has no errors, the handler fetches the
			// next sample outside review and closes.
			wc.UploadStringAsync(WebFactory.BuildUri("api/markup/complete/"), JsonConvert.SerializeObject(markupWithSample));
		}

		void CompleteSample_wc_UploadStringCompleted(object sender, UploadStringCompletedEventArgs e)
		{
			IsCompleting = false;

			WebClient wc = (WebClient)sender;

			wc.UploadStringCompleted -= CompleteSample_wc_UploadStringCompleted;

			if (e.Error == null)
			{
				var m = JsonConvert.DeserializeObject<SampleWithMarkup>(e.Result);
				if (m != null)
				{
					Sample = m.Sample;

					_SampleMarkup.Clear();
					foreach (var s in m.Markup)
						_SampleMarkup.Add(s);
					SetParticleCounts();
				    // Same rule as for referral: originals are refreshed and the window closed
				    // only when the returned sample has no errors.
				    if (!Sample.HasErrors)
					{

						var m2 = JsonConvert.DeserializeObject<SampleWithMarkup>(e.Result);
						OrigSample = m2.Sample;
						_OrigSampleMarkup.Clear();
						foreach (var s in m2.Markup)
							_OrigSampleMarkup.Add(s);

						// Raised explicitly so the view re-reads completion from the replaced
						// Sample.
						RaisePropertyChanged(() => IsComplete);
						ShowMessage("Sample markup saved and marked complete." + (IsReview ? "" : Environment.NewLine + "You will be allocated another sample."), "Sample Completed");

						if(!IsReview)
							SampleMarkupManager.AutoRetrieveSampleMarkup(null);

						CloseCommand.Execute(); //CLOSE LOOP
					}
				}
			}
			else
			{
				ShowWebError(e.Error);
			}
			wc.Dispose();
		}
		#endregion

		private void MarkupTimeout()
		{
			// Shown before the request so the view can display the timeout while the blocking call
			// below runs.
			ShowMarkupTimeoutMessage = true;

			WebClient wc = WebFactory.ReturnWebClient();
			//send sample id and timeout
			var markupWithSample = new SampleWithMarkup { Markup = SampleMarkup, Sample = Sample, IsAudit = IsAudit };
			// A synchronous upload, so the UI thread waits for the server before the window
			// closes.
			wc.UploadString(WebFactory.BuildUri("api/markup/MarkupTimeout/"), JsonConvert.SerializeObject(markupWithSample));
			// Marked saved so that a change check on close does not offer to save the timed-out
			// markup.
			isSaved = true;
			Close(this, EventArgs.Empty);
		}

		private void CoccidiaAndTapewormRadioSet()
		{
			// Selections are only used for animal types that show other particles; otherwise they
			// keep their current values.
			if (AnimalType == null || !AnimalType.ShowOtherParticles) return;

			// The source sample follows the mode: lab sample, trainee sample or master sample. A
			// missing value is shown as 0. In lab mode nothing happens until Sample has loaded.
			if (IsLabMarkup)
			{
				if (Sample == null) return;
				if (Sample.Coccidia.HasValue)
				{
					CoccidiaSelection = Sample.Coccidia.Value;
				}
				else
				{
					CoccidiaSelection = 0;
				}
				if (Sample.Tapeworm.HasValue)
				{
					TapewormSelection = Sample.Tapeworm.Value;
				}
				else
				{
					TapewormSelection = 0;
				}
			}
			else
			{
				if (!IsMasterSample) //Trainee Breakdown
				{
					if (TraineeSample.Coccidia.HasValue)
					{
						CoccidiaSelection = TraineeSample.Coccidia.Value;
					}
					else
					{
						CoccidiaSelection = 0;
					}
					if (TraineeSample.Tapeworm.HasValue)
					{
						TapewormSelection = TraineeSample.Tapeworm.Value;
					}
					else
					{
						TapewormSelection = 0;
					}
				}
				else if (IsMasterSample)// Tutor Breakdown
				{
					if (TrainingParentSample.Coccidia.HasValue)
					{
						CoccidiaSelection = TrainingParentSample.Coccidia.Value;
					}
					else
					{
						CoccidiaSelection = 0;
					}
					if (TrainingParentSample.Tapeworm.HasValue)
					{
						TapewormSelection = TrainingParentSample.Tapeworm.Value;
					}
					else
					{
						TapewormSelection = 0;
					}
				}
			}
		}

		public int? TapewormSelection
		{
			get { return _TapewormSelection; }
			set
			{
				if (value != TapewormSelection)
				{
					_TapewormSelection = value;
					RaisePropertyChanged(() => TapewormSelection);
				}
			}
		}

		public int? CoccidiaSelection
		{
			get { return _CoccidiaSelection; }
			set
			{
				if (value != CoccidiaSelection)
				{
					_CoccidiaSelection = value;
					RaisePropertyChanged(() => CoccidiaSelection);
				}
			}
		}

		/// <summary>
		/// Copies the selections back onto the sample for the mode and returns whether any value
		/// differed. With ignoreNull, fields that are still null on the sample are skipped, so a 0
		/// shown for an unset value is not counted as a change: a Tapeworm of null with selection 0
		/// is skipped, while without ignoreNull it becomes 0 and the result is true.
		/// </summary>
		bool SetSampleCoccidiaAndTapeworm(bool ignoreNull = false)
		{
			
			bool change = false;
			// Nothing is copied, and false is returned, unless the animal type shows other
			// particles.
			if (AnimalType != null && AnimalType.ShowOtherParticles)
			{

				if (IsLabMarkup)
				{
					if (!ignoreNull || Sample.Tapeworm != null)
					{
						change = change || Sample.Tapeworm != TapewormSelection;
						Sample.Tapeworm = TapewormSelection;
					}

					if (!ignoreNull || Sample.Coccidia != null)
					{
						change = change || Sample.Coccidia != CoccidiaSelection;
						Sample.Coccidia = CoccidiaSelection;
					}
				}
				else if (!IsMasterSample)//trainnee
				{
					if (!ignoreNull || TraineeSample.Tapeworm != null)
					{
						change = change || TraineeSample.Tapeworm != TapewormSelection;
						TraineeSample.Tapeworm = TapewormSelection;
					}

					if (!ignoreNull || TraineeSample.Coccidia != null)
					{
						change = change || TraineeSample.Coccidia != CoccidiaSelection;
						TraineeSample.Coccidia = CoccidiaSelection;
					}
				}
				else if (IsMasterSample)//tutor
				{
					if(!ignoreNull || TrainingParentSample.Tapeworm != null)
					{
						change = change || TrainingParentSample.Tapeworm != TapewormSelection;
						TrainingParentSample.Tapeworm = TapewormSelection;
					}

					if(!ignoreNull || TrainingParentSample.Coccidia != null)
					{
						change = change || TrainingParentSample.Coccidia != CoccidiaSelection;
						TrainingParentSample.Coccidia = CoccidiaSelection;
					}
				}
			}
			return change;
		}

		#region Sample Photos

		public ObservableCollection<Photo> SamplePhotos
		{
			get
			{
				return _SamplePhotos;
			}
			set
			{
				if (!object.Equals(value, SamplePhotos))
				{
					_SamplePhotos = value;
					RaisePropertyChanged(() => SamplePhotos);
				}
			}
		}

		#endregion

		#region ZoomImageControl Display


		/// <summary>
		/// This should only get set if the control that is using it doesn't have its own Scale Percent So basically just the inAppPhoto.
		/// </summary>
		public int ScalePercent
		{
			get
			{
				return _ScalePercent;
			}
			set
			{
				if (!object.Equals(value, ScalePercent))
				{
					_ScalePercent = value;
					RaisePropertyChanged(() => ScalePercent);
					RaisePropertyChanged(() => Scale);
				}
			}
		}
		/// <summary>
		/// Derived value; ScalePercent's setter raises its notice.
		/// </summary>
		public double Scale
		{
			get { return (double)ScalePercent / 100; }
		}
		public int BrightnessPercent
		{
			get { return _BrightnessPercent; }
			set
			{
				if (!object.Equals(value, BrightnessPercent))
				{
					_BrightnessPercent = value;
					RaisePropertyChanged(() => BrightnessPercent);
					RaisePropertyChanged(() => Brightness);
				}
			}
		}
		public double Brightness
		{
			get { return (double)BrightnessPercent / 100; }
		}
		public int GammaPercent
		{
			get { return _GammaPercent; }
			set
			{
				if (!object.Equals(value, GammaPercent))
				{
					_GammaPercent = value;
					RaisePropertyChanged(() => GammaPercent);
					RaisePropertyChanged(() => Gamma);
				}
			}
		}
		public double Gamma
		{
			get { return (double)GammaPercent / 100; }
		}
		public int ContrastPercent
		{
			get { return _ContrastPercent; }
			set
			{
				if (!object.Equals(value, ContrastPercent))
				{
					_ContrastPercent = value;
					RaisePropertyChanged(() => ContrastPercent);
					RaisePropertyChanged(() => Contrast);
				}
			}
		}
		public double Contrast
		{
			get { return (double)ContrastPercent / 100; }
		}
		public int SaturationPercent
		{
			get { return _SaturationPercent; }
			set
			{
				if (!object.Equals(value, SaturationPercent))
				{
					_SaturationPercent = value;
					RaisePropertyChanged(() => SaturationPercent);
					RaisePropertyChanged(() => Saturation);
				}
			}
		}
		public double Saturation
		{
			get { return (double)SaturationPercent / 100; }
		}

		#endregion

		#region Sample

		public Sample Sample
		{
			get
			{
				return _Sample;
			}
			set
			{
				// Replacing the sample also notifies every property computed from it, so the
				// referral button, its text and the completion display update.
				if (!object.Equals(value, Sample))
				{
					_Sample = value;
					RaisePropertyChanged(() => Sample);
					RaisePropertyChanged(() => IsReferred);
					RaisePropertyChanged(() => ShowCorrect);
					RaisePropertyChanged(() => ShowReferralButton);
					RaisePropertyChanged(() => ViewReferralButtonText);
				}
			}
		}
		public Sample OrigSample
		{
			get { return _OrigSample; }
			set
			{
				if (!object.Equals(value, OrigSample))
				{
					_OrigSample = value;
					RaisePropertyChanged(() => OrigSample);
				}

			}
		}

		#endregion

		#region Training Sample
		/// <summary>
		/// A sample counts as complete once it has a completion date or has been referred.
		/// </summary>
		public bool IsComplete
		{
			get
			{
				if (Sample != null)
					return (Sample.Date_Completed != null || Sample.Referred);
				return false;
			}
		}
		#endregion

		#region Referred Sample Handling
		/// <summary>
		/// Shown only to staff with controller permission, and not when the sample is also
		/// rejected.
		/// </summary>
		public bool IsReferred
		{
			get
			{
				return Sample != null && (Sample.Referred && WebFactory.Staff.MarkupControllerPerm && !Sample.Rejected);
			}
		}

		/// <summary>
		/// Controller staff see the correct view once the sample is referred or completed; everyone
		/// else never does.
		/// </summary>
		public bool ShowCorrect
		{
			get
			{
				if (Sample != null)
				{
					if (Sample.Referred || Sample.Date_Completed != null)
					{
						return WebFactory.Staff.MarkupControllerPerm;
					}
					return false;
				}
				return false;
			}
		}
		#endregion


		/// <summary>
		/// Little complicated but checks to see if the values have been changed from the initial startup of the markup.
		/// </summary>
		/// <returns>True if changes have been made to the sample information or to the markup information showing on the screen.</returns>
		public bool HasChanges()
		{
			bool changes = false;

			// Training and tutor work always report changes, which leaves CloseSave's decision to
			// isSaved.
			if (!IsLabMarkup) //trainning review has changes by default
			{
				return true;
			}

			// A different point count is a change. Otherwise the points are compared pairwise by
			// index, which relies on both collections being filled in the same order from the same
			// reply.
			if (SampleMarkup.Count != OrigSampleMarkup.Count)
				changes = true;
			else
				for (int i = 0; i < SampleMarkup.Count; i++)
				{

					var m1 = OrigSampleMarkup[i];
					var m = SampleMarkup[i];
					if (Helpers.ChangeTrackingHelper.HasChanges(m1, m))
					{
						changes = true;
						break;
					}
				}

			// Checked in order and stops at the first change found. SetSampleCoccidiaAndTapeworm
			// is therefore reached only when nothing else changed, and it writes the selections
			// into Sample as it compares.
			return (Helpers.ChangeTrackingHelper.HasChanges(OrigSample, Sample)
					|| changes || SetSampleCoccidiaAndTapeworm(true));

		}

		///<summary>
		///Checks if the window has changes and, if so, lets the user save or discard them.
		///Returns true when the window may close; false when the user cancels, a save is started or another operation is in progress.
		///</summary>
		public bool CloseSave()
		{
			// A view-only window closes without any checks.
			if (ViewOnly)
				return true;
			if (IsSaving)
			{
				MessageBox.Show("Save is in progress. " + Environment.NewLine + "Please wait.");
				return false;
			}
			else if (IsReferring)
			{
				MessageBox.Show("Referring is in progress. " + Environment.NewLine + "Please wait.");
				return false;
			}
			else if (IsRejecting)
			{
				MessageBox.Show("Sample Issue Reporting is in progress. " + Environment.NewLine + "Please wait.");
				return false;
			}
			else if (IsCompleting)
			{
				MessageBox.Show("Completion in progress. " + Environment.NewLine + "Please wait.");
				return false;
			}

			// The ViewOnly check repeats the early return above, so in practice only HasChanges
			// and isSaved decide here.
			if (HasChanges() && !isSaved && !ViewOnly)
			{
				MessageBoxResult result;

				if (IsLabMarkup || IsReview)
					result = RalreTra.Controls.SavePromptWindow.Show("Save Changes?", "Yes", "No", "Do you wish to save changes?", true, true);
				else
				{
					// Outside lab and review the buttons read Complete and Restart, but they map
					// onto the same Yes and No results as a plain save prompt.
					result = RalreTra.Controls.SavePromptWindow.Show("Complete Test Now or Restart Later? ", "Complete", "Restart", "Do you wish to save changes?", true, true);
				}

				switch (result)
				{
					// Starts a save and keeps the window open. For lab and tutor saves, the save
					// handler closes the window once _closeSave is seen.
					case MessageBoxResult.Yes:
						_closeSave = true;
						SaveSampleAndMarkup();

						return false;
					// Discards the changes and lets the window close.
					case MessageBoxResult.No:
						return true;
				}
				// Any other answer, such as cancel, keeps the window open.
				return false;
			}
			return true;
		}

		public bool BigExamplePhotos
		{
			get { return _BigexamplePhotos; }
			set
			{
				_BigexamplePhotos = value;
				RaisePropertyChanged(() => BigExamplePhotos);

			}
		}

		public RelayCommand ToggleExampleSizeCommand
		{
			get { return _ToggleExampleSizeCommand; }
			set
			{
				_ToggleExampleSizeCommand = value;
				RaisePropertyChanged(() => ToggleExampleSizeCommand);

			}
		}

        public RelayCommand ZoomIn
        {
            get { return _ZoomIn; }
            set
            {
                _ZoomIn = value;
                RaisePropertyChanged(() => ZoomIn);

            }
        }

        public RelayCommand ZoomOut
        {
            get { return _ZoomOut; }
            set
            {
                _ZoomOut = value;
                RaisePropertyChanged(() => ZoomOut);

            }
        }

		
		private void ToggleExampleSizeCommandExecute()
		{
			if (BigExamplePhotos)
			{
				BigExamplePhotos = false;
			}
			else
			{
				BigExamplePhotos = true;
			}
		}

		public bool ShowGrid
		{
			get { return _ShowGrid; }
			set
			{
				if (!object.Equals(value, ShowGrid))
				{
					_ShowGrid = value;
					RaisePropertyChanged(() => ShowGrid);
				}
			}
		}

		/// <summary>
		/// True during the final minute after the first expiry. It decides whether the next expiry
		/// warns or times out.
		/// </summary>
		public bool markupWarning
		{
			get
			{
				return _markupWarning;
			}
			set
			{
				_markupWarning = value;
				RaisePropertyChanged(() => markupWarning);
			}
		}

		public double RemainingTime
		{
			get { return _RemainingTime; }
			set
			{
				// Runs its logic only on a real change, so repeating the same value has no effect.
				if (!object.Equals(value, RemainingTime))
				{
					_RemainingTime = value;
					RaisePropertyChanged(() => RemainingTime);
					RaisePropertyChanged(() => RemainingTimeText);

					// Stops the ticker under the lock so no further tick lands while expiry is
					// handled.
					if (RemainingTime <= 0)
					{
						lock (countdownLock)
						{
							if (countdownDt != null)
								countdownDt.Stop();
						}

						// The second expiry, with the warning already shown, posts the timeout and
						// closes the window. The message box comes after the close request.
						if (markupWarning)
						{
							MarkupTimeout();
							MessageBox.Show("Markup timed out due to inactivity");
							markupWarning = false;
						}
						else
						{
							// The first expiry turns on the warning and gives one more minute.
							// Calling restartInactiveTimer during that minute clears the warning
							// and starts the full countdown again.
							markupWarning = true;
							StartCountdown(1); //give one minute to respond
						}
					}
				}
			}
		}

		public bool ShowMarkupTimeoutMessage
		{
			get
			{
				return _ShowMarkupTimeoutMessage;
			}
			set
			{
				if (!object.Equals(value, ShowMarkupTimeoutMessage))
				{
					_ShowMarkupTimeoutMessage = value;
					RaisePropertyChanged(() => ShowMarkupTimeoutMessage);
				}
			}
		}

		public string RemainingTimeText
		{
			get
			{
				// RemainingTime is in minutes, so 8.5 is shown as "08:30".
				var s = TimeSpan.FromMinutes(RemainingTime);
				return s.ToString(@"mm\:ss");
			}
		}
		#region Training Properties

		public Batch Batch
		{
			get { return _Batch; }
			set
			{
				_Batch = value;
				RaisePropertyChanged(() => Batch);
			}
		}

		#endregion

		#region Train / Test Sample Marking


		/// <summary>
		/// Loads the data needed for a training sample.
		/// </summary>
		private void LoadTrainingLookups()
		{
			// Clears any earlier markup, then recounts, which does nothing while particle types
			// are absent.
			_SampleMarkup.Clear();

			SetParticleCounts();
			// The parent sample supplies sampleId and MasterID, so its handler starts the loads
			// that need them.
			LoadParentSample(); //gets sample parent and then use all other load logic
			LoadBatch();
			// In review, the trainee's stored markup is fetched at the same time as the parent
			// sample.
			if (IsReview)
				LoadSampleMarkup(); //shows the trainees markup 
		}

		/// <summary>
		/// Load parent sample from web to fill some info needed 
		/// </summary>
		private void LoadParentSample()
		{
			WebClient wc = WebFactory.ReturnWebClient();
			wc.DownloadStringCompleted += parentSample_downloadstring_complete;
			wc.DownloadStringAsync(WebFactory.BuildUri("api/markuptraining/parentsample/?sampleID=" + TraineeSample.ParentID.ToString()));
		}

		private void parentSample_downloadstring_complete(Object sender, DownloadStringCompletedEventArgs e)
		{
			WebClient wc = (WebClient)sender;

			wc.DownloadStringCompleted -= parentSample_downloadstring_complete;

			if (e.Error == null)
			{
				// Replaced by the master sample of this training sample.
				TrainingParentSample = JsonConvert.DeserializeObject<MasterSample>(e.Result);

				// Must change before the photo, particle type and animal type requests below,
				// which are built from it.
				sampleId = TrainingParentSample.OriginalSampleID;

				LoadSamplePhotos();
				LoadParticleTypes();
				// A first attempt always needs the tutor points for scoring. A review fetches them
				// here only when the trainee markup arrived first; otherwise the markup handler
				// fetches them.
				if (!IsReview || correctMarkupPending)
				{
					correctMarkupPending = false;
					LoadCorrectMarkup();
				}
				LoadAnimalType();
			}
			else
			{
				ObvoTia.Helpers.WebErrorHelper.ProcessWebError(e.Error);
			}
			wc.Dispose();
		}

		/// <summary>
		/// Loads the tutor's markup of the parent sample.
		/// </summary>
		private void LoadCorrectMarkup()
		{
			// Requested by MasterID, so TrainingParentSample must already be set.
			WebClient wc = WebFactory.ReturnWebClient();
			wc.DownloadStringCompleted += correctSampleMarkup_wc_DownloadStringCompleted;
			wc.DownloadStringAsync(WebFactory.BuildUri("api/markuptraining/tutorsamplemarkup/?sampleId=" + TrainingParentSample.MasterID.ToString()));
		}

		void correctSampleMarkup_wc_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
		{
			WebClient wc = (WebClient)sender;
			wc.DownloadStringCompleted -= correctSampleMarkup_wc_DownloadStringCompleted;
			if (e.Error == null)
			{
				var markup = JsonConvert.DeserializeObject<IEnumerable<MasterSampleMarkup>>(e.Result);
				// Keeps an untouched list plus a working copy that scoring may consume. A null
				// reply leaves both as they were.
				if (markup != null)
				{
					_FullCorrectMarkup = markup.ToList();
					CorrectMarkup = new ObservableCollection<MasterSampleMarkup>(markup);
				}
				// Arriving tutor points switch a trainee review into result display, which makes
				// the view read ResultPoints and become view-only.
				if (IsTraineeReview)
				{
					ShowMarkupTrainingResults = true; //Show Marking Results
				}
			}
			else
			{
				ObvoTia.Helpers.WebErrorHelper.ProcessWebError(e.Error);
			}
			wc.Dispose();
		}

		private void LoadBatch()
		{
			WebClient wc = WebFactory.ReturnWebClient();
			wc.DownloadStringCompleted += batch_downloadstring_complete;
			// The batch id comes from the master sample for a tutor and from the training sample
			// for a trainee.
			if (IsMasterSample)
				wc.DownloadStringAsync(WebFactory.BuildUri("api/markuptraining/batch/?batch=" + TrainingParentSample.BatchID.ToString()));
			else
				wc.DownloadStringAsync(WebFactory.BuildUri("api/markuptraining/batch/?batch=" + TraineeSample.BatchID.ToString()));
		}

		private void batch_downloadstring_complete(Object sender, DownloadStringCompletedEventArgs e)
		{
			((WebClient)sender).DownloadStringCompleted -= batch_downloadstring_complete;
			if (e.Error == null)
			{
				Batch = JsonConvert.DeserializeObject<Batch>(e.Result);
			}
			else
			{
				ObvoTia.Helpers.WebErrorHelper.ProcessWebError(e.Error);
			}
		}

		#endregion

		#region ParticleType/Markup Point Results

		/// <summary>
		/// Loads the particle types available for the sample.
		/// </summary>
		private void LoadParticleTypes()
		{
			WebClient wc = WebFactory.ReturnWebClient();
			wc.DownloadStringCompleted += SampleAvailableParticleTypes_wc_DownloadStringCompleted;
			// Lab and training modes use separate endpoints for the same sampleId.
			if (IsLabMarkup)
				wc.DownloadStringAsync(WebFactory.BuildUri("api/markup/SampleAvailableParticleTypes/?sampleId=" + sampleId));
			else //not lab markup - training
				wc.DownloadStringAsync(WebFactory.BuildUri("api/markuptraining/SampleAvailableParticleTypes/?sampleId=" + sampleId));
		}

		void SampleAvailableParticleTypes_wc_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
		{
			WebClient wc = (WebClient)sender;
			wc.DownloadStringCompleted -= SampleAvailableParticleTypes_wc_DownloadStringCompleted;
			if (e.Error == null)
			{
				var particles = JsonConvert.DeserializeObject<IEnumerable<ParticleType>>(e.Result);
				if (particles != null)
				{
					ParticleTypes = new ObservableCollection<ParticleType>(particles);
					// The first type is preselected so clicks add points at once. Example photos
					// are only requested when at least one type exists.
					if (ParticleTypes.Any())
					{
						SelectedParticleType = ParticleTypes.First();
						LoadParticleTypePhotos();
					}
					else
					{
						SelectedParticleType = null;
					}
				}
				else
				{
					ParticleTypes = null;
					SelectedParticleType = null;
				}
			}
			else
			{
				ObvoTia.Helpers.WebErrorHelper.ProcessWebError(e.Error);
			}
			wc.Dispose();
		}

		private void LoadParticleTypePhotos()
		{
			WebClient wc = WebFactory.ReturnWebClient();
			wc.DownloadStringCompleted += particleTypePhotos_wc_DownloadStringCompleted;
			// Uses the markup endpoint in every mode.
			wc.DownloadStringAsync(WebFactory.BuildUri("api/markup/SampleParticleTypePhotos/?sampleId=" + sampleId.ToString()));
		}

		void particleTypePhotos_wc_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
		{
			WebClient wc = (WebClient)sender;
			wc.DownloadStringCompleted -= particleTypePhotos_wc_DownloadStringCompleted;
			if (e.Error == null)
			{
				var exampleParticlePhotos = JsonConvert.DeserializeObject<IEnumerable<ParticleTypePhoto>>(e.Result);
				if (exampleParticlePhotos != null)
				{
					ExampleParticlePhotos = new ObservableCollection<ParticleTypePhoto>(exampleParticlePhotos);
				}
				else
				{
					ExampleParticlePhotos = null;
				}
			}
			else
			{
				ObvoTia.Helpers.WebErrorHelper.ProcessWebError(e.Error);
			}
			wc.Dispose();
		}

		public ObservableCollection<ParticleTypePhoto> ExampleParticlePhotos
		{
			get { return _ExampleParticlePhotos; }
			set
			{
				_ExampleParticlePhotos = value;
				RaisePropertyChanged(() => ExampleParticlePhotos);
			}
		}

		public ObservableCollection<ParticleType> ParticleTypes
		{
			get
			{
				return _ParticleTypes;
			}
			set
			{
				if (!object.Equals(value, ParticleTypes))
				{
					_ParticleTypes = value;
					RaisePropertyChanged(() => ParticleTypes);
					// Recounts as soon as new types arrive, because every ParticleType carries its
					// own Count.
					SetParticleCounts();
				}
			}
		}

		public ParticleType SelectedParticleType
		{
			get { return _SelectedParticleType; }
			set
			{
				if (!object.Equals(value, SelectedParticleType))
				{
					_SelectedParticleType = value;
					RaisePropertyChanged(() => SelectedParticleType);
				}
			}
		}

		/// <summary>
		/// Sets everything so can be used in other locations
		/// </summary>
		public void SetParticleCounts()
		{
			// Needs both the types and the markup. Each type's count is set from scratch.
			if (ParticleTypes == null || SampleMarkup == null) return;
			foreach (var pt in ParticleTypes)
			{
				SetSingleParticleCount(pt.ParticleTypeID);
			}
		}


		/// <summary>
		/// The id must belong to ParticleTypes, since First throws otherwise.
		/// </summary>
		public void SetSingleParticleCount(int particleID)
		{
			// add particle count of found sampleMarkups Point markups
			if (FinalTechnicianMarkup != null)
			{
				// With a final technician markup, counts come from the filtered technician points
				// of that type, with no active check.
				var particleTechPoints = FilteredMarkupPoints.Where(v => v.ParticleTypeId == particleID);
				if(ParticleTypes != null)
				{
					ParticleTypes.First(a => a.ParticleTypeID == particleID).Count = particleTechPoints.Count();
				}
			}
			else
			{
				// Otherwise only active points of the type are counted, so deactivated saved
				// points are left out.
				var particlePoints = SampleMarkup.Where(v => v.Active && v.ParticleTypeID == particleID);
				if(ParticleTypes != null)
				{
					ParticleTypes.First(a => a.ParticleTypeID == particleID).Count = particlePoints.Count();
				}
			}
		}

		private void SetSingleParticleCount(int particleTypeID, bool added)
		{
			// Adds or subtracts one without a null check, so ParticleTypes must be loaded and
			// contain the id.
			ParticleTypes.First(a => a.ParticleTypeID == particleTypeID).Count += added ? 1 : -1;
		}

		#endregion

		#region Notifications

		/// <summary>
		/// Exposes the shared notification client's collection rather than a copy of it.
		/// </summary>
		public ObservableCollection<NotificationMessage> Notifications
		{
			get { return NotificationHubClient.Instance.Notifications; }
		}

		public bool ShowNotices
		{
			get
			{
				return _ShowNotices;
			}
			set
			{
				if (value != ShowNotices)
				{
					_ShowNotices = value;
					RaisePropertyChanged(() => ShowNotices);
				}
			}
		}

		#endregion

		#region Technician Markup Records

		/// <summary>
		/// The records and their points load as two separate requests; either reply rebuilds the
		/// filtered points and counts.
		/// </summary>
		private void ReloadTechnicianMarkups()
		{
			LoadTechnicianMarkups();
			LoadTechnicianMarkupChanges();
		}

		private void LoadTechnicianMarkups()
		{
			WebClient wc = WebFactory.ReturnWebClient();
			wc.DownloadStringCompleted += LoadTechnicalMarkups_DownloadStringCompleted;
			wc.DownloadStringAsync(WebFactory.BuildUri($"api/markup/ReturnTechnicianSampleMarkupDetailsBySample?sampleid={sampleId}"));
		}

		private void LoadTechnicalMarkups_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
		{
			var wc = sender as WebClient;
			if (wc != null)
			{
				wc.DownloadStringCompleted -= LoadTechnicalMarkups_DownloadStringCompleted;
			}

			if (e.Error != null)
			{
				ObvoTia.Helpers.WebErrorHelper.ProcessWebError(e.Error);
			}
			else
			{
				// A null reply gives an empty list, so the view never binds to null.
				var records = JsonConvert.DeserializeObject<IEnumerable<TechnicianSampleMarkupDetailShared>>(e.Result);

				if (records == null)
				{
					MarkupTechRecords = new ObservableCollection<TechnicianSampleMarkupDetailShared>();
				}
				else
				{
					// Sorted oldest first, matching the time order that the snapshot filters
					// depend on.
					var orderedRecords = records.OrderBy(v => v.TimeSaved);
					MarkupTechRecords = new ObservableCollection<TechnicianSampleMarkupDetailShared>(orderedRecords);

					//Select the final technician markup
					var tmpFinalTechMarkup = MarkupTechRecords.Where(v => v.IsAudit && v.FinalMarkupId != null).OrderByDescending(v => v.TimeSaved);

					// The newest audit record that names a final markup decides which record is
					// final. For example, an audit saved later that points at an earlier record's
					// id makes that earlier record final.
					if (tmpFinalTechMarkup.Any())
					{
						var finalTechMarkup = tmpFinalTechMarkup.First();

						var tmprecord = MarkupTechRecords.Where(v => v.Id == finalTechMarkup.FinalMarkupId.Value);

						// If the named record is not in the list, no record is marked final here.
						if (tmprecord.Any())
						{
							var record = tmprecord.First();
							record.IsFinal = true;
							FinalTechnicianMarkup = record;
						}
					}
				}

			}

			if (wc != null)
			{
				wc.Dispose();
			}
		}

		public ObservableCollection<TechnicianSampleMarkupDetailShared> MarkupTechRecords
		{
			get
			{
				return _MarkupTechRecords;
			}
			set
			{
				_MarkupTechRecords = value;
				RaisePropertyChanged(() => MarkupTechRecords);
				// New records change which technician points count, so the filtered points and the
				// counts are rebuilt.
				SetFilteredMarkupPoints();
				SetParticleCounts();
			}
		}

		public TechnicianSampleMarkupDetailShared SelectedMarkupTechRecord
		{
			get
			{
				return _SelectedMarkupTechRecord;
			}
			set
			{
				_SelectedMarkupTechRecord = value;
				RaisePropertyChanged(() => SelectedMarkupTechRecord);
				RaisePropertyChanged(() => FilteredMarkupTechPoints);
				RaisePropertyChanged(() => ChangedMarkupTechPoints);
				RaisePropertyChanged(() => ShowSampleMarkup);
				RaisePropertyChanged(() => ShowFilteredMarkupPoints);
				// Selecting a record switches the view to that snapshot, so every display property
				// and the counts are refreshed.
				SetFilteredMarkupPoints();
				SetParticleCounts();
			}
		}

		#region Technician Markup Changes


		private void LoadTechnicianMarkupChanges()
		{
			//Cancel if busy
			if (LoadTechnicianMarkupChangesWc != null && LoadTechnicianMarkupChangesWc.IsBusy)
			{
				// Cancels a request still in flight; its handler sees Cancelled and drops the
				// reply, so an older answer cannot overwrite a newer one.
				LoadTechnicianMarkupChangesWc.CancelAsync();
			}

			LoadTechnicianMarkupChangesWc = WebFactory.ReturnWebClient();
			LoadTechnicianMarkupChangesWc.DownloadStringCompleted += LoadTechnicianMarkupChanges_DownloadStringCompleted;
			LoadTechnicianMarkupChangesWc.DownloadStringAsync(WebFactory.BuildUri($"api/markup/ReturnTechnicianSampleMarkupPointsBySample?sampleId={sampleId}"));
		}

		private void LoadTechnicianMarkupChanges_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
		{
			var wc = sender as WebClient;
			if (wc != null)
			{
				wc.DownloadStringCompleted -= LoadTechnicalMarkups_DownloadStringCompleted;
			}

			// Cancelled replies are ignored entirely; only the latest request updates
			// MarkupTechPoints.
			if (!e.Cancelled)
			{
				if (e.Error != null)
				{
					ObvoTia.Helpers.WebErrorHelper.ProcessWebError(e.Error);
				}
				else
				{
					var records = JsonConvert.DeserializeObject<IEnumerable<TechnicianSampleMarkupPointShared>>(e.Result);

					if (records == null)
					{
						MarkupTechPoints = new ObservableCollection<TechnicianSampleMarkupPointShared>();
					}
					else
					{
						MarkupTechPoints = new ObservableCollection<TechnicianSampleMarkupPointShared>(records);
					}
				}

			}

			if (wc != null)
			{
				wc.Dispose();
			}
		}

		public ObservableCollection<TechnicianSampleMarkupPointShared> MarkupTechPoints
		{
			get
			{
				return _MarkupTechPoints;
			}
			set
			{
				_MarkupTechPoints = value;
				RaisePropertyChanged(() => MarkupTechPoints);
				SetFilteredMarkupPoints();
				SetParticleCounts();
			}
		}

		public IEnumerable<TechnicianSampleMarkupPointShared> FilteredMarkupTechPoints
		{
			get
			{
				if (MarkupTechPoints != null && SelectedMarkupTechRecord != null)
				{
					// Sample points that no technician point references by MarkupId are always
					// shown as they are.
					var sampleMarkupNoMatch = SampleMarkup.Where(v=> v.X.HasValue && v.Y.HasValue && !MarkupTechPoints.Any(u => u.MarkupId == v.MarkupID));
					// Only records saved at or before the selected one count, which gives the
					// markup as it stood at that save.
					var earlierTechRecords = MarkupTechRecords.Where(v => v.TimeSaved <= SelectedMarkupTechRecord.TimeSaved);

					//Proper Points
					var techMarkupPoints = MarkupTechPoints.Where(v => earlierTechRecords.Any(sr => sr.Id == v.TechSampleMarkupId));
                    
					var currentMarkup = techMarkupPoints.Where(v => !v.Removed);

					var techRemovedMarkups = techMarkupPoints.Where(v => v.Removed);
					
					// A point is hidden once any counted record marks its MarkupId removed. If an
					// earlier record adds M5 and a later one removes it, selecting the earlier
					// record shows M5 and selecting the later one hides it.
					var earlierTechMarkupPoints = currentMarkup.Where(v => !techRemovedMarkups.Any(r => r.MarkupId == v.MarkupId));

					var markupPoints = sampleMarkupNoMatch
						.Select(v => new TechnicianSampleMarkupPointShared()
						{
							MarkupId = v.MarkupID,
							ParticleTypeId = v.ParticleTypeID,
							X = v.X.Value,
							Y = v.Y.Value
						});

					

					// Combined into a list, so the result is fixed when it is read rather than
					// re-evaluated by the view.
					var allMarkupPoints = new List<TechnicianSampleMarkupPointShared>();
					allMarkupPoints.AddRange(markupPoints);
					allMarkupPoints.AddRange(earlierTechMarkupPoints);

					return allMarkupPoints;
				}
				return null;
			}
		}

		public IEnumerable<TechnicianSampleMarkupPointShared> ChangedMarkupTechPoints
		{
			get
			{
				if (MarkupTechPoints != null && SelectedMarkupTechRecord != null)
				{
					// Only the selected record's own added and removed points are returned, and
					// only when removed points are to be shown.
					if(TechMarkupShowRemovedPoints)
					return MarkupTechPoints.Where(v => v.TechSampleMarkupId == SelectedMarkupTechRecord.Id);
				}
				return null;
			}
		}

		public bool TechMarkupShowRemovedPoints
		{
			get
			{
				return _TechMarkupShowRemovedPoints;
			}
			set
			{
				if (value != TechMarkupShowRemovedPoints)
				{
					_TechMarkupShowRemovedPoints = value;
					RaisePropertyChanged(() => TechMarkupShowRemovedPoints);
					RaisePropertyChanged(() => FilteredMarkupTechPoints);
					RaisePropertyChanged(() => ChangedMarkupTechPoints);
				}
			}
		}

		#endregion



		/// <summary>
		/// When neither a record is selected nor a final markup is chosen, the raw markup is shown.
		/// </summary>
		public bool ShowSampleMarkup
		{
			get
			{
				return SelectedMarkupTechRecord == null && FinalTechnicianMarkup == null;
			}
		}

		/// <summary>
		/// With a final markup and no selection, the filtered points up to the final record are
		/// shown. A selected record overrides both of these.
		/// </summary>
		public bool ShowFilteredMarkupPoints
		{
			get
			{
				return SelectedMarkupTechRecord == null && FinalTechnicianMarkup != null;
			}
		}

		TechnicianSampleMarkupDetailShared FinalTechnicianMarkup
		{
			get
			{
				return _FinalTechnicianMarkup;
			}
			set
			{
				// Changing the final markup switches which points are shown and counted, so both
				// are rebuilt.
				if (!object.Equals(value, _FinalTechnicianMarkup))
				{
					_FinalTechnicianMarkup = value;
					RaisePropertyChanged(() => FinalTechnicianMarkup);
					RaisePropertyChanged(() => ShowSampleMarkup);
					RaisePropertyChanged(() => ShowFilteredMarkupPoints);
					SetFilteredMarkupPoints();
					SetParticleCounts();
				}
			}
		}

		/// <summary>
		/// Uses the same snapshot rule as FilteredMarkupTechPoints, but cut off at the final
		/// record, or at no record when none is final.
		/// </summary>
		private void SetFilteredMarkupPoints()
		{
			var finalTech = this._FinalTechnicianMarkup;
			if (MarkupTechPoints != null && MarkupTechRecords != null)
			{
				var sampleMarkupNoMatch = SampleMarkup.Where(v => v.X.HasValue && v.Y.HasValue && !MarkupTechPoints.Any(u => u.MarkupId == v.MarkupID));

				var allTechRecords = MarkupTechRecords.Select(v => v);
				if(finalTech != null)
				{
					allTechRecords = allTechRecords.Where(v => finalTech == null || v.TimeSaved <= finalTech.TimeSaved);
				}

				//Proper Points
				var techMarkupPoints = MarkupTechPoints.Where(v => allTechRecords.Any(sr => sr.Id == v.TechSampleMarkupId));

				var currentMarkup = techMarkupPoints.Where(v => !v.Removed);

				var techRemovedMarkups = techMarkupPoints.Where(v => v.Removed);

				var earlierTechMarkupPoints = currentMarkup.Where(v => !techRemovedMarkups.Any(r => r.MarkupId == v.MarkupId));

				var markupPoints = sampleMarkupNoMatch
					.Select(v => new TechnicianSampleMarkupPointShared()
					{
						MarkupId = v.MarkupID,
						ParticleTypeId = v.ParticleTypeID,
						X = v.X.Value,
						Y = v.Y.Value
					});

				var allMarkupPoints = new List<TechnicianSampleMarkupPointShared>();
				allMarkupPoints.AddRange(markupPoints);
				allMarkupPoints.AddRange(earlierTechMarkupPoints);

				this._FilteredMarkupPoints = allMarkupPoints;
			}
			else
			{
				// Without technician data, the result is a deferred query over SampleMarkup, so
				// every read reflects later edits and builds new point objects.
				var markupPoints = SampleMarkup
					.Select(v => new TechnicianSampleMarkupPointShared()
					{
						MarkupId = v.MarkupID,
						ParticleTypeId = v.ParticleTypeID,
						X = v.X.Value,
						Y = v.Y.Value
					});

				this._FilteredMarkupPoints = markupPoints;
			}
			RaisePropertyChanged(() => FilteredMarkupPoints);
		}

		public IEnumerable<TechnicianSampleMarkupPointShared> FilteredMarkupPoints
		{
			get
			{
				return _FilteredMarkupPoints;
			}
		}


		#endregion

		#region Dispose

		protected override void DoDispose(bool disposing)
		{
			if (disposing)
			{
				// The timers are stopped first so that no tick runs against a disposed view model.
				StopCountdown();
                StopRenewTimer();

				HelpCommand.Dispose();
				AddRemoveMarkupPointCommand.Dispose();
				CloseCommand.Dispose();
				SaveCommand.Dispose();
				ReferCommand.Dispose();
				AddRejectedReasonWindowCommand.Dispose();
				CompleteCommand.Dispose();
				ClearSelectedParticlesCommand.Dispose();
				OpenSampleCommand.Dispose();
                ReloadImagesCommand.Dispose();
				SelectParticleTypeCommand.Dispose();
				ViewSampleCommentsCommand.Dispose();
				ToggleExampleSizeCommand.Dispose();
				//close help window
				SelectHelpWindow.GetCurrentHelpWindow().Close();


				if (SamplePhotos != null)
				{
					// Items are removed one by one, so bound views get a removal notice for each
					// before the collection is dropped.
					while (SamplePhotos.Any())
					{
						var m = SamplePhotos.First();
						SamplePhotos.Remove(m);
						m = null;
					}
					SamplePhotos = null;
				}
				if (ParticleTypes != null)
				{
					while (ParticleTypes.Any())
					{
						var m = ParticleTypes.First();
						ParticleTypes.Remove(m);
						m = null;
					}
					// Setting ParticleTypes to null reaches SetParticleCounts, which returns at
					// once on null.
					ParticleTypes = null;
				}


				if (Sample != null)
					Sample = null;
				// Forces a full garbage collection after the references are dropped.
				GC.Collect();
			}
		}
		#endregion
	}
}
