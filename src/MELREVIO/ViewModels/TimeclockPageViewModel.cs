/*
 * Runs a crew timeclock screen for one route stop's job report. It loads or creates the report,
 * builds one JrResources entry per stop service and one punch row per present crewmember, then
 * moves the stop through mobilize, arrive and leave while clocking crewmembers in and out of
 * timeslips. Setting MobilizeTime, ArriveTime, LeaveTime, Status, Notes or
 * ActivceJrServiceResources raises a change that OnPropertyChanged routes to a handler, which
 * updates JrHeader, the state flags and command enablement and saves through JrRepository.
 * Mobilize time, arrive time and status are saved only while OpEditIsEnabled is true, so
 * OnNavigatedTo loads the stored values before it turns editing on. Overlapping async work shares
 * IsBusy through a counter, and a timeslip edited on a modal page is saved when navigation comes
 * back here.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;
using Cyrotor.Converters;
using Cyrotor.Helpers;
using Cyrotor.Services;
using Cyrotor.ViewModels;
using MELREVIO.Models;
using MELREVIO.Resx;
using Xamarin.Forms;

namespace MELREVIO.ViewModels
{
    public class TimeclockPageViewModel : ViewModelBase
    {
        #region Defintions -------------------------------------------------------
        //
        /// Short description of the Instructions
        private const int INSTRUCTIONS_CONDENSED_LENGTH = 50;
        /// <summary>
        /// Cut length for the condensed Instructions text. OnNavigatedTo computes it and
        /// ExecuteToggleInstructions reuses it. The condensed text keeps this length minus 4
        /// characters and adds an ellipsis.
        /// </summary>
        private int _actualInstructionsCondensedLength;
		/// If no time or date is set, this is value we use
        private static string NullTimeText = "--------";

        #endregion

        #region Properties -------------------------------------------------------
        //
        /// Job Report Header
        private JrView _JrHeader;
        public JrView JrHeader
        {
            get { return _JrHeader; }
            set { SetProperty(ref _JrHeader, value); }
        }
        /// Status of the Job Report
        private string _status;
        public string Status
        {
            get { return _status; }
            set { SetProperty(ref _status, value); }
        }
        /// Field notes from the technician
        private string _notes;
        public string Notes
        {
            get { return _notes; }
            set { SetProperty(ref _notes, value); }
        }
        //
        /// Starting text of service instructions
        private string _allInstructions = "";
        /// Service instructions
        private string _Instructions;
        public string Instructions
        {
            get { return _Instructions; }
            set { SetProperty(ref _Instructions, value); }
        }
        /// Subsidiery services to be Performed at Stop
        private string SubsidiaryTaskDescription { get; set; }

        /// Keep track of how many methods are requesting IsBusy
        private int IsBusyCount;
        /// <summary>
        /// Pairs with ClearIsBusy, and each SetIsBusy call needs exactly one matching ClearIsBusy.
        /// IsBusy stays true until the count falls below 1. Example: ExecuteMobilize counts 1, and
        /// each of two ExecuteClockIn calls it starts adds one, giving 3. IsBusy turns false only
        /// after all three have cleared.
        /// </summary>
        private void SetIsBusy()
        {
            IsBusyCount++;
            IsBusy = true;
        }

        /// <summary>
        /// The test is below 1 rather than equal to 0, so extra clears still reset IsBusy.
        /// OnNavigatedTo and DeviceNavigateBackRequest write IsBusy directly and never touch this
        /// count.
        /// </summary>
        private void ClearIsBusy()
        {
            IsBusyCount--;
            if (IsBusyCount < 1)
            {
                IsBusy = false;
            }
        }
        //
        /// List of Services, each refers to StopService
        private ObservableCollection<JrResources> _jrResourcesList = new ObservableCollection<JrResources>();
        /// <summary>
        /// Holds at most _maxSvcCount entries, built by SetupJrResourcesForStop. One of them may be
        /// the mobilization entry, and several methods skip that entry by comparing references with
        /// MobilizationJrResources.
        /// </summary>
        public ObservableCollection<JrResources> JrResourcesList
        {
            get
            {
                return _jrResourcesList;
            }
            set
            {
                SetProperty(ref _jrResourcesList, value);
            }
        }
        /// Allow multiple service services status to be updated
        bool _ShowServiceSelectionOptions = false;
        public bool ShowServiceSelectionOptions
        {
            get { return _ShowServiceSelectionOptions; }
            set { SetProperty(ref _ShowServiceSelectionOptions, value); }
        }
        /// Color of current service status Text
        private Color _CurrentServiceStatusColor;
        public Color CurrentServiceStatusColor
        {
            get { return _CurrentServiceStatusColor; }
            set { SetProperty(ref _CurrentServiceStatusColor, value); }
        }
        /// THE service under focus
        private JrResources _activeJrServiceResources;
        /// <summary>
        /// Assigning a different entry reaches ActivceJrServiceResourcesChanged through
        /// OnPropertyChanged, which rebuilds TimeslipList and the crewmembers' active timeslips.
        /// The clock-in, clock-out and service status commands observe this property. The
        /// constructor seeds it with an empty JrResources, so it does not start out null.
        /// </summary>
        public JrResources ActivceJrServiceResources
        {
            get
            {
                return _activeJrServiceResources;
            }
            set
            {
                SetProperty(ref _activeJrServiceResources, value);
            }
        }
        /// THE auto service under focus
        private JrResources _AutoMobilizationJrResources;
        /// <summary>
        /// Null when mobilization is off, when the job is overhead, or when no kept service reports
        /// IsMobilization. If several do, the last one kept wins. OnNavigatedTo uses null versus
        /// non-null to choose between the direct on-site path and the mobilize path.
        /// </summary>
        private JrResources MobilizationJrResources
        {
            get
            {
                return _AutoMobilizationJrResources;
            }
            set
            {
                SetProperty(ref _AutoMobilizationJrResources, value);
            }
        }
        /// Targets work on actual service visit
        bool _OnsiteServiceIsActive;
        /// <summary>
        /// False only while the mobilization entry is the active one.
        /// ActivceJrServiceResourcesChanged sets it.
        /// </summary>
        public bool OnsiteServiceIsActive
        {
            get { return _OnsiteServiceIsActive; }
            set { SetProperty(ref _OnsiteServiceIsActive, value); }
        }
        /// LIST of Crewmembers on this service
        private ObservableCollection<TimeclockCrewmember> _TimeclockPunchList = new ObservableCollection<TimeclockCrewmember>();
        public ObservableCollection<TimeclockCrewmember> TimeclockPunchList
        {
            get
            {
                return _TimeclockPunchList;
            }
            set
            {
                SetProperty(ref _TimeclockPunchList, value);
            }
        }
        /// Collection of TimeSlips for this Stop. Interacts with ObservableCollection in View
        private ObservableCollection<JrTimeslip> _TimeslipList = new ObservableCollection<JrTimeslip>();
        public ObservableCollection<JrTimeslip> TimeslipList
        {
            get
            {
                return _TimeslipList;
            }
            set
            {
                SetProperty(ref _TimeslipList, value);
            }
        }
        //
        /// In Edit mode, if disabled no changes are allowed
        bool _opEditIsEnabled = false;
        public bool OpEditIsEnabled
        {
            get { return _opEditIsEnabled; }
            set { SetProperty(ref _opEditIsEnabled, value); }
        }
        //
        /// When partial or complete, we can add notes
        bool _canEditNotes = false;
        public bool CanEditNotes
        {
            get { return _canEditNotes; }
            set { SetProperty(ref _canEditNotes, value); }
        }
        //
        /// Allowed only when This service is OnSite
        bool _CanEditArriveTime = false;
        public bool CanEditArriveTime
        {
            get { return _CanEditArriveTime; }
            set { SetProperty(ref _CanEditArriveTime, value); }
        }
        //
        /// Allowed only when service is complete or partial
        bool _CanEditLeaveTime = false;
        public bool CanEditLeaveTime
        {
            get { return _CanEditLeaveTime; }
            set { SetProperty(ref _CanEditLeaveTime, value); }
        }
        //
        /// Only one on-site service (besides a mobilization service) exists for this stop
        private bool SingleOnsiteService;
        //
        bool _IsOverheadJob;
        public bool IsOverheadJob
        {
            get { return _IsOverheadJob; }
            set { SetProperty(ref _IsOverheadJob, value); }
        }
        /// <summary>
        /// The Set* helpers below move the stop's progress flags. With a mobilization entry the
        /// path is MobilizePending, then Mobilizing, OnSite and Done. Without one it is
        /// DirectOnSitePending, then OnSite and Done. Overhead jobs use only IsOverheadJob. The
        /// Mobilize, Arrive and Leave commands observe these flags to decide whether they are
        /// enabled.
        /// </summary>
        bool _IsMobilizePending;
        public bool IsMobilizePending
        {
            get { return _IsMobilizePending; }
            set { SetProperty(ref _IsMobilizePending, value); }
        }
        bool _IsMobilizing;
        public bool IsMobilizing
        {
            get { return _IsMobilizing; }
            set { SetProperty(ref _IsMobilizing, value); }
        }
        bool _IsDirectOnSitePending;
        public bool IsDirectOnSitePending
        {
            get { return _IsDirectOnSitePending; }
            set { SetProperty(ref _IsDirectOnSitePending, value); }
        }
        bool _IsOnSite;
        public bool IsOnsite
        {
            get { return _IsOnSite; }
            set { SetProperty(ref _IsOnSite, value); }
        }
        bool _IsDone;
        public bool IsDone
        {
            get { return _IsDone; }
            set { SetProperty(ref _IsDone, value); }
        }
            
        /// <summary>
        /// ServiceSelectionActive is computed, not stored. Each helper that changes one of its
        /// inputs therefore raises that name itself, so bindings refresh.
        /// </summary>
        private void SetIsOverheadJob()
        {
            IsOverheadJob = true;
            MessageText = str.MsgOveheadJob;
            RaisePropertyChanged("ServiceSelectionActive");
        }
        private void SetMobilizePending()
        {
            IsMobilizePending = true;
            MessageText = str.MsgMobilizationPending;
        }
        private void SetMobilizing()
        {
            IsMobilizing = true;
            IsMobilizePending = false;
            MessageText = str.MsgMobilizeinProcess;
        }
        /// <summary>
        /// Reuses the mobilize-in-process message. IsMobilizePending is left as it is, which stays
        /// false on this path because only SetMobilizePending sets it.
        /// </summary>
        private void SetDirectOnSitePending()
        {
            IsDirectOnSitePending = true;
            MessageText = str.MsgMobilizeinProcess;
        }
        /// <summary>
        /// Clears every pre-arrival flag so only IsOnsite stays set. This makes CanExecuteArrive
        /// return false and CanExecuteLeave return true.
        /// </summary>
        private void SetOnSite()
        {
            IsOnsite = true;
            IsMobilizePending = IsMobilizing = IsDirectOnSitePending = false;
            MessageText = str.MsgOnSite;
            RaisePropertyChanged("ServiceSelectionActive");
        }
        /// <summary>
        /// Reached from LeaveTimeUpdated. Clearing IsOnsite also disables Leave and arrive-time
        /// editing once EvaluateCanEditArriveTime runs again.
        /// </summary>
        private void SetDone()
        {
            IsDone = true;
            IsMobilizePending = IsMobilizing = IsDirectOnSitePending = IsOnsite = false;
            MessageText = "";
            RaisePropertyChanged("ServiceSelectionActive");
        }

        /// Service selection is active when on site, done or on an overhead job
        public bool ServiceSelectionActive
        {
            get
            { 
                return IsOnsite || IsDone || IsOverheadJob;
            }
        }
        //
        string _MessageText;
        public string MessageText
        {
            get {
                return _MessageText;
            }
            set { SetProperty(ref _MessageText, value); }
        }
        //
        /// Describes the user input form
        private string _activeInputHeader = "";
        public string ActiveInputHeader
        {
            get
            {
                return _activeInputHeader;
            }
            set
            {
                SetProperty(ref _activeInputHeader, value);
            }
        }
        //
        /// Maximum number of services per stop is fixed to possibly set in the future
        private int _maxSvcCount = 6;
        /// <summary>
        /// Number of entries SetupJrResourcesForStop has added so far. The loop stops when it
        /// equals _maxSvcCount.
        /// </summary>
        private int _serviceCount;
        #endregion
        
        /// <summary>
        /// Resets collections and display defaults, keeps the two services, precomputes the status
        /// colors and wires every command. ObservesProperty makes a command re-query CanExecute
        /// whenever the named property changes. The clock commands also depend on per-crewmember
        /// state that is not observed, so handlers call RaiseCanExecuteChanged on them explicitly.
        /// </summary>
        public TimeclockPageViewModel(INavigationService navigationService, IPageDialogService pageDialogService)
        {
			//
			// PAGE - INITIALIZE ObservableCollection,  
            _jrResourcesList = new ObservableCollection<JrResources>();
            _activeJrServiceResources = new JrResources();
            _TimeclockPunchList = new ObservableCollection<TimeclockCrewmember>();
            _TimeslipList = new ObservableCollection<JrTimeslip>();
            _activeInputHeader = "";
            _maxSvcCount = 6;
			//
			// Timeclock entries time displays
            _MobilizeTimeText = NullTimeText;
            _MobilizeTimeColor = Color.Black;
            _ArriveTimeText = NullTimeText;
            _ArriveTimeColor = Color.Black;
            _LeaveTimeText = NullTimeText;
            _LeaveTimeColor = Color.Black;
			//
			// Send Command
            _sendCommandText = string.Format("\uF0EE {0}", str.Send);

            _navigationService = navigationService;
            _pageDialogService = pageDialogService;

            // The three status colors are computed once here and exposed read-only through
            // CompleteColor, PartialColor and SkippedColor.
            _skippedColor = StatusToColorConverter.ConvertStatusText2Color("Skipped");
            _partialColor = StatusToColorConverter.ConvertStatusText2Color("Partial");
            _completeColor = StatusToColorConverter.ConvertStatusText2Color("Completed");

            // Whether the material and equipment buttons show depends on app settings, read once
            // at construction.
            ShowMaterialEnable = App.AS.MaterialTrackingEnabled;
            ShowEquipmentEnable = App.AS.EquipmentTrackingEnabled;

            ToggleInstructionsCommand = new DelegateCommand(ExecuteToggleInstructions);

            // Mobilize stays enabled only while mobilization is pending and nothing is busy.
            // IsBusy is observed so the button greys out during any save.
            MobilizeCommand = new DelegateCommand(ExecuteMobilize, CanExecuteMobilize)
                                  .ObservesProperty(() => IsMobilizePending)
                                  .ObservesProperty(() => IsBusy);

			ArriveCommand = new DelegateCommand(ExecuteArrive, CanExecuteArrive)
                                    .ObservesProperty(() => IsMobilizing)
                                    .ObservesProperty(() => IsDirectOnSitePending)
                                    .ObservesProperty(() => IsOnsite)
			                        .ObservesProperty(() => IsBusy);

			LeaveCommand = new DelegateCommand(ExecuteLeave, CanExecuteLeave)
                               .ObservesProperty(() => IsOnsite)
			                   .ObservesProperty(() => IsBusy);

            // The crewmember argument comes from the bound row. Only edit mode, the active entry
            // and busy state are observed, so changes to a row's own state need the explicit
            // re-queries made elsewhere.
            ClockInCommand = new DelegateCommand<TimeclockCrewmember>(ExecuteClockIn, CanExecuteClockIn)
			                                 .ObservesProperty(() => OpEditIsEnabled)
			                                 .ObservesProperty(() => ActivceJrServiceResources)
			                                 .ObservesProperty(() => IsBusy);

            ClockOutCommand = new DelegateCommand<TimeclockCrewmember>(ExecuteClockOut, CanExecuteClockOut)
												.ObservesProperty(() => OpEditIsEnabled)
												.ObservesProperty(() => ActivceJrServiceResources)
												.ObservesProperty(() => IsBusy);

            EditMobilizeTimeCommand = new DelegateCommand(ExecuteEditMobilizeTime); 
            EditArriveTimeCommand = new DelegateCommand(ExecuteEditArriveTime);
            EditLeaveTimeCommand = new DelegateCommand(ExecuteEditLeaveTime);

			// Enabled whenever edit mode is on and an active entry exists. The string argument
			// does not take part.
			SetServiceStatusCommand = new DelegateCommand<string>(ExecuteSetServiceStatus, CanSetServiceStatus)
			                                    .ObservesProperty(() => OpEditIsEnabled)
			                                    .ObservesProperty(() => ActivceJrServiceResources);

            // CanEditTimeslip rejects accepted reports, so the command re-queries whenever Status
            // changes.
            EditTimeslipCommand = new DelegateCommand<JrTimeslip>(ExecuteEditTimeslip, CanEditTimeslip)
                                               .ObservesProperty(() => Status);           

            RollbackStatusCommand = new DelegateCommand(ExecuteRollbackStatus, CanRollbackStatus).ObservesProperty(() => Status);

            ShowTimeslipCommand = new DelegateCommand(ExecuteShowTimeslip, CanShowTimeslip);
            ShowNotesCommand = new DelegateCommand(ExecuteShowNotes, CanShowNotes);

            AddMaterialCommand = new DelegateCommand(ExecuteAddMaterial);
            AddEquipmentCommand = new DelegateCommand(ExecuteAddEquipment);

            SendCommand = new DelegateCommand(ExecuteSendCommand);
            NavigateBackCommand = new DelegateCommand(ExecuteNavigateBack);

            // Toggling edit mode through this command also re-queries every command that observes
            // OpEditIsEnabled.
            TestCommand = new DelegateCommand(ExecuteTest, CanExecuteTest)
                                .ObservesProperty(() => OpEditIsEnabled);
        }

        /// Initial data load
        public override async void OnNavigatedTo(NavigationParameters parameters)
        {
			//
            // Complete working with returned Time Slip, then return
			if (parameters.GetNavigationMode() == NavigationMode.Back)
            {
                // Handles the return from the modal TimeslipPage that ExecuteEditTimeslip opened.
                // Only the edited timeslip is saved, and the page state loaded earlier is kept as
                // it is.
                await PersistTimeslipEdit();
                return;
            }
            // Ensure Timesip editor does not think it is being resumed
            EditingJrTimeslip = null;

            // IsBusy is set directly here, not through SetIsBusy. OpEditIsEnabled stays false
            // during the load, so assigning the stored times and status below refreshes the
            // display without saving them again.
            IsBusy = true;
            OpEditIsEnabled = false;

            Logger.BeginContext(str.TimeclockPage);
            Logger.LogInfo("OnNavigatedTo TimeclockPage");

            // A RouteStop must come under the str.Stop key even when a job report is passed in,
            // because its JobTypeID and WorkDate are read below. If it is missing, the later
            // member access throws inside the try and the load ends with the error dialog.
            var routeStopForJobReport = parameters[str.Stop] as RouteStop;
            try
            {
				//
				// Get OR Create
				JrView job = null;
				// A job report passed by the caller takes precedence. Otherwise the report for
				// this stop and work date is loaded, and if none exists a new pending one is
				// created for the app's crew.
				if (parameters.ContainsKey(str.JobReport))
				{
					job = parameters[str.JobReport] as JrView;
					if (job == null)
					{
						throw new Exception("Expected Job report was not available!?");
					}
				}
				else
				{
					job = await JrRepository.GetJobReportForStopOnDateAsync(
					                     routeStopForJobReport.StopID, 
					                     routeStopForJobReport.WorkDate);
					if (job == null)
					{
						job = await JrRepository.CreateJobReportFromStopAsync(
						                  App.AS.CrewID, 
						                  routeStopForJobReport,
						                  StopJrStatus.pending);
					}
				}
                JrHeader = job;
                Notes = JrHeader.Notes;

                // Overhead jobs skip mobilization entirely. Unless the report is already accepted
                // or complete, it is forced to in-process in JrHeader before Status is copied from
                // it.
                if (routeStopForJobReport.JobTypeID == App.AS.OverheadJobTypeID) 
                {
                    SetIsOverheadJob();
                    if (JrHeader.Status != StopJrStatus.accepted && JrHeader.Status != StopJrStatus.complete)
                    {
                        JrHeader.Status = StopJrStatus.inprocess;
                    }
                }
                // OpEditIsEnabled is still false here. This Status change therefore re-evaluates
                // leave-time editing and send enablement, but OnPropertyChanged does not save it.
                Status = JrHeader.Status;

                // Accepted and complete reports open read-only. Notes stay editable on complete
                // reports and lock only once the report is accepted.
                var opEnableEdit = (JrHeader.Status != StopJrStatus.accepted && JrHeader.Status != StopJrStatus.complete) ? true : false;
                CanEditNotes = (JrHeader.Status != StopJrStatus.accepted);
				//
				// Populate Crewmembers for Stop
                var crewmembers = await CrewRepository.GetDesignatedCrewmembersAsync();
                // Absent crewmembers get no punch row. The rows must exist before
                // SetupJrResourcesForStop runs, because picking the active entry there triggers
                // ActivceJrServiceResourcesChanged, which attaches active timeslips to these rows.
                foreach (var crewmember in crewmembers)
                {
                    if (crewmember.Status == CmStatus.absent) continue;
                    var tci = new TimeclockCrewmember { Name = crewmember.Name, 
                                                        CrewMemberPxID = crewmember.CrewMemberPxID,
                                                        EmployeeID = crewmember.EmployeeID,
                                                        EditIsEnabled = opEnableEdit };
                    TimeclockPunchList.Add(tci);
                }
                await SetupJrResourcesForStop(routeStopForJobReport);
				//
				// Instructions
                _allInstructions = JrHeader.Instructions;
                if (SubsidiaryTaskDescription.Length > 0)
                {
                    SubsidiaryTaskDescription = "Also: " + SubsidiaryTaskDescription + Environment.NewLine;
                }
                _allInstructions = SubsidiaryTaskDescription + _allInstructions;

                // The cut point follows the first line. Example: with the first newline at index
                // 20 the length becomes 24, and longer text shows its first 20 characters plus
                // "...". With the newline past index 50, at index 0, or absent, the length stays
                // 50 and 46 characters are shown. The 4 added here is subtracted again by both
                // Substring calls.
                _actualInstructionsCondensedLength = INSTRUCTIONS_CONDENSED_LENGTH;
                var ic = _allInstructions.IndexOf(Environment.NewLine);
                if (ic > 0)
                {
                    if (ic > INSTRUCTIONS_CONDENSED_LENGTH)
                    {
                        _actualInstructionsCondensedLength = INSTRUCTIONS_CONDENSED_LENGTH;
                    }
                    else
                    {
                        _actualInstructionsCondensedLength = ic + 4;
                    }
                }

                // Text no longer than the cut length is shown whole, with no ellipsis.
                if (_allInstructions.Length > _actualInstructionsCondensedLength)
                {
                    Instructions = _allInstructions.Substring(0, _actualInstructionsCondensedLength - 4) + "...";
                }
                else
                {
                    Instructions = _allInstructions;
                }
                //
				// Mobilization, Arrive and Leave Times
                if (IsOverheadJob) 
                {
                    JrHeader.LeaveFor = routeStopForJobReport.WorkDate;
                    JrHeader.Arrive = JrHeader.LeaveFor;
                    JrHeader.Depart = JrHeader.Arrive;
                }
                //
                // Mobilization pending or transition to direct on site
                else
                {
                    // The starting state depends on whether a mobilization entry exists. The
                    // stored header times are loaded next, and each value that differs from zero
                    // runs its update handler. That handler shows the time and advances the state,
                    // so a stored arrive time puts the page straight on-site. LeaveTimeUpdated
                    // saves the depart time even though edit mode is still off.
                    if (MobilizationJrResources == null)
                    {
                        SetDirectOnSitePending();
                    }
                    else
                    {
                        SetMobilizePending();
                    }
                    MobilizeTime = DateTimeUtils.TimeFromDateTime(JrHeader.LeaveFor);
                    ArriveTime = DateTimeUtils.TimeFromDateTime(JrHeader.Arrive);
                    LeaveTime = DateTimeUtils.TimeFromDateTime(JrHeader.Depart);
                }
                //
				// Set Edit mode allowed
                OpEditIsEnabled = opEnableEdit;

                EvaluateCanEditMobilizeTime();
				EvaluateCanEditArriveTime();
				EvaluateCanEditLeaveTime();  
				//
				// UI State 
                ClockInCommand.RaiseCanExecuteChanged();
				ClockOutCommand.RaiseCanExecuteChanged();
            }
            catch (Exception e) 
            {
                // Any load failure, including a missing stop or job report, is logged and shown
                // together with the logged context messages. The page stays with whatever state
                // was set before the failure, and IsBusy is still cleared below.
                Logger.LogError(e);
                await _pageDialogService.DisplayAlertAsync(str.Probems_were_encountered, 
                                                                          Logger.FormatContextMessages(str.TimeclockPage), 
                                                                          str.Close);
            }

            IsBusy = false;
            Logger.EndContext(str.TimeclockPage);
        }

        /// <summary>
        /// Builds JrResourcesList from the stop's services and picks the starting active entry.
        /// Services with group type 2 only add their task names to SubsidiaryTaskDescription,
        /// joined by ", ". Every other service gets an initialised JrResources, up to _maxSvcCount
        /// entries, and later services are ignored. This must run after IsOverheadJob is set,
        /// because overhead jobs never get a mobilization entry.
        /// </summary>
        private async Task SetupJrResourcesForStop(RouteStop stop)
        {
			// 
			// Create StopService records to support Jr Service work orders
            List<StopService> services = await StopServiceRepository.SetupStopServicesForStopAsync(stop);

            _serviceCount = 0;

            string subsidiaryTask = "";
            string delimiter = "";
            foreach (StopService service in services) 
            {
                if (service.GroupType == 2) 
                {
                    subsidiaryTask = subsidiaryTask + delimiter + service.Task;
                    delimiter = ", ";
                    continue;
                }
                //
				// LOOP service for Onsite and post Stop FollowUp - none for Priliminary/PreVisit
                var jrsr = new JrResources { JrService = service };
                await jrsr.InitAsync();
                JrResourcesList.Add(jrsr);

                _serviceCount++;
                // When several kept services report IsMobilization, each one replaces the one
                // before, so the last one stays.
                if (IsOverheadJob == false && App.AS.UsingMobilization && jrsr.IsMobilization)
                { 
                    MobilizationJrResources = jrsr;
                }

                // The break comes after the sixth kept entry. Group-type-2 services do not count
                // toward the limit, but any that follow the break are not added to the subsidiary
                // text.
                if (_serviceCount == _maxSvcCount)
                {
                    break;
                }
            }
            SubsidiaryTaskDescription = subsidiaryTask;

            // ---------------------------------------------------------
            // Evaluate actions based on number of service visits
            // ---------------------------------------------------------
            if (this._serviceCount > 0) 
            {
				//
                // Auto set Mobile Service if mobilizing today
                if (IsOverheadJob == false) 
                {
                    // modeMobile is true when the header's arrive date is not today, comparing
                    // year and then day of year. Example: an arrive recorded earlier today gives
                    // false, so the first non-mobilization entry becomes active. An arrive on any
                    // other day gives true and selects the mobilization entry when one exists.
                    bool modeMobile = false;
                    switch (JrHeader.Arrive.Year == DateTime.Now.Year)
                    {
                        case true:
                            switch (JrHeader.Arrive.DayOfYear == DateTime.Now.DayOfYear)
                            {
                                case true:
                                    modeMobile = false;
                                    break;
                                case false:
                                    modeMobile = true;
                                    break;
                            }
                            break;
                        case false:
                            modeMobile = true;
                            break;
                    }           
                    if (modeMobile && MobilizationJrResources != null)
                    {
                        ActivceJrServiceResources = MobilizationJrResources;
                    }
                    else
                    {
                        // Picks the first entry that is not the mobilization entry. If the
                        // mobilization entry is the only one, nothing is picked here.
                        foreach (JrResources jrsr in JrResourcesList)
                        {
                            if (jrsr == MobilizationJrResources)
                            {
                                continue;
                            }
                            ActivceJrServiceResources = jrsr;  
                            break;
                        }
                    }
                }
                //
				// Service of Arrive If no other path taken, default is single service visit or first service visit
                if (ActivceJrServiceResources == null) 
                {
                    ActivceJrServiceResources = JrResourcesList[0];
                }

                // SingleOnsiteService counts the entries other than mobilization. Two entries with
                // a mobilization entry, or one entry without, means there is a single on-site
                // service. ArriveTimeUpdated uses this to re-time that service's clock-ins.
                if (MobilizationJrResources != null)
                {
                    SingleOnsiteService = (JrResourcesList.Count == 2);
                }
                else 
                {
                    SingleOnsiteService = (JrResourcesList.Count == 1);
                }
            }
        }

        /// Setup when a new JrService (and there presumedly JrServiceTimeslips) has been set to "Active"
        private void ActivceJrServiceResourcesChanged()
        {
            // Runs from OnPropertyChanged whenever a different entry becomes active. A null
            // assignment changes nothing.
            if (ActivceJrServiceResources == null) 
            {
                return;
            }

            OnsiteServiceIsActive = (ActivceJrServiceResources == MobilizationJrResources ) ? false : true;
            SetIsBusy();

            // Edit mode is switched off during the rebuild and restored afterwards. Each switch
            // re-runs the arrive and mobilize edit checks and re-queries the commands that observe
            // OpEditIsEnabled.
            var saveEditingState = OpEditIsEnabled;
            OpEditIsEnabled = false;
            // Skipped is checked first, then complete. A service that is neither shows the partial
            // color.
            CurrentServiceStatusColor = (ActivceJrServiceResources.JrService.IsSkipped) ? SkippedColor : 
							            (ActivceJrServiceResources.JrService.IsComplete) ? CompleteColor : 
                                        PartialColor;

            //
			// Set CLOCK IN or CLOCK OUT ---
            // First - Initialize by removing active Timeslip from all the Crewmembers - could probably optimize in the future
            TimeslipList.Clear();
            // Every entry is scanned, not just the active one, because a crewmember may be clocked
            // in on another service. Each active timeslip is attached to the row with the same
            // CrewmemberPxID. A row with no active timeslip anywhere keeps whatever ActiveTimeslip
            // it already had. Only the active entry's timeslips, active or closed, go into
            // TimeslipList.
            foreach (JrResources jrr in JrResourcesList) 
            {
                foreach (JrTimeslip timeslip in jrr.JrServiceTimeslips) 
                {
                    if (timeslip.IsActive) 
                    {
                        var punch = TimeclockPunchList.FirstOrDefault(tci => tci.CrewMemberPxID == timeslip.CrewmemberPxID);
                        if (punch != null) 
                        {
                            punch.ActiveTimeslip = timeslip;
                            punch.ActiveTask = timeslip.Task;
                        }
                    }
                    if (jrr == ActivceJrServiceResources) 
                    {
                        TimeslipList.Add(timeslip);
                    }
                }
            }
            OpEditIsEnabled = saveEditingState;
            ClockInCommand.RaiseCanExecuteChanged();
            ClockOutCommand.RaiseCanExecuteChanged();
            ClearIsBusy();
        }

        /// Instructions toggle switch
        public DelegateCommand ToggleInstructionsCommand { get; set; }
        /// <summary>
        /// Toggles by length alone. The condensed text is the cut length minus 4 plus three dots,
        /// one character shorter than the cut length. So text longer than the cut length must be
        /// the full version and gets condensed, and anything else gets expanded. Example: with a
        /// cut length of 24, the condensed text has 23 characters.
        /// </summary>
        private void ExecuteToggleInstructions()
        {
            if (Instructions.Length > _actualInstructionsCondensedLength)
            {
                Instructions = _allInstructions.Substring(0, _actualInstructionsCondensedLength - 4) + "...";
            }
            else
            {
                Instructions = _allInstructions;
            }
        }

        /// Add a new Timeslip to the ObservableCollection in the ActiveJrService - 
        /// We will make an effort to prevent the crewmember from clockIn to more than one 
        /// Jr Service at a time across all service visits - if configured to do so
        public DelegateCommand<TimeclockCrewmember> ClockInCommand { get; set; }
        /// <summary>
        /// Creates an open timeslip for the crewmember on the active service. It copies the
        /// service's stop, service, task, visit and budget identifiers and the header work date,
        /// and sets ClockIn to the current time of day. Because the method is async void, a loop
        /// that calls it gets control back at its first await, so several clock-ins can run at
        /// once, each holding one IsBusy count.
        /// </summary>
        private async void ExecuteClockIn(TimeclockCrewmember tci)
        {
            SetIsBusy();
            var timeslip = new JrTimeslip()
            {
                CrewmemberPxID = tci.CrewMemberPxID,
                EmployeeID = tci.EmployeeID,
                Crewmember = tci.Name,
                StopID = ActivceJrServiceResources.JrService.StopID,
                StopServiceID = ActivceJrServiceResources.JrService.StopServiceID,
                Task = ActivceJrServiceResources.JrService.Task,
                SvcVisitID = ActivceJrServiceResources.JrService.SvcVisitID,
                BudgetID = ActivceJrServiceResources.JrService.BudgetID,
                VisitNo = ActivceJrServiceResources.JrService.VisitNo,
                WorkDate = JrHeader.WorkDate,
                ClockIn = DateTimeUtils.TimeFromDateTime(DateTime.Now) /* local time by default - not saved*/

            };

            // The timeslip is added to the service's list before it is saved. It therefore shows
            // locally even when PersistTimeslip later fails and reports the error.
            ActivceJrServiceResources.JrServiceTimeslips.Add(timeslip);
            //
            // Verify Service status is set to Partial when a Crewmember works on a Skipped service
            if (ActivceJrServiceResources.JrService.IsSkipped)
            {
                ActivceJrServiceResources.JrService.IsPartial = true;
                CurrentServiceStatusColor = PartialColor;
                try
                {
                    await JrRepository.PersistJrServiceStatusAsync(ActivceJrServiceResources);
                }
                catch (Exception e)
                {
                    var msg = "CLOCK-IN  Updating Service Status" + e.Message;
                    Logger.LogError(msg);
                    await _pageDialogService.DisplayAlertAsync("CLOCK-IN", msg, str.Close);
                    await Logger.SubmitLogEnties();
                }
            }
            // The row now refers to the new timeslip. CanExecuteClockOut compares this timeslip's
            // StopServiceID with the active service's.
            tci.ActiveTimeslip = timeslip;
            tci.ActiveTask = (timeslip == null) ? "" : timeslip.Task;
            TimeslipList.Add(timeslip);

            //
            // Detect multi-clock in
            if (App.AS.EnableMultiClockInDetection) 
            {
                // Check if the Crewmember is already clocked-in elsewhere
                var clockedIn = await JrRepository.IsOnClockAsync(timeslip);
                if (clockedIn != null)
                {
                    var userMsg = clockedIn.Crewmember + " is already CLOCKED-IN to " + clockedIn.Task + " for " + clockedIn.StopDescription + ". You should immediately CLOCK-OUT " + clockedIn.Crewmember + " from " + clockedIn.Task;
                    await _pageDialogService.DisplayAlertAsync("CLOCK-IN", userMsg, str.Close);
                    if (App.AS.MultiClockInSingleWarning)
                    {
                        await JrRepository.ClearPriorOnClockAsync(clockedIn);
                    }
                }
            }
            // ClockMode.ClockIN makes PersistTimeslip also write the on-clock record. The first
            // clock-in moves an open report to in-process, which OnPropertyChanged saves while
            // edit mode is on.
            await PersistTimeslip(ActivceJrServiceResources, timeslip, "CLOCK-IN - Adding TIMESLIP", "CLOCK-IN", ClockMode.ClockIN);
            if (Status == StopJrStatus.open) { Status = StopJrStatus.inprocess; }
            ClockInCommand.RaiseCanExecuteChanged();
            ClockOutCommand.RaiseCanExecuteChanged();
            ClearIsBusy();
        }
        /// Clock-in allowed when
        /// 1. NOT Busy
        /// 2. A Crewmember is Selected, After Mobilization = > On-Site, edit is enabled, AND this crewmember can ClockIn (not already clocked-in)
        private bool CanExecuteClockIn(TimeclockCrewmember tci)
        {
            if (IsBusy == true) { return false; }
            if (tci == null || ActivceJrServiceResources == null || OpEditIsEnabled == false) { return false; }
            // The time that must be set depends on the active entry. The mobilization entry needs
            // a mobilize time, and any other entry needs an arrive time unless the job is
            // overhead. Example: on a non-overhead stop that is mobilized but has not arrived,
            // ArriveTime is zero, so clock-in on an on-site service is refused.
            if (ActivceJrServiceResources == MobilizationJrResources)
            {
                if (MobilizeTime == TimeSpan.Zero)
                {
                    return false;
                }
            }
            else if (IsOverheadJob == false && ArriveTime == TimeSpan.Zero) 
            { 
                return false;
            }
            return tci.CanClockIn;
        }

        /// CLOCK OUT
        public DelegateCommand<TimeclockCrewmember> ClockOutCommand { get; set; }
        private async void ExecuteClockOut(TimeclockCrewmember tci)
        {
            SetIsBusy();
            // Looks for the crewmember's open timeslip on the active service only. If none is
            // found, nothing is saved, but the commands are still re-queried and the busy count is
            // released.
            var timeSlip = ActivceJrServiceResources.JrServiceTimeslips.FirstOrDefault(ts => ts.IsActive && ts.CrewmemberPxID == tci.CrewMemberPxID);
            //
            // We need and editable DATE or our TimeSpan type will lose its Date on SAVE, 
            // will cause a ROLLBACK to the beginning of the dark ages - 1900 something
            if (timeSlip != null)
            {
                // The timeslip is closed at the current time of day. ClockOUT mode makes
                // PersistTimeslip also clear the on-clock record.
                timeSlip.ClockOut = DateTimeUtils.TimeFromDateTime(DateTime.Now); /* local time by default - not saved*/
                tci.ActiveTimeslip = null;
                tci.ActiveTask = "";
                await PersistTimeslip(ActivceJrServiceResources, timeSlip, "CLOCK-OUT - updating TIMESLIP", "CLOCK-OUT", ClockMode.ClockOUT);
            }
            ClockInCommand.RaiseCanExecuteChanged();
            ClockOutCommand.RaiseCanExecuteChanged();
            ClearIsBusy();
        }
        /// Clock-Out allowed when:
        /// 1. NOT Busy
        /// 2. A Crewmember is Selected, and this crewmember can ClockOut
        private bool CanExecuteClockOut(TimeclockCrewmember tci)
        {
            if (IsBusy == true) { return false; }
            if (tci == null || ActivceJrServiceResources == null || OpEditIsEnabled == false) { return false; }
            // 
            // Only clock out from the service the crewmember is clocked in to
            if (tci.ActiveTimeslip != null && tci.ActiveTimeslip.StopServiceID != ActivceJrServiceResources.JrService.StopServiceID)
            {
                return false;
            }
            return tci.CanClockOut;
        }
        //
        /// TIME ENTRY 
        //MOBILIZE
        private string _MobilizeTimeText;
        public string MobilizeTimeText
        {
            get { return _MobilizeTimeText; }
            set { SetProperty(ref _MobilizeTimeText, value); }
        }
        private Color _MobilizeTimeColor;
        public Color MobilizeTimeColor
        {
            get { return _MobilizeTimeColor; }
            set { SetProperty(ref _MobilizeTimeColor, value); }
        }
        /// <summary>
        /// Holds the time of day, and zero means not yet mobilized. Setting a different value runs
        /// MobilizeTimeUpdated through OnPropertyChanged.
        /// </summary>
        private TimeSpan _MobilizeTime; // serialized value from DateTime
        public TimeSpan MobilizeTime
        {
            get
            {
                return _MobilizeTime;
            }
			set
			{
                SetProperty(ref _MobilizeTime, value);
			}
		}
        public DelegateCommand MobilizeCommand { get; set; }
        /// <summary>
        /// Records the mobilize time once, marks the report open and clocks every crewmember in on
        /// the mobilization entry. Setting MobilizeTime runs MobilizeTimeUpdated, which moves the
        /// state to mobilizing and saves the leave-for time while edit mode is on.
        /// </summary>
        private async void ExecuteMobilize()
        {
            //
            // Do not re-Mobilize
			if (MobilizeTime != TimeSpan.Zero)
			{
                Logger.LogOperating(JrHeader.StopDescription + "  MOBILIZE RE-Entry");
				return;
			}
            SetIsBusy();
            string lng = "";
            string lat = "";
            // A position is optional. Without one, the log line carries empty coordinates.
            if (GeoService.CurrentPosition != null)
            {
                lng = GeoService.CurrentPosition.Longitude.ToString();
                lat = GeoService.CurrentPosition.Latitude.ToString();
            }

            //
            // Auto MOBILIZE
            MobilizeTime = DateTimeUtils.TimeFromDateTime(DateTime.Now); /* local time by default - not saved*/
            Status = StopJrStatus.open;
            Logger.LogOperating(JrHeader.StopDescription + "  MOBILIZE " + 
                                             DateTimeUtils.TimeTextInEN_US(DateTime.Now) + 
                                             "  Lng. " + lng + " Lat." + lat);
            //
            // Mobilization Crew WorkOrder should already exist
			if (App.AS.UsingMobilization && MobilizationJrResources != null)
			{
				ActivceJrServiceResources = MobilizationJrResources;
                foreach (TimeclockCrewmember tci in TimeclockPunchList)
                {
                    ExecuteClockIn(tci);
                }
            }
            await Logger.SubmitLogEnties();
            ClearIsBusy();
        }
        /// Enabled to Mobilize when NOT busy and Mobilization Mode is pending
        private bool CanExecuteMobilize()
        {
            // Mobilize is available only when mobilization is in use and loading left the page in
            // the mobilize-pending state.
            if (App.AS.UsingMobilization == false) { return false; }
			if (IsBusy == true) { return false; }
            return IsMobilizePending;
        }
        //
        /// ARRIVE
        private string _ArriveTimeText;
        public string ArriveTimeText
        {
            get { return _ArriveTimeText; }
            set { SetProperty(ref _ArriveTimeText, value); }
        }
        private Color _ArriveTimeColor;
        public Color ArriveTimeColor
        {
            get { return _ArriveTimeColor; }
            set { SetProperty(ref _ArriveTimeColor, value); }
        }
        /// <summary>
        /// Holds the time of day, and zero means not yet arrived. Setting a different value runs
        /// ArriveTimeUpdated through OnPropertyChanged.
        /// </summary>
        private TimeSpan _ArriveTime; // serialized value from DateTime
        public TimeSpan ArriveTime
        {
            get
            {
                return _ArriveTime;
            }
			set
			{
                SetProperty(ref _ArriveTime, value);
			}
		}
        public DelegateCommand ArriveCommand { get; set; }
        /// <summary>
        /// Records arrival once: it saves the GPS position, sets the arrive time, backfills the
        /// mobilize time if needed, closes mobilization timeslips and either clocks the crew in or
        /// asks for a service. Setting ArriveTime runs ArriveTimeUpdated, which shows the time,
        /// switches the page on-site and saves the arrive time.
        /// </summary>
        private async void ExecuteArrive()
        {
            //
            // Do not re-Arrive
			if (ArriveTime != TimeSpan.Zero)
			{
                Logger.LogOperating(JrHeader.StopDescription + "  ARRIVE RE-Entry");
				return;
			}
            SetIsBusy();
            //
            // Get geo location
            if (GeoService.CurrentPosition != null)
            {
                JrHeader.GpsLattitude = GeoService.CurrentPosition.Latitude.ToString();
                JrHeader.GpsLongitude = GeoService.CurrentPosition.Longitude.ToString();
                try
                {
                    await JrRepository.PersistJrGeoLocationAsync(JrHeader);
                }
                catch (Exception e)
                {
                    var msg = "Updating Arrival Geolocation failed" + e.Message;
                    Logger.LogError(msg);
                    await _pageDialogService.DisplayAlertAsync("Arrive", msg, str.Close);
                    await Logger.SubmitLogEnties();
                }
            }
            //
            // Auto ARRIVE
            Status = StopJrStatus.open;
            ArriveTime = DateTimeUtils.TimeFromDateTime(DateTime.Now); /* local time by default - not saved*/
            //
            // Sync Mobilize with Arrive When we "JUMP the Gun"
			if (MobilizeTime == TimeSpan.Zero)
			{
                MobilizeTime = ArriveTime;
                JrHeader.LeaveFor = DateTimeUtils.DateFromDateAndTime(JrHeader.WorkDate, MobilizeTime);
                try
                {
                    await JrRepository.PersistJrMobilizeTimeAsync(JrHeader);
                }
                catch (Exception e)
                {
                    var msg = "Updating Mobilize Time to sync with Arrive Time failed" + e.Message;
                    Logger.LogError(msg);
                    await _pageDialogService.DisplayAlertAsync("Mobilize Time", msg, str.Close);
                    await Logger.SubmitLogEnties();
                }
			}
            Logger.LogOperating(JrHeader.StopDescription + "  ARRIVE " + 
                                         DateTimeUtils.TimeTextInEN_US(DateTime.Now) + 
                                         "  Lng. " + JrHeader.GpsLongitude + 
                                         " Lat." + JrHeader.GpsLattitude);
            var autoClockinSingleOnSiteService = false;
            // On the mobilization path, every open mobilization timeslip is closed at the arrive
            // time and every row is cleared. The crew stays off the clock until someone clocks
            // them in on an on-site service.
            if (App.AS.UsingMobilization && MobilizationJrResources != null)
            {
                foreach (JrTimeslip ts in MobilizationJrResources.JrServiceTimeslips)
                {
                    if (ts.IsActive)
                    {
                        ts.ClockOut = ArriveTime;
                        await PersistTimeslip(MobilizationJrResources, ts, "Mobilization CLOCK-OUT - updating TIMESLIP", "Auto CLOCK-OUT", ClockMode.ClockOUT);
                    }
                }
				foreach (TimeclockCrewmember tci in TimeclockPunchList)
				{
					tci.ActiveTimeslip = null;
					tci.ActiveTask = "";               
				}

                // Auto clock-in needs the setting to be on and exactly two entries, meaning one
                // on-site service besides mobilization, and that service becomes active. In every
                // other case the user is asked to pick a service and clock in.
                if (App.AS.TimeclockAutoClockinWhenSingleService)
                {
                    if (JrResourcesList?.Count == 2)
                    {
						if (JrResourcesList[0] != MobilizationJrResources)
                        {
							ActivceJrServiceResources = JrResourcesList[0];
                        }
                        else
                        {
							ActivceJrServiceResources = JrResourcesList[1];
                        }
						autoClockinSingleOnSiteService = true;
                    }
                    else
                    {
                        await _pageDialogService.DisplayAlertAsync(str.Arrive, str.MsgSelectServiceAndClockIn, str.Close);
                    }
                }
                else
                {
                    await _pageDialogService.DisplayAlertAsync(str.Arrive, str.MsgSelectServiceAndClockIn, str.Close);
                }
				//
                // Mobilization exists prevents user from cancelling mobilization
                if (autoClockinSingleOnSiteService == false)
                {
                    foreach (JrResources jrr in JrResourcesList)
                    {
                        if (jrr == MobilizationJrResources)
                        {
                            continue;
                        }
                        ActivceJrServiceResources = jrr;
                    }
                    ShowServiceSelectionOptions = true;
                }
            }
            else
            {
               // Without mobilization, auto clock-in needs the setting to be on, exactly one
               // entry, and that entry already active. Example: one service with the setting on
               // means every crewmember is clocked in on it below.
               autoClockinSingleOnSiteService = (App.AS.TimeclockAutoClockinWhenSingleService && JrResourcesList?.Count == 1) 
                                                ? (ActivceJrServiceResources == JrResourcesList[0]) : false;
            }
            // Each clock-in is started without waiting, so they run at the same time, each holding
            // its own busy count.
            if (autoClockinSingleOnSiteService)
            {
                foreach (TimeclockCrewmember tci in TimeclockPunchList)
                {
                    ExecuteClockIn(tci);
                }
            }
            ClockInCommand.RaiseCanExecuteChanged();
            ClockOutCommand.RaiseCanExecuteChanged();
            await Logger.SubmitLogEnties();
            ClearIsBusy();
        }
        //
        /// Enabled when NOT busy
		private bool CanExecuteArrive()
		{
			// Arrive is available while the page is mobilizing or pending a direct on-site
			// arrival, and never once it is on-site.
			if (IsBusy == true) { return false; }
            if (IsOnsite) { return false; }
            return (IsDirectOnSitePending || IsMobilizing);
		}
        //
        /// LEAVE
        private string _LeaveTimeText;
        public string LeaveTimeText
        {
            get { return _LeaveTimeText; }
            set { SetProperty(ref _LeaveTimeText, value); }
        }
        private Color _LeaveTimeColor;
        public Color LeaveTimeColor
        {
            get { return _LeaveTimeColor; }
            set { SetProperty(ref _LeaveTimeColor, value); }
        }
        /// <summary>
        /// Holds the time of day, and zero means not yet left. Setting a different value, zero
        /// included, runs LeaveTimeUpdated through OnPropertyChanged.
        /// </summary>
        private TimeSpan _LeaveTime; // serialized value from DateTime
        public TimeSpan LeaveTime
        {
            get
            {
                return _LeaveTime;
            }
			set
			{
                SetProperty(ref _LeaveTime, value);
			}
		}
        public DelegateCommand LeaveCommand { get; set; }
        /// Tag to overcome consequences of possible command-happy click
        bool ExecuteLeaveInProcess;
        /// <summary>
        /// Closes the visit. It confirms with the user, checks the time against arrival, offers to
        /// complete partial services, clocks everyone out at one common time, then marks the report
        /// complete and sets LeaveTime. The in-process flag blocks a second run while the first is
        /// waiting on dialogs or saves, and every exit path resets it.
        /// </summary>
        private async void ExecuteLeave()
        {
            if (ExecuteLeaveInProcess) { return; }
            ExecuteLeaveInProcess = true;
			//
			// Do not re-Leave
			if (LeaveTime != TimeSpan.Zero)
			{
                Logger.LogOperating(JrHeader.StopDescription + "  LEAVE RE-Entry");
                ExecuteLeaveInProcess = false;
				return;
			}
			//
			// Check if it is okay to leave
			if (await _pageDialogService.DisplayAlertAsync("Leave "+ JrHeader.StopDescription + " ", 
			                                               str.MsgLeaveAutoClockOutAndSend, 
			                                               str.OK, str.Cancel) == false)
            {
                ExecuteLeaveInProcess = false;
                return;
            }
			//
			// Ensure leaving is after arriving, JIC
            TimeSpan leaveExecuteTime = DateTimeUtils.TimeFromDateTime(DateTime.Now); /* local time by default - not saved*/
			if (leaveExecuteTime < ArriveTime)
			{
                Logger.LogOperating(JrHeader.StopDescription + "  Attempt Leave before Arrive Time!");
				await _pageDialogService.DisplayAlertAsync(JrHeader.StopDescription + " ", str.MsgLeaveEarlierThanArrive, str.Close);
                ExecuteLeaveInProcess = false;
				return;
			}
            // The busy count is taken only after every early return, so those returns leave the
            // count untouched.
            SetIsBusy();
            //
            // Mark any Onsite Partial Services as Complete or Not
            foreach (JrResources jrr in JrResourcesList)
            {
				// Each partial on-site service gets its own yes/no prompt. Yes marks it complete
				// and saves it, and a failed save is reported without stopping the leave.
				if (jrr.JrService.IsPartial && (jrr.IsMobilization) == false)
				{
                    var msgTag = string.Format(str.MsgMarkServiceComplete, jrr.JrService.Task);
					if (await _pageDialogService.DisplayAlertAsync(
                        jrr.JrService.Task, 
                        msgTag, 
                        str.Yes, str.No))
					{
                        jrr.JrService.IsComplete = true;
                        try
                        {
                            await JrRepository.PersistJrServiceStatusAsync(jrr);
                        }
                        catch (Exception e)
                        {
                            var msg = "Updating Service Status failed" + e.Message;
                            Logger.LogError(msg);
                            await _pageDialogService.DisplayAlertAsync("Service Status", msg, str.Close);
                            await Logger.SubmitLogEnties();
                        }
					}
				}
            }

            var lng = "";
            var lat = "";
            if (GeoService.CurrentPosition != null)
            {
                lng = GeoService.CurrentPosition.Longitude.ToString();
                lat = GeoService.CurrentPosition.Latitude.ToString();
            }
            Logger.LogOperating(JrHeader.StopDescription + "  LEAVE " + 
                                         DateTimeUtils.TimeTextInEN_US(DateTime.Now) + 
                                         "  Lng. " + lng + " Lat." + lat);
            //
            // CLOCK OUT Crewmembers from all Timeslips
            foreach (JrResources jrr in JrResourcesList)
            {
                foreach (JrTimeslip timeslip in jrr.JrServiceTimeslips)
                {
                    if (timeslip.IsActive)
                    {
                        timeslip.ClockOut = leaveExecuteTime;
                        await PersistTimeslip(jrr, timeslip, "LEAVE Auto CLOCK-OUT - Updating TIMESLIP", "CLOCK-OUT", ClockMode.ClockOUT);
                    }
                }
            }
            foreach (TimeclockCrewmember tci in TimeclockPunchList)
            {
                tci.ActiveTimeslip = null;
                tci.ActiveTask = "";
            }
            //
            // Auto LEAVE
            Status = StopJrStatus.complete;
            LeaveTime = leaveExecuteTime; 
            OpEditIsEnabled = false;
            ClockInCommand.RaiseCanExecuteChanged();
            ClockOutCommand.RaiseCanExecuteChanged();
            //
            // Finally Send off to Account Server, if so configured
            if (App.AS.TimeclockAutoSendOnLeave)
            {
                // ExecuteSend is started without waiting and takes its own busy count. Unlike the
                // Send button, it does not check for clocked-in crewmembers, because all of them
                // were just clocked out.
                ExecuteSend();
            }
            await Logger.SubmitLogEnties();
            ClearIsBusy();
            ExecuteLeaveInProcess = false;
        }
        //
        /// Enable to Leave when:
        /// 1. NOT Busy
        private bool CanExecuteLeave()
        {
            // Leave is available only while the page is on-site. SetDone clears that state, so
            // Leave cannot run twice.
            if (IsBusy) { return false; }
            return IsOnsite;
        }
        //
        /// Edit times
        public DelegateCommand EditMobilizeTimeCommand { get; set; }
        /// <summary>
        /// Opens or closes the mobilize time editor. EditMobilizeTimeCycle is set while it is open,
        /// so a time entered there also re-times the mobilization clock-ins. Closing the editor
        /// clears the flag.
        /// </summary>
        private void ExecuteEditMobilizeTime()
        {
            if (EditingMobilizeTime)
            {
                EditingMobilizeTime = false;
                EditMobilizeTimeCycle = false;
            }
            else
            {
                EditingMobilizeTime = true;
                EditMobilizeTimeCycle = true;
                Logger.LogOperating(JrHeader.StopDescription + "  Edit Mobilization Time Initiated - initially " + MobilizeTimeText);
            }
        }
        /// <summary>
        /// MobilizeTimeUpdated reads this flag and resets it after any mobilize time change. A
        /// change made by code, not the editor, therefore does not re-time timeslips.
        /// </summary>
        bool EditMobilizeTimeCycle;
        bool _EditingMobilizeTime;
        public bool EditingMobilizeTime
        {
            get { return _EditingMobilizeTime; }
            set { SetProperty(ref _EditingMobilizeTime, value); }
        }
        /// <summary>
        /// The mobilize time is editable only in edit mode, with a mobilization entry and a nonzero
        /// time. For overhead jobs the color is left as it was.
        /// </summary>
        private void EvaluateCanEditMobilizeTime()
        {
            if (IsOverheadJob)
            {
                CanEditMobilizeTime = false;
                return;
            }
            CanEditMobilizeTime = OpEditIsEnabled && MobilizationJrResources != null && MobilizeTime != TimeSpan.Zero;
            MobilizeTimeColor = (CanEditMobilizeTime) ? Color.Blue : Color.Black;
        }

        bool _CanEditMobilizeTime = false;
        public bool CanEditMobilizeTime
        {
            get { return _CanEditMobilizeTime; }
			set { SetProperty(ref _CanEditMobilizeTime, value); }
        }
        //
        /// Edit times
        public DelegateCommand EditArriveTimeCommand { get; set; }
        /// <summary>
        /// Same toggle pattern as the mobilize editor. EditArriveTimeCycle lets ArriveTimeUpdated
        /// re-time mobilization clock-outs and single-service clock-ins.
        /// </summary>
        private void ExecuteEditArriveTime()
        {
            if (EditingArriveTime)
            {
                EditingArriveTime = false;
                EditArriveTimeCycle = false;
            }
            else
            {
                EditingArriveTime = true;
                EditArriveTimeCycle = true;
                Logger.LogOperating(JrHeader.StopDescription + "  Edit Arrive Time Initiated - initially " + ArriveTimeText);
            }
        }
        bool EditArriveTimeCycle;
        bool _EditingArriveTime;
        public bool EditingArriveTime
        {
            get { return _EditingArriveTime; }
            set { SetProperty(ref _EditingArriveTime, value); }
        }
        /// <summary>
        /// The arrive time is editable in edit mode while on-site. Once SetDone clears IsOnsite,
        /// the next evaluation locks it.
        /// </summary>
        private void EvaluateCanEditArriveTime()
        {
            if (IsOverheadJob) 
            {
                CanEditArriveTime = false;
                return;
            }
            CanEditArriveTime = OpEditIsEnabled && IsOnsite;
            ArriveTimeColor = (CanEditArriveTime) ? Color.Blue : Color.Black;
        }
        //
        /// Leave Time
        public DelegateCommand EditLeaveTimeCommand { get; set; }
        /// <summary>
        /// A plain toggle with no cycle flag, because LeaveTimeUpdated only saves the depart time
        /// and does not re-time any timeslips.
        /// </summary>
        private void ExecuteEditLeaveTime()
        {
            EditingLeaveTime = !EditingLeaveTime;
            if (EditingLeaveTime)
            {
                Logger.LogOperating(JrHeader.StopDescription + "  Edit Leave Time Initiated - initially " + LeaveTimeText);
            }
        }
        bool _EditingLeaveTime;
        public bool EditingLeaveTime
        {
            get { return _EditingLeaveTime; }
            set { SetProperty(ref _EditingLeaveTime, value); }
        }
        /// <summary>
        /// Leave-time editing follows Status alone: it is allowed once the report is complete,
        /// whatever the edit mode.
        /// </summary>
        private void EvaluateCanEditLeaveTime()
        {
            if (IsOverheadJob) 
            {
                CanEditLeaveTime = false;
                return;
            }
            CanEditLeaveTime = (Status == StopJrStatus.complete);
            LeaveTimeColor = (CanEditLeaveTime) ? Color.Blue : Color.Black;
        }
        //
        /// SERVICE STATUS
        public DelegateCommand<string> SetServiceStatusCommand { get; set; }
        /// <summary>
        /// Saves the status held by the active entry. The string argument is not read. A failed
        /// save is reported and the busy count is still released.
        /// </summary>
        private async void ExecuteSetServiceStatus(string s)
        {
            SetIsBusy();
            try
            {
                await JrRepository.PersistJrServiceStatusAsync(ActivceJrServiceResources);
            }
            catch (Exception e)
            {
                var msg = "Updating Service Status failed" + e.Message;
                Logger.LogError(msg);
                await _pageDialogService.DisplayAlertAsync("Service Status", msg, str.Close);
                await Logger.SubmitLogEnties();
            }
            ClearIsBusy();
        }
        private bool CanSetServiceStatus(string s)
        {
            return (OpEditIsEnabled && ActivceJrServiceResources != null);
        }
        //
		/// EDIT Timeslip
		public DelegateCommand<JrTimeslip> EditTimeslipCommand { get; set; }
        /// Open TimeslipPage to edit Timeslip 
        private async void ExecuteEditTimeslip(JrTimeslip timeslip)
        {
            // Keeps the timeslip in EditingJrTimeslip before opening the modal editor. When the
            // editor closes, OnNavigatedTo sees back navigation and PersistTimeslipEdit saves this
            // same object.
            var navParams = new NavigationParameters();
            navParams.Add(str.Timeslip, timeslip);
            EditingJrTimeslip = timeslip;       // retain for time persist (below)
            await _navigationService.NavigateAsync(str.TimeslipPage, navParams, useModalNavigation: true);
        }
        private bool CanEditTimeslip(JrTimeslip timeslip)
        {
            // Needs time-entry editing rights, and the header must not be accepted.
            return (App.AS.CanEditTimeEntries && JrHeader.Status != StopJrStatus.accepted);
        }
        //
        /// Show Timeslips
        public DelegateCommand ShowTimeslipCommand { get; set; }
        /// <summary>
        /// Passes the live TimeslipList, header and active entry, so the list page works on the
        /// same objects this page shows.
        /// </summary>
        private async void ExecuteShowTimeslip()
        {
            var navParams = new NavigationParameters();
            navParams.Add(str.Timeslip, TimeslipList);
            navParams.Add(str.JrHeader, JrHeader);
            navParams.Add(str.JrResources, ActivceJrServiceResources);
            await _navigationService.NavigateAsync(str.TimeslipListPage, navParams, useModalNavigation: false);
        }
        private bool CanShowTimeslip()
        {
            return true;
        }
        bool _ShowTimeslip;
        public bool ShowTimeslip
        {
            get { return _ShowTimeslip; }
            set { SetProperty(ref _ShowTimeslip, value); }
        }
        //
        /// Show Notes
        public DelegateCommand ShowNotesCommand { get; set; }
        private void ExecuteShowNotes()
        {
            // Notes and timeslips share one panel area. Showing notes hides timeslips, and
            // ShowAdditional is computed, so its change is raised by hand.
            ShowNotes = !ShowNotes;
            ShowTimeslip = false;
            RaisePropertyChanged(nameof(ShowAdditional));
        }
        private bool CanShowNotes()
        {
            return true;
        }
        bool _ShowNotes;
        public bool ShowNotes
        {
            get { return _ShowNotes; }
            set { SetProperty(ref _ShowNotes, value); }
        }
        //
        /// Determines which, if any, of the additional service panels are visible 
        public bool ShowAdditional
        {
            get
            {
                return (ShowTimeslip || ShowNotes);
            }
        }
        //
        /// Material Enter Displays when true
        public DelegateCommand AddMaterialCommand { get; set; }
        /// <summary>
        /// The material page gets the header, every entry, the active entry and the current edit
        /// flag, so it can respect read-only mode.
        /// </summary>
        private async void ExecuteAddMaterial()
        {
            var navParams = new NavigationParameters();
            navParams.Add(str.JobReport, JrHeader);
            navParams.Add(str.JrResources, JrResourcesList);
            navParams.Add(str.ActiveJrResource, ActivceJrServiceResources);
            navParams.Add(str.Enabled, OpEditIsEnabled);
            await _navigationService.NavigateAsync(str.JrIxPage, navParams, useModalNavigation: false);
        }
        bool _ShowMaterialEnable = false;
        public bool ShowMaterialEnable
        {
            get { return _ShowMaterialEnable; }
            set { SetProperty(ref _ShowMaterialEnable, value); }
        }
        //
        /// Equipment Enter Displays when true
        public DelegateCommand AddEquipmentCommand { get; set; }
        /// <summary>
        /// Receives the same parameters as the material page.
        /// </summary>
        private async void ExecuteAddEquipment()
        {
            var navParams = new NavigationParameters();
            navParams.Add(str.JobReport, JrHeader);
            navParams.Add(str.JrResources, JrResourcesList);
            navParams.Add(str.ActiveJrResource, ActivceJrServiceResources);
            navParams.Add(str.Enabled, OpEditIsEnabled);
            await _navigationService.NavigateAsync(str.JrCePage, navParams, useModalNavigation: false);
        }
        bool _ShowEquipmentEnable;
        public bool ShowEquipmentEnable
        {
            get { return _ShowEquipmentEnable; }
            set { SetProperty(ref _ShowEquipmentEnable, value); }
        }
        //
        /// If a Job Report has been set to accepted, we allow the user to undo. 
        /// Allows same privilage as TimeEdit
        public DelegateCommand RollbackStatusCommand { get; set; }
        /// <summary>
        /// Moves an accepted report back to complete and unlocks notes. OnPropertyChanged saves the
        /// status only while edit mode is on, and the command disables itself once Status is no
        /// longer accepted.
        /// </summary>
        private void ExecuteRollbackStatus()
        {
            CanEditNotes = true;
            Status = StopJrStatus.complete;
        }
        private bool CanRollbackStatus()
        {
            return (App.AS.CanEditTimeEntries && Status == StopJrStatus.accepted);
        }
        //
        /// SEND: An explicit Pushback Send is presumably PreferAutoPushBack was not on server or was offline
        public DelegateCommand SendCommand { get; set; }
        string _sendCommandText;
        public string SendCommandText
        {
            get
            {
                return _sendCommandText;
            }
        }
        /// <summary>
        /// Refuses to send while any timeslip on any entry is still open.
        /// </summary>
        private async void ExecuteSendCommand()
        {
            if (CheckForClockedInCrewmembers())
            {
			    await _pageDialogService.DisplayAlertAsync("Submit Job Report",
			                                               "Please ensure ALL crewmembers have been clocked-out before performing SEND", 
			                                               str.Close);
                return;
            }
            ExecuteSend();
        }
        /// <summary>
        /// Checks the connection, submits the report and copies the header status back into Status.
        /// That copy runs the usual status handling in OnPropertyChanged. Success and failure both
        /// end with a dialog and release the busy count.
        /// </summary>
        private async void ExecuteSend()
        {
            SetIsBusy();
            string userMsg = "";
            try
            {
                var connected = await ConCheck.AreWeConnected();
                if (connected == false)
                {
                    throw new Exception(AppResources.MSG_NOT_CONNECTED);
                }
                //
				// Send Job Report to server
                await JrRepository.SubmitJobReportAsync(JrHeader);
                userMsg = AppResources.MSG_COMPLETED_OK_STATUS_IS_SET + " " + JrHeader.Status;
                Status = JrHeader.Status;
                Logger.LogOperating(JrHeader.StopDescription + "  SUBMITTED " + 
                                             DateTimeUtils.TimeTextInEN_US(DateTime.Now));
            }
            catch (Exception e)
            {
                userMsg = AppResources.MSG_PROBLEM_SUBMITTING_JOB_REPORT + " " + e.Message;
                Logger.LogError("Error submitting Job Report for " + 
                                         JrHeader.StopDescription + "  -  " + e.Message);
            }
            await Logger.SubmitLogEnties();
            await _pageDialogService.DisplayAlertAsync("Submit Job Report", userMsg, str.Close);
            ClearIsBusy();
        }
        //
        /// Manage the Send (submit Job Report) immediately command
        private void EvaluateSendIsEnabled()
        {
            // Send is allowed for an overhead job in progress or for a completed report, and never
            // while busy. Example: a complete report with IsBusy false enables Send, and the next
            // SetIsBusy disables it again.
            bool sendAllowed = (IsOverheadJob == true && JrHeader.Status == StopJrStatus.inprocess);
            sendAllowed |= (Status == StopJrStatus.complete); 
            SendIsEnabled = (IsBusy == false && sendAllowed);
        }
        bool _SendIsEnabled;
        public bool SendIsEnabled
        {
            get { return _SendIsEnabled; }
            set { SetProperty(ref _SendIsEnabled, value); }
        }
        //
        /// Navigate to StopInfo page
        public DelegateCommand NavigateBackCommand { get; set; }
        private async void ExecuteNavigateBack()
        {
            await _navigationService.GoBackAsync();
        }
        /// User pushed Back Arrow on the device
        public override bool DeviceNavigateBackRequest()
        {
            // Sets IsBusy directly around the base call and the save.
            IsBusy = true;
            base.DeviceNavigateBackRequest();
            PerformSave();
            IsBusy = false;
            // ignore false - TimeclockPage is the last page
            // true means show alert view
            return false;
        }
        private async void PerformSave()
        {
        }
        //
        /// Debug
        public DelegateCommand TestCommand { get; set; }
        private void ExecuteTest()
        {
            // Flips edit mode, which re-runs the edit checks and re-queries every command that
            // observes OpEditIsEnabled.
            OpEditIsEnabled = !OpEditIsEnabled;
        }
        private bool CanExecuteTest()
        {
            return true;
        }
        //
        /// 
        protected override async void OnPropertyChanged(System.ComponentModel.PropertyChangedEventArgs args)
        {
            // The base call runs first, so bindings and observing commands see the change before
            // the handlers below. Because the method is async void, a handler runs synchronously
            // up to its first await and then the setter that triggered it returns. userMsg names
            // the step about to run, so the catch can report which one failed.
            base.OnPropertyChanged(args);
            // Always fire action
            var propertyName = args.PropertyName;
            var userMsg = "";
            try
            {
                // This handler is synchronous and needs no failure text.
                if (propertyName == "ActivceJrServiceResources")
                {
                    ActivceJrServiceResourcesChanged();
                }
                if (propertyName == "MobilizeTime")
                {
                    // The edit check runs after the save, because MobilizeTimeUpdated may have
                    // changed the page state.
                    userMsg = "Updating Job Report Mobilize Time failed ";
                    await MobilizeTimeUpdated();
                    EvaluateCanEditMobilizeTime();
                }
                if (propertyName == "ArriveTime")
                {
                    userMsg = "Updating Job Report Arrive Time failed ";
                    await ArriveTimeUpdated();
                    EvaluateCanEditArriveTime();
                }
                if (propertyName == "LeaveTime")
                {
                    userMsg = "Updating Job Report Leave Time failed ";
                    await LeaveTimeUpdated();
                }
                // Notes are always copied into the header, but they are saved only while
                // CanEditNotes is true.
                if (propertyName == "Notes")
                {
                    JrHeader.Notes = Notes;
                    if (CanEditNotes)
                    {
                        userMsg = "Updating Job Report Notes failed ";
                        await JrRepository.PersistJrNotesAsync(JrHeader);
                    }
                }
                // The header status follows Status every time, but it is saved only in edit mode.
                // Leave-time editing and send enablement depend on it.
                if (propertyName == "Status")
                {
                    JrHeader.Status = Status;
                    if (OpEditIsEnabled)
                    {
                        userMsg = "Updating Job Report Status failed ";
                        await JrRepository.PersistJrStatusAsync(JrHeader);
                    }
                    EvaluateCanEditLeaveTime();
                    EvaluateSendIsEnabled();
                }
                // Send enablement also depends on busy state, so it is re-evaluated on every
                // IsBusy change.
                if (propertyName == "IsBusy")
                {
                    EvaluateSendIsEnabled();
                }
                // Leave-time editing does not depend on edit mode, so only the arrive and mobilize
                // checks re-run.
                if (propertyName == "OpEditIsEnabled")
                {
                    EvaluateCanEditArriveTime();
                    EvaluateCanEditMobilizeTime();
                }
            }
            catch (Exception e)
            {
                userMsg = userMsg + " - processing " + propertyName + " -   " + e.Message;
                Logger.LogError(userMsg);
                await _pageDialogService.DisplayAlertAsync(propertyName, userMsg, str.Close);
                await Logger.SubmitLogEnties();
            }
        }

		/// <summary>
		/// Returns true at the first open timeslip on any entry. With no entries or no timeslips it
		/// returns false.
		/// </summary>
		private bool CheckForClockedInCrewmembers()
        {
            foreach (JrResources jrr in JrResourcesList)
            {
                foreach (var timeslip in jrr.JrServiceTimeslips)
                {
                    if (timeslip.IsActive) { return true; }
                }           
            }
            return false;
        }

        /// Mobilization Time entered actions
        private async Task MobilizeTimeUpdated()
        {
            // Without a mobilization entry nothing runs, not even the text update or the cycle
            // reset. ExecuteArrive and ArriveTimeUpdated cover that case themselves.
            if (MobilizationJrResources == null) return;

            if (MobilizeTime != TimeSpan.Zero)
            {
                // Adding the TimeSpan to today only yields a DateTime to format. The stored value
                // is built from the work date below.
                DateTime asDate = DateTime.Today.Add(MobilizeTime);
                MobilizeTimeText = DateTimeUtils.TimeTextInEN_US(asDate);
                SetMobilizing();
            }
            // A zero time still writes the work date with a zero time into LeaveFor, but it leaves
            // the text and page state unchanged.
            JrHeader.LeaveFor = DateTimeUtils.DateFromDateAndTime(JrHeader.WorkDate, MobilizeTime);
            if (OpEditIsEnabled)
            {
                SetIsBusy();
                try
                {
                    await JrRepository.PersistJrMobilizeTimeAsync(JrHeader);
                    // After a user edit, every mobilization timeslip gets its ClockIn moved to the
                    // new leave-for time and is saved in Edit mode. Edit mode leaves the on-clock
                    // records untouched.
                    if (EditMobilizeTimeCycle)
                    {
                        Logger.LogOperating(JrHeader.StopDescription + "  Adjusting Mobilization Time");
                        if (MobilizationJrResources != null)
                        {
                            Logger.LogInfo("Auto-Adjusting Mobilization Timeslips");
                            foreach (JrTimeslip ts in MobilizationJrResources.JrServiceTimeslips)
                            {
                                ts.ClockIn = DateTimeUtils.TimeFromDateTime(JrHeader.LeaveFor);
                                await PersistTimeslip(MobilizationJrResources, ts, "Adjusting CLOCK-IN - updating Mobilization TIMESLIPs", "Adjusting Mobilization Timeslips", ClockMode.Edit);
                            }
                        }
                    }
                }
                finally
                {
                    // The busy count is released even when a save throws. The exception then
                    // reaches the catch in OnPropertyChanged.
                    ClearIsBusy();
                }
            }
            EditMobilizeTimeCycle = false;
        }
        //
        /// Arrival Time entered actions - Edit Mode Save
        private async Task ArriveTimeUpdated()
        {
            // A nonzero arrive time shows its text and puts the page on-site. The arrive time
            // itself is saved only in edit mode.
            if (ArriveTime != TimeSpan.Zero)
            {
                DateTime asDate = DateTime.Today.Add(ArriveTime);
                ArriveTimeText = DateTimeUtils.TimeTextInEN_US(asDate);
                SetOnSite();
            }
            JrHeader.Arrive = DateTimeUtils.DateFromDateAndTime(JrHeader.WorkDate, ArriveTime);
            if (OpEditIsEnabled)
            {
                SetIsBusy();
                try
                {
                    await JrRepository.PersistJrArriveTimeAsync(JrHeader);
                    if (EditArriveTimeCycle)
                    {
                        Logger.LogOperating(JrHeader.StopDescription + "  Adjusting Arrive Time");
                        //
						// Ajust MOBILIZE timeslips if mobilization WO exists
                        if (MobilizationJrResources != null)
                        {
							Logger.LogInfo("Auto-Adjusting Mobilization Timeslips");
                            foreach (JrTimeslip ts in MobilizationJrResources.JrServiceTimeslips)
                            {
								// After a user edit, every mobilization timeslip's ClockOut
								// follows the new arrive time.
								ts.ClockOut = DateTimeUtils.TimeFromDateTime(JrHeader.Arrive);
                                await PersistTimeslip(MobilizationJrResources, ts, "Adjusting CLOCK-OUT - updating TIMESLIP", "Adjusting Arrive Time", ClockMode.Edit);
                            }
                        }
                        else
                        {
                            // Keep Mobilize in Arrival sync when there is no Mobile WO and the editing user has adjusted Arrive Time pre or post original mobilize
                            MobilizeTime = ArriveTime;
                            // MobilizeTimeUpdated returns at once when there is no mobilization
                            // entry, so the leave-for time is rebuilt and saved here to keep it
                            // equal to the arrive time.
                            JrHeader.LeaveFor = DateTimeUtils.DateFromDateAndTime(JrHeader.WorkDate, MobilizeTime);
                            await JrRepository.PersistJrMobilizeTimeAsync(JrHeader);                        
                        }
                        //
                        // Adust on-site Clock-ins when there is only one service (other than MOBILIZATION WO)
                        JrResources SingleOnSiteJrResources = null;
                        // The single on-site entry is the first entry, or the second when the
                        // first is mobilization. If the mobilization entry is the only entry,
                        // there is none, and no clock-ins are moved.
                        if (SingleOnsiteService)
                        {
                            SingleOnSiteJrResources = JrResourcesList[0];
                            if (SingleOnSiteJrResources == MobilizationJrResources)
                            {
                                if (JrResourcesList.Count > 1)
                                {
                                    SingleOnSiteJrResources = JrResourcesList[1];
                                }
                                else
                                {
                                    SingleOnSiteJrResources = null;
                                }
                            }
                        }
                        if (SingleOnSiteJrResources != null)
                        {
                            // Every timeslip on that one service, closed or open, gets its ClockIn
                            // moved to the new arrive time.
                            foreach (JrTimeslip ts in SingleOnSiteJrResources.JrServiceTimeslips)
                            {
								ts.ClockIn = DateTimeUtils.TimeFromDateTime(JrHeader.Arrive);
                                await PersistTimeslip(SingleOnSiteJrResources, ts, "Adjusting CLOCK-IN - updating TIMESLIP", "Adjusting Arrive Time", ClockMode.Edit);
                            }
                        }
                    }
                }
                finally
                {
                    ClearIsBusy();
                }
            }
            EditArriveTimeCycle = false;
        }
        //
        /// Leave Time entered actions -Edit Mode Save
        private async Task LeaveTimeUpdated()
        {
            // Runs for any LeaveTime change, zero included. It always marks the stop done and
            // saves the depart time, whatever the edit mode.
            DateTime asDate = DateTime.Today.Add(LeaveTime);
            LeaveTimeText = DateTimeUtils.TimeTextInEN_US(asDate);
            JrHeader.Depart = DateTimeUtils.DateFromDateAndTime(JrHeader.WorkDate, LeaveTime);
            SetDone();
            SetIsBusy();
            try
            {
                await JrRepository.PersistJrDepartTimeAsync(JrHeader);
            }
            finally
            {
                ClearIsBusy();
            }
        }
        //
        /// Color of status Text
        Color _completeColor;
        public Color CompleteColor
        {
            get { return _completeColor; }
        }
        Color _partialColor;
        public Color PartialColor
        {
            get { return _partialColor; }
        }
        Color _skippedColor;
        public Color SkippedColor
        {
            get { return _skippedColor; }
        }

        public override async void ViewIsDisappearing()
        {
            base.ViewIsDisappearing();
        }
        //
        /// Invoked when it is time to save Timeslip time data from Timeslip editor
        JrTimeslip EditingJrTimeslip { get; set; }
        /// <summary>
        /// Saves the edited timeslip under the entry that is active now, in Edit mode, then forgets
        /// it. When no edit is pending, it only clears the reference.
        /// </summary>
        private async Task PersistTimeslipEdit()
        {
            if (EditingJrTimeslip != null)
            {
                SetIsBusy();
                await PersistTimeslip(ActivceJrServiceResources, EditingJrTimeslip, "Edit Timeslip - Updating TIMESLIP", "Editing Timeslip", ClockMode.Edit);
                Logger.LogOperating(JrHeader.StopDescription + "  Timeslip Edited for " + EditingJrTimeslip.Crewmember + " performing " + EditingJrTimeslip.Task);
                ClearIsBusy();
            }
            EditingJrTimeslip = null;
        }
        //
        // Persist (insert/update/delete )a Timeslip
        private enum ClockMode { Edit, ClockIN, ClockOUT }
        /// <summary>
        /// Saves one timeslip for the given entry. ClockIN also writes the on-clock record,
        /// ClockOUT clears it, and Edit only saves. Any failure is logged, shown with the title and
        /// message given, and turned into a false result, so callers carry on after an error.
        /// </summary>
        private async Task<bool> PersistTimeslip(JrResources forJrServiceResources, JrTimeslip timeslip, string userMsg, string title, ClockMode mode)
        {
            try
            {
                await JrRepository.PersistTimeslipAsync(forJrServiceResources, timeslip);
                if (mode == ClockMode.ClockIN)
                {
                    await JrRepository.SetOnClockAsync(JrHeader.StopDescription, timeslip);
                }
                else if (mode == ClockMode.ClockOUT)
                {
                    await JrRepository.ClearOnClockAsync(timeslip);
                }
                return true;
            }
            catch (Exception e)
            {
                Logger.LogError(userMsg + e.Message);
                await _pageDialogService.DisplayAlertAsync(title, userMsg + e.Message, str.Close);
                await Logger.SubmitLogEnties();
            }
            return false;
        }
    }
}
