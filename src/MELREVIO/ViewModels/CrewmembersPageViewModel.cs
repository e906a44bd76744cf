/*
 * Prism view model for a crew page. It shows the active crew's members and assigned equipment, and
 * lets the user reload the crew from the server, add eligible employees, switch a member between
 * absent and standard, and remove added members. Repository calls fill ActiveCrew, and
 * SetCrewmembers then copies ActiveCrew's members and equipment into the bound collections. The
 * commands share IsBusy and SelectedCrewmember, and DelegateCommand re-checks CanExecute whenever
 * an observed property changes. Most operations wrap their repository work in a Logger context and
 * show that context's collected messages in a dialog if an exception occurs.
 */
using MELREVIO.Models;
using MELREVIO.Resx;
using Prism.Commands;
using Prism.Events;
using Prism.Navigation;
using Prism.Services;
using Cyrotor.Interfaces;
using Cyrotor.Services;
using Cyrotor.ViewModels;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace MELREVIO.ViewModels
{
    public class CrewmembersPageViewModel : ViewModelBase
    {        
        private ObservableCollection<Crewmember> _crewMemberList;
        private ObservableCollection<Equipment> _crewEquipmentList;
        /// <summary>
        /// Copied once from App.AS in the constructor. Later changes to the app setting do not
        /// reach this property.
        /// </summary>
        private bool _EquipmentTrackingEnabled;
        private string _updateResultMsg;

        public ObservableCollection<Crewmember> CrewMemberList
        {
            get { return _crewMemberList; }
            set { SetProperty(ref _crewMemberList, value); }
        }

        public ObservableCollection<Equipment> CrewEquipmentList
        {
            get { return _crewEquipmentList; }
            set { SetProperty(ref _crewEquipmentList, value); }
        }

        public bool EquipmentTrackingEnabled
        {
            get { return _EquipmentTrackingEnabled; }
            set { SetProperty(ref _EquipmentTrackingEnabled, value); }
        }

        public string UpdateResultMsg
        {
            get { return _updateResultMsg; }
            set { SetProperty(ref _updateResultMsg, value); }
        }

        /// <summary>
        /// Filled in the constructor with two entries that pair glyph-prefixed text with the status
        /// and remove commands. It is a plain List, so the view is not told of later changes.
        /// </summary>
        public List<CommandableListItem> CommandItemList { get; set; }

        public CrewmembersPageViewModel(INavigationService navigationService, IEventAggregator eventAggregator, IPageDialogService pageDialogService)
        {
            _crewMemberList = new ObservableCollection<Crewmember>();
            _crewEquipmentList = new ObservableCollection<Equipment>();
            _navigationService = navigationService;
            _pageDialogService = pageDialogService;
            _eventAggregator = eventAggregator;

            // Observing IsBusy makes Prism re-query CanRefreshCrewmembers on every busy change, so
            // the command is disabled while any operation runs.
            RefreshCrewmembersCommand = new DelegateCommand(ExecuteRefreshCrewmembersCommand,
                CanRefreshCrewmembers).ObservesProperty(() => IsBusy);

            CrewmemberSelectedCommand = new DelegateCommand<Crewmember>(ExecuteCrewmemberSelected, CanDoCrewmemberSelected).ObservesProperty(() => IsBusy);

            // These two commands also observe the SelectedCrewmember reference, because their
            // CanExecute depends on there being a selection and on that member's status.
            RemoveCrewmemberCommand = new DelegateCommand(ExcuteRemoveCrewmemberCommand, CanRemoveCrewmember)
                .ObservesProperty(() => this.SelectedCrewmember)
                .ObservesProperty(() => IsBusy);


            SetCrewmemberStatusCommand = new DelegateCommand(ExecuteSetCrewmemberStatusCommand, CanSetCrewmemberStatus)
                .ObservesProperty(() => this.SelectedCrewmember)
                .ObservesProperty(() => IsBusy);

            AddCrewmembersCommand = new DelegateCommand(ExecuteAddCrewmembersCommand,
                CanAddCrewmembers).ObservesProperty(() => IsBusy);

            // Has no CanExecute delegate, so it stays enabled while IsBusy is true.
            EmployeeSelectedCommand = new DelegateCommand<Employee>(ExecuteEmployeeSelected);

            CommandItemList = new List<CommandableListItem>();
            // The item text is a leading glyph character followed by the localized label, read
            // once when the view model is built.
            CommandItemList.Add(new CommandableListItem() { Command = this.SetCrewmemberStatusCommand, ItemText = $"\uF00C {str.Set_Status}" });
            CommandItemList.Add(new CommandableListItem() { Command = this.RemoveCrewmemberCommand, ItemText = $"\uF00D {str.Remove}" });
            this.EquipmentTrackingEnabled = App.AS.EquipmentTrackingEnabled;
        }

        /// <summary>
        /// As async void, this returns to its caller at the first await, and the steps below finish
        /// later. The server refresh runs only when the local load leaves the member list null or
        /// empty.
        /// </summary>
        public async override void ViewIsAppearing(string page = "")
        {
            base.ViewIsAppearing(page);

            // Try local storage first. A failure is reported but does not stop the page, because
            // the server refresh below still runs while the list is empty. Members already in
            // memory (the day's adjustment at login) still get the crew's equipment.
            if (ActiveCrew.Members == null || ActiveCrew.Members.Count == 0 || ActiveCrew.AssignedEquipment.Count == 0)
            {
                try
                {
                    await CrewRepository.GetDesignatedCrewmembersAsync();
                    await CrewRepository.GetActiveCrewEquipmentAsync();
                } catch (System.Exception ex)
                {
                    Logger.LogError(ex);
                    await _pageDialogService.DisplayAlertAsync(str.Probems_were_encountered, $"Retrieving crewmembers from local storage: {ex.Message}", str.Close);
                }
            }

            if (ActiveCrew.Members == null || ActiveCrew.Members.Count == 0)
            {
                // RefreshActiveCrew already calls SetCrewmembers on success, so the call below
                // fills the collections a second time in that case.
                await RefreshActiveCrew();
            }

            SetCrewmembers(false);
        }

        /// <summary>
        /// With useForce true, a new collection replaces CrewMemberList and one PropertyChanged
        /// event rebinds the whole list. With false, the existing instance is cleared and refilled,
        /// raising collection-change events instead. Either way, the equipment list is cleared and
        /// refilled, and the status text is taken from the repository.
        /// </summary>
        private void SetCrewmembers(bool useForce = false)
        {
            if(useForce == true)
            {
                var cml = new ObservableCollection<Crewmember>();
                foreach(var cm in ActiveCrew.Members)
                {
                    cml.Add(cm);
                }
                CrewMemberList = cml;
            }  
            else
            {
                CrewMemberList.Clear();
                foreach (var cm in ActiveCrew.Members)
                {
                    CrewMemberList.Add(cm);
                }
            }

            CrewEquipmentList.Clear();
            foreach (var e in ActiveCrew.AssignedEquipment)
            {
                CrewEquipmentList.Add(e);
            }
            UpdateResultMsg = CrewRepository.CrewMembershipStatus;
        }

        #region RefreshCrewmembersCommand ...................................

        public DelegateCommand RefreshCrewmembersCommand { get; set; }

        /// <summary>
        /// The label is built once, when the field is initialized, from the resource string in
        /// effect at that moment.
        /// </summary>
        private string _refreshCrewText = $"\uF021 {str.Refresh}";
        public string RefreshCrewText
        {
            get { return _refreshCrewText; }
        }

        /// <summary>
        /// Cancelling the confirmation changes nothing. Otherwise the crew is reloaded and then
        /// eligible employees are refreshed under their own logger context. IsBusy is set only
        /// during the first step.
        /// </summary>
        private async void ExecuteRefreshCrewmembersCommand()
        {
            Logger.LogInfo("ExecuteRefreshCrewmembersCommand");

            var confirm = await this._pageDialogService.DisplayAlertAsync(AppResources.REFRESH_STD_CREWMEMBERS,
                AppResources.MSG_REFRESH_STD_CREWMEMBERS, AppResources.OK, AppResources.CANCEL);
            if (!confirm)
                return;

            // RefreshActiveCrew catches its own exceptions, so a failed crew reload does not
            // prevent the employee refresh below.
            await RefreshActiveCrew();

            Logger.BeginContext(str.CrewmembersPage);
            try
            {
                await CrewRepository.RefreshEligibleEmployeesAsync(App.AS.CrewID);
            } catch(System.Exception ex)
            {
                Logger.LogError(ex);
                await _pageDialogService.DisplayAlertAsync(str.Probems_were_encountered, Logger.FormatContextMessages(str.CrewmembersPage), str.Close);
            }
            Logger.EndContext(str.CrewmembersPage);
        }

        /// <summary>
        /// Sets IsBusy for its whole run and clears it after the catch, so a failure also releases
        /// the busy state. Errors are reported here and never reach the caller.
        /// </summary>
        private async Task RefreshActiveCrew()
        {
            Logger.LogInfo("RefreshActiveCrew");

            this.IsBusy = true;
            Logger.BeginContext(str.CrewmembersPage);
            try
            {
                await CrewRepository.RefreshStandardCrewAsync(App.AS.CrewID);
                SetCrewmembers(false);
            } catch(System.Exception ex)
            {
                Logger.LogError(ex);
                await _pageDialogService.DisplayAlertAsync(str.Probems_were_encountered, Logger.FormatContextMessages(str.CrewmembersPage), str.Close);
            }
            Logger.EndContext(str.CrewmembersPage);
            this.IsBusy = false;
        }

        /// <summary>
        /// Requires a positive CrewID. With CrewID 0, or while busy, the refresh command is
        /// disabled.
        /// </summary>
        private bool CanRefreshCrewmembers()
        {
            return !IsBusy && App.AS.CrewID > 0;
        }

        #endregion REFRESHCrewmembersCommands ..................................

        #region Add Crewmember 

        public DelegateCommand AddCrewmembersCommand { get; set; }
        
        private string _addCrewmemberText = $"\uF067 {str.Add}";

        public string AddCrewmemberText
        {
            get { return _addCrewmemberText; }
        }

        /// <summary>
        /// Loads the crew's eligible employees into a new collection. ShowEligibleEmployees is true
        /// only when at least one employee comes back. For example, 0 employees keeps the list
        /// hidden. If the call throws, both properties keep their previous values.
        /// </summary>
        private async void ExecuteAddCrewmembersCommand()
        {
            this.IsBusy = true;
            Logger.BeginContext(str.CrewmembersPage);
            try
            {
                List<Employee> employees = await CrewRepository.GetCrewEligibleEmployeesAsync(App.AS.CrewID);
                EmployeesList = new ObservableCollection<Employee>(employees);
                ShowEligibleEmployees = EmployeesList.Count > 0 ? true : false;
            } catch(System.Exception ex)
            {
                Logger.LogError(ex);
                await _pageDialogService.DisplayAlertAsync(str.Probems_were_encountered, Logger.FormatContextMessages(str.CrewmembersPage), str.Close);
            }

            this.IsBusy = false;        
            Logger.EndContext(str.CrewmembersPage);
        }

        private bool CanAddCrewmembers()
        {
            return !IsBusy && App.AS.CrewID > 0;
        }

        #endregion Add Crewmember

        #region Add Employee To Crew 

        public DelegateCommand<Employee> EmployeeSelectedCommand { get; set; }
        /// <summary>
        /// A literal string, not a resource lookup.
        /// </summary>
        public string EmployeesHeader { get { return "Employees"; } }

        private bool _showEligibleEmployees;

        public bool ShowEligibleEmployees
        {
            get { return _showEligibleEmployees; }
            set { SetProperty(ref _showEligibleEmployees, value); }
        }
        private ObservableCollection<Employee> _employeesList;
        public ObservableCollection<Employee> EmployeesList
        {
            get { return _employeesList; }
            set { SetProperty(ref _employeesList, value); }
        }

        /// <summary>
        /// Inserts the employee's EmployeeTag into the confirmation text. On success, the returned
        /// crewmember is appended directly to CrewMemberList instead of going through
        /// SetCrewmembers, so the equipment list is not reloaded. A null result adds nothing, but
        /// the status message is still updated.
        /// </summary>
        private async void ExecuteEmployeeSelected(Employee employee)
        {
            var msg = string.Format(AppResources.MSG_LIKE_TO_ADD_EMPLOYEE_TO_CREW, employee.EmployeeTag);
            var confirm = await this._pageDialogService.DisplayAlertAsync(AppResources.MSG_ADD_EMPLOYEE_TO_CREW,
                msg, AppResources.OK, AppResources.CANCEL);
            if (!confirm)
                return;

            this.IsBusy = true;
            Logger.BeginContext(str.CrewmembersPage);

            try
            {
                Crewmember cm = await CrewRepository.AddEmployeeToCrewAsync(employee);
                if (null != cm)
                    this.CrewMemberList.Add(cm);
                UpdateResultMsg = CrewRepository.CrewMembershipStatus;
            } catch(System.Exception ex)
            {
                Logger.LogError(ex);
                await _pageDialogService.DisplayAlertAsync(str.Probems_were_encountered, Logger.FormatContextMessages(str.CrewmembersPage), str.Close);
            }

            this.IsBusy = false;
            Logger.EndContext(str.CrewmembersPage);
        }

        #endregion Add Employee To Crew

        #region CrewmemberSelectedCommand ...................................

        public DelegateCommand<Crewmember> CrewmemberSelectedCommand { get; set; }

        /// <summary>
        /// Clears IsSelected on the previous member before selecting the new one, so at most one
        /// member is flagged. A null argument clears the selection and hides the context menu.
        /// </summary>
        private void ExecuteCrewmemberSelected(Crewmember crewmember)
        {

            if (null != SelectedCrewmember)
                SelectedCrewmember.IsSelected = false;

            SelectedCrewmember = crewmember;

            if (null != SelectedCrewmember)
            {
                SelectedCrewmember.IsSelected = true;
                this.ShowCrewmemberContextMenu = true;
            } else
            {
                this.ShowCrewmemberContextMenu = false;
            }
        }

        /// <summary>
        /// Always true. Observing IsBusy therefore has no effect on this command's enabled state.
        /// </summary>
        private bool CanDoCrewmemberSelected(Crewmember crewmember)
        {
            return true;
        }

        #endregion CrewmemberSelectedCommand

        #region ShowCrewmemberContextMenu ...................................

        /// <summary>
        /// When this is set to false, the OnPropertyChanged override clears the member's IsSelected
        /// flag but keeps SelectedCrewmember, so the status and remove commands can still act on
        /// it.
        /// </summary>
        public bool ShowCrewmemberContextMenu {
            get { return _showCrewmemberContextMenu; }
            set { SetProperty(ref _showCrewmemberContextMenu, value); }
        }

        private bool _showCrewmemberContextMenu;
        private Crewmember _selectedCrewmember;

        /// <summary>
        /// Private, so only the observing commands use its change notifications, not the view.
        /// </summary>
        private Crewmember SelectedCrewmember
        {
            get { return _selectedCrewmember; }
            set { SetProperty(ref _selectedCrewmember, value); }
        }

        /// <summary>
        /// Matches the property by its literal name. Renaming ShowCrewmemberContextMenu without
        /// updating this string would stop the deselection.
        /// </summary>
        protected override void OnPropertyChanged(PropertyChangedEventArgs args)
        {
            base.OnPropertyChanged(args);
            if (args.PropertyName == "ShowCrewmemberContextMenu")
            {
                if (!this.ShowCrewmemberContextMenu && null != _selectedCrewmember)
                    _selectedCrewmember.IsSelected = false;
            }
        }

        #endregion ShowCrewmemberContextMenu

        #region SetCrewmemberStatusCommand ...................................

        public DelegateCommand SetCrewmemberStatusCommand { get; set; }

        private async void ExecuteSetCrewmemberStatusCommand()
        {
            // Only absent and standard swap with each other. Any other status, such as addition,
            // is left unchanged, and CanSetCrewmemberStatus keeps additions from reaching here.
            // A failed update puts the status back.
            var status = SelectedCrewmember.Status;
            if (SelectedCrewmember.Status == CmStatus.absent)
            {
                SelectedCrewmember.Status = CmStatus.standard;
            } else if (SelectedCrewmember.Status == CmStatus.standard)
            {
                SelectedCrewmember.Status = CmStatus.absent;
            }

            // The status is changed before the repository call so that the update sends the new
            // value. SetCrewmembers(true) then rebinds the whole list so the changed member is
            // redrawn.
            this.IsBusy = true;
            Logger.BeginContext(str.CrewmembersPage);
            Logger.LogInfo("ExecuteSetCrewmemberStatusCommand");
            try
            {
                await CrewRepository.UpdateDesignatedCrewmemberAsync(SelectedCrewmember);
                SetCrewmembers(true);
            } catch(System.Exception ex)
            {
                // Restores the status saved before the toggle, so the in-memory member matches
                // what was last stored.
                SelectedCrewmember.Status = status;
                Logger.LogError(ex);
                await _pageDialogService.DisplayAlertAsync(str.Probems_were_encountered, Logger.FormatContextMessages(str.CrewmembersPage), str.Close);
            }
            Logger.EndContext(str.CrewmembersPage);
            this.IsBusy = false;
        }

        /// <summary>
        /// Returns false with no selection. Otherwise it allows any non-addition status while not
        /// busy. For example, a standard member enables the command, while an added member does
        /// not.
        /// </summary>
        private bool CanSetCrewmemberStatus()
        {
            if (null == SelectedCrewmember)
                return false;
            return !IsBusy && SelectedCrewmember.Status != CmStatus.addition;
        }

        #endregion SetCrewmemberStatusCommand

        #region RemoveCrewmemberCommand ...................................

        public DelegateCommand RemoveCrewmemberCommand { get; set; }

        private async void ExcuteRemoveCrewmemberCommand()
        {
            this.IsBusy = true;
            Logger.BeginContext(str.CrewmembersPage);
            Logger.LogInfo("ExcuteRemoveCrewmemberCommand");
            try
            {
                // After removal, SetCrewmembers refills the existing collections in place rather
                // than replacing them.
                await CrewRepository.RemoveDesignatedCrewmemberAsync(SelectedCrewmember);
                SetCrewmembers();
            } catch(System.Exception ex)
            {
                Logger.LogError(ex);
                await _pageDialogService.DisplayAlertAsync(str.Probems_were_encountered, Logger.FormatContextMessages(str.CrewmembersPage), str.Close);
            }
            Logger.EndContext(str.CrewmembersPage);
            this.IsBusy = false;
        }

        /// <summary>
        /// This is the exact complement of CanSetCrewmemberStatus. When a member is selected and
        /// nothing is busy, exactly one of the two commands is enabled: remove for additions, and
        /// set status for the others.
        /// </summary>
        private bool CanRemoveCrewmember()
        {
            if (null == SelectedCrewmember)
                return false;
            return !IsBusy && SelectedCrewmember.Status == CmStatus.addition;
        }

        #endregion RemoveCrewmemberCommand

    }
}
