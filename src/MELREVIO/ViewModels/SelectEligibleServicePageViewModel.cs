/*
 * Loads the crew's eligible services and shows one row per stop, grouping by StopDescription plus
 * ContractID and filtering by search text and by whether other crews' services are included.
 * Picking a row marks it as the current stop. Add then gathers every service for that stop into
 * ListServiceSet and sets PerformServiceSelection. When AddServiceCompleteCommand receives "OK",
 * each ticked service in that set is sent to RouteStopRepository. IsBusy is set during loads, list
 * rebuilds and adds, and every command except AddServiceCompleteCommand observes it so that it is
 * disabled while work is running. Errors are collected in a Logger context named after the page
 * and shown in a single dialog.
 */
namespace MELREVIO.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Threading.Tasks;
    using MELREVIO.Models;
    using MELREVIO.Resx;
    using Prism.Commands;
    using Prism.Events;
    using Prism.Mvvm;
    using Prism.Navigation;
    using Prism.Services;
    using Prism.Unity;
    using Cyrotor.Interfaces;
    using Cyrotor.Services;
    using Cyrotor.ViewModels;
    using Xamarin.Forms;

    public class SelectEligibleServicePageViewModel : ViewModelBase
    {
        /// <summary>
        /// Holds the most recently loaded services. Every list rebuild and stop-set lookup reads
        /// it, and a successful load replaces it with a new list. It starts empty, so
        /// ShowServiceStops produces no rows before the first load.
        /// </summary>
        private List<EligibleService> _allEligibleServices = new List<EligibleService>();
        /// <summary>
        /// Created once here and then cleared and refilled by ShowServiceStops, so a binding to
        /// ServiceStops keeps seeing the same collection instance.
        /// </summary>
        private ObservableCollection<EligibleService> _serviceStops = null;
        private bool _includeAllEligibleServices = default(bool);
        private String _includedServices = null;
        private String _searchText = null;
        private String _refreshServicesText = null;
        private List<EligibleService> _listServiceSet = null;

        public SelectEligibleServicePageViewModel(
            INavigationService navigationService,
            IEventAggregator eventAggregator,
            IPageDialogService pageDialogService)
        {
            _serviceStops = new ObservableCollection<EligibleService>();
            // Matches the default of IncludeAllEligibleServices (false), so the prompt agrees with
            // the list before the flag is ever set.
            _includedServices = Resx.AppResources.MSG_SHOWING_ASSIGNED_SVC;
            _refreshServicesText = "\uF021 " + str.Refresh;
            _serviceSelectHeader = "...";
            _navigationService = navigationService;
            _eventAggregator = eventAggregator;
            _pageDialogService = pageDialogService;
            // The selection parameter is ignored when deciding whether the command can run; only
            // IsBusy matters, and ObservesProperty re-checks it on each IsBusy change.
            ServiceStopSelectedCommand = new DelegateCommand<EligibleService>(
                this.ExecuteServiceStopSelected, this.CanDoServiceStopSelected).ObservesProperty(() => IsBusy);
            // Add is enabled only when a stop is selected and nothing is busy; observing
            // SelectedServiceStop and IsBusy refreshes that state when either changes.
            AddServicesCommand = new DelegateCommand(
                this.ExecuteAddServices, this.CanAddServices).ObservesProperty(
                () => SelectedServiceStop).ObservesProperty(() => IsBusy);
            // The Add menu entry shares AddServicesCommand, so its enabled state follows
            // CanAddServices.
            CommandItemList = new List<CommandableListItem>();
            CommandItemList.Add(new CommandableListItem()
            {
                Command = AddServicesCommand,
                ItemText = "\uF067 " + str.Add
            });
            RefreshEligibleServicesCommand = new DelegateCommand(
                this.ExecuteRefreshEligibleServices, this.CanRefreshEligibleServices).ObservesProperty(() => IsBusy);
            // Has no CanExecute check, so it can always run; AddServiceComplete decides what to do
            // from the result string.
            AddServiceCompleteCommand = new DelegateCommand<String>(
                this.AddServiceComplete);
        }

        #region Inherited methods

        /// <summary>
        /// Loading must finish before the list is built; if the load fails or there is no
        /// connection, _allEligibleServices stays as it was (empty at first) and the list is
        /// built from that.
        /// </summary>
        public async override void OnNavigatedTo(NavigationParameters parameters)
        {
            // The returned count is not used here; only the replacement of _allEligibleServices
            // matters. GetAllEligibleServices clears IsBusy before ShowServiceStops sets it again.
            await GetAllEligibleServices();
            ShowServiceStops();
        }

        #endregion

        public ObservableCollection<EligibleService> ServiceStops
        {
            get
            {
                return _serviceStops;
            }
            set
            {
                SetProperty(ref _serviceStops, value);
            }
        }

        public bool IncludeAllEligibleServices
        {
            get
            {
                return _includeAllEligibleServices;
            }
            set
            {
                SetProperty(ref _includeAllEligibleServices, value);
                // This runs after SetProperty on every assignment, even an unchanged one, so
                // setting the same value still updates the prompt and rebuilds the list.
                IncludedServicesPrompt = (IncludeAllEligibleServices == true ?
                    AppResources.MSG_SHOWING_ALL_SVC : AppResources.MSG_SHOWING_ASSIGNED_SVC);
                ShowServiceStops();
            }
        }

        public String IncludedServicesPrompt
        {
            get
            {
                return _includedServices;
            }
            set
            {
                SetProperty(ref _includedServices, value);
            }
        }

        /// <summary>
        /// Returns every eligible service that shares the stop's StopDescription and ContractID, so
        /// picking any one representative yields the complete set for that stop, including services
        /// assigned to other crews.
        /// </summary>
        private List<EligibleService> LookupServiceStopSet(EligibleService serviceStop)
        {
            List<EligibleService> list = new List<EligibleService>();
            foreach (var eService in _allEligibleServices)
            {
                // Uses the same two-field key as the GroupBy in ShowServiceStops, so the result
                // equals the group that the shown row was taken from. If a refresh has replaced
                // _allEligibleServices since that row was shown, the result can be empty.
                if ( eService.StopDescription == serviceStop.StopDescription &&
                     eService.ContractID == serviceStop.ContractID)
                {
                    list.Add(eService);
                }
            }
            return list;
        }

        public String SearchText
        {
            get
            {
                return _searchText;
            }
            set
            {
                // Compared before SetProperty because afterwards the field already equals value.
                // Retyping identical text skips the rebuild, but "main" to "main " still rebuilds
                // even though the trimmed filter is the same.
                var doSearch = _searchText != value;
                SetProperty(ref _searchText, value);
                if (doSearch)
                {
                    ShowServiceStops();
                }
            }
        }

        public String RefreshServicesText
        {
            get
            {
                return _refreshServicesText;
            }
        }

        public List<CommandableListItem> CommandItemList { get; set; }

        #region ServiceStopSeleteCommand

        public DelegateCommand<EligibleService> ServiceStopSelectedCommand { get; set; }

        private bool _isStopSelected = false;

        public Boolean ShowServiceStopContext
        {
            get
            {
                return _isStopSelected;
            }
            set
            {
                SetProperty(ref _isStopSelected, value);
            }
        }

        EligibleService _selectedServiceStop = null;

        /// <summary>
        /// AddServicesCommand observes this property, so each change re-runs CanAddServices and
        /// enables or disables Add.
        /// </summary>
        EligibleService SelectedServiceStop
        {
            get
            {
                return _selectedServiceStop;
            }
            set
            {
                SetProperty(ref _selectedServiceStop, value);
            }
        }

        private void ExecuteServiceStopSelected(EligibleService service)
        {
            // Clears the previous stop's Indicator before switching, so through this path at most
            // one shown stop has Indicator set. Passing null deselects the stop and hides the
            // context.
            if (SelectedServiceStop != null)
            {
                SelectedServiceStop.Indicator = false;
            }
            SelectedServiceStop = service;
            if ( SelectedServiceStop != null)
            {
                SelectedServiceStop.Indicator = true;
                ShowServiceStopContext = true;
            }
            else
            {
                ShowServiceStopContext = false;
            }
        }

        private bool CanDoServiceStopSelected(
            EligibleService stop)
        {
            if (IsBusy == true)
            {
                return false;
            }
            return true;
        }

        #endregion

        #region AddLocalServicesCommand

        private string _serviceSelectHeader = null;

        public String ServiceSelectHeader
        {
            get
            {
                return _serviceSelectHeader;
            }
            set
            {
                SetProperty(ref _serviceSelectHeader, value);
            }
        }

        private bool _performServiceSelection = false;

        public bool PerformServiceSelection
        {
            get
            {
                return _performServiceSelection;
            }
            set
            {
                SetProperty(ref _performServiceSelection, value);
            }
        }

        public List<EligibleService> ListServiceSet
        {
            get
            {
                return _listServiceSet;
            }
            set
            {
                SetProperty(ref _listServiceSet, value);
            }
        }

        public DelegateCommand AddServicesCommand { get; set; }

        private void ExecuteAddServices()
        {
            if (SelectedServiceStop == null)
            {
                return;
            }
            // Items are the shared objects from _allEligibleServices, so the flags set here are
            // visible wherever that item is shown.
            SelectedServiceStop.Indicator = true;
            ShowServiceStopContext = false;
            List<EligibleService> listServices = LookupServiceStopSet(SelectedServiceStop);
            // Clears ticks left over from an earlier add for the same stop; without this, services
            // chosen last time would start pre-selected and could be added again.
            listServices.ForEach(service => service.IsSelected = false);
            this.ServiceSelectHeader = "Select to add for " +
                SelectedServiceStop.StopDescription;
            // Assigned before PerformServiceSelection so the set is already in place when the
            // flag's change notification is raised.
            ListServiceSet = listServices;
            PerformServiceSelection = true;
        }

        private bool CanAddServices()
        {
            if ( SelectedServiceStop == null)
            {
                return false;
            }
            return !IsBusy;
        }

        #endregion

        #region ActionSheetCommand

        public DelegateCommand<String> AddServiceCompleteCommand { get; set; }

        /// <summary>
        /// Only the exact, case-sensitive string "OK" leads to an add; any other value, including
        /// null, does nothing. The set used is whatever the last ExecuteAddServices stored.
        /// </summary>
        private async void AddServiceComplete(String result)
        {
            if ( result == "OK" )
            {
                // Get selected routes and add to route list
                await AddServiceSetToRouteStopAsync(ListServiceSet);
            }
        }

        private async System.Threading.Tasks.Task AddServiceSetToRouteStopAsync(
            List<EligibleService> listServiceSet)
        {
            // Setting IsBusy disables selection, Add and Refresh until the loop and any error
            // dialog finish.
            IsBusy = true;
            Logger.BeginContext(str.SelectEligibleServicePage);
            try
            {
                // Failures are recorded instead of thrown at once, so every ticked service is
                // attempted. For example, if three are ticked and the second is denied, the first
                // and third are still sent, and one exception is raised afterwards.
                bool errorOccurred = false;
                // If ListServiceSet is still null because no Add has run, the foreach throws
                // inside the try, and the catch below logs it and shows the dialog.
                foreach (var eService in listServiceSet)
                {
                    if (eService.IsSelected == true)
                    {
                        AddServiceResult result =
                            await RouteStopRepository.AddEligibleServiceToStopAsync(eService);
                        if (result == AddServiceResult.AddServiceOpFailed)
                        {
                            Logger.LogError(
                                "Adding Eligible Service to route Stop failed " + eService.ServiceDescription);
                            errorOccurred = true;
                        }
                        else if (result == AddServiceResult.AddServiceOpDenied)
                        {
                            Logger.LogError(
                                "Adding Eligible Service to route Stop denied - " + eService.ServiceDescription);
                            errorOccurred = true;
                        }
                    }
                }
                if (errorOccurred == true)
                {
                    // Thrown so the catch below handles it the same way as any other error; the
                    // dialog text comes from the context messages, which include the per-service
                    // errors logged above.
                    throw new Exception("One or more service could not be added...");
                }
            }
            catch (Exception errX)
            {
                Logger.LogError(errX);
                await _pageDialogService.DisplayAlertAsync(str.Probems_were_encountered,
                    Logger.FormatContextMessages(str.SelectEligibleServicePage),
                    str.Close);
            }
            // Placed after the try/catch, so the context is closed and IsBusy cleared both after a
            // clean run and after the error dialog has been shown.
            Logger.EndContext(str.SelectEligibleServicePage);
            IsBusy = false;
        }

        #endregion

        #region DownloadCommand

        public DelegateCommand RefreshEligibleServicesCommand { get; set; }

        /// <summary>
        /// Unlike GetAllEligibleServices, this first calls AcquireEligibleServicesAsync and then
        /// reads the crew's list, and it rebuilds the shown stops itself.
        /// </summary>
        private async void ExecuteRefreshEligibleServices()
        {
            Logger.LogInfo("ExecuteRefreshEligibleServices");
            IsBusy = true;
            // When offline, only the connectivity dialog is shown, no logging context is opened,
            // and the current list stays as it is.
            if (await ConCheck.AreWeConnected() == true)
            {
                Logger.BeginContext(str.SelectEligibleServicePage);
                try
                {
                    await EligibleServiceRepository.AcquireEligibleServicesAsync();
                    List<EligibleService> eServiceResult = 
                        await EligibleServiceRepository.GetCrewEligibleServicesAsync();
                    // Replaced only after both repository calls succeed; if either one throws, the
                    // previously loaded services and rows stay unchanged.
                    _allEligibleServices = eServiceResult;
                    ShowServiceStops();
                }
                catch (Exception errX)
                {
                    Logger.LogError(errX);
                    await _pageDialogService.DisplayAlertAsync(str.Probems_were_encountered,
                        Logger.FormatContextMessages(str.SelectEligibleServicePage),
                        str.Close);
                }
                Logger.EndContext(str.SelectEligibleServicePage);
            }
            else
            {
                await _pageDialogService.DisplayAlertAsync(str.Verfiy_Connectivity,
                    str.Net_Not_Active,
                    str.Close);
            }
            IsBusy = false;
        }

        private bool CanRefreshEligibleServices()
        {
            return !IsBusy;
        }

        #endregion

        /// <summary>
        /// Returns the number of loaded services. The result is 0 when offline, when the load
        /// throws, or when the crew has no services; in the first two cases _allEligibleServices
        /// keeps its earlier contents.
        /// </summary>
        private async Task<Int32> GetAllEligibleServices()
        { 
            Logger.LogInfo("GetAllEligibleServices");
            IsBusy = true;
            Int32 count = 0;
            if (await ConCheck.AreWeConnected() == true)
            {
                Logger.BeginContext(str.SelectEligibleServicePage);
                try
                {
                    List<EligibleService> eServiceResult =
                        await EligibleServiceRepository.GetCrewEligibleServicesAsync();
                    _allEligibleServices = eServiceResult;
                    count = _allEligibleServices.Count;
                }
                catch (Exception errX)
                {
                    Logger.LogError(errX);
                    await _pageDialogService.DisplayAlertAsync(str.Probems_were_encountered,
                        Logger.FormatContextMessages(str.SelectEligibleServicePage),
                        str.Close);
                }
                Logger.EndContext(str.SelectEligibleServicePage);
            }
            else
            {
                await _pageDialogService.DisplayAlertAsync(str.Verfiy_Connectivity,
                    str.Net_Not_Active,
                    str.Close);
            }
            IsBusy = false;
            return count;
        }

        /// <summary>
        /// Rebuilds ServiceStops as one representative per (StopDescription, ContractID) group,
        /// taking the first matching service in source order. For example, three services at stop A
        /// under contract 1 and one at stop A under contract 2 produce two rows. In assigned mode,
        /// services whose CrewID differs from App.AS.CrewID are removed before grouping, so the
        /// representative is the first of the crew's own services.
        /// </summary>
        private async void ShowServiceStops()
        {
            IsBusy = true;
            Logger.BeginContext(str.SelectEligibleServicePage);
            try
            { 
                String filter = SearchText;
                // A null search stays null and whitespace trims to empty, and both take the
                // unfiltered branch.
                if (filter != null)
                {
                    filter = filter.Trim();
                }
                // Cleared before filtering, so an exception inside a loop leaves only the rows
                // added before it.
                _serviceStops.Clear();
                if (String.IsNullOrEmpty(filter) == true )
                {
                    if (IncludeAllEligibleServices == true)
                    {
                        // get all services
                        foreach (var serviceGroup in _allEligibleServices.GroupBy(
                            service => new { service.StopDescription, service.ContractID}))
                        {
                            var serviceStop = serviceGroup.FirstOrDefault();
                            _serviceStops.Add(serviceStop);
                        }
                    }
                    else
                    {
                        // get assigned services
                        foreach (var serviceGroup in _allEligibleServices.Where(
                            service => service.CrewID == App.AS.CrewID).GroupBy(
                                service => new { service.StopDescription, service.ContractID }))
                        {
                            var serviceStop = serviceGroup.FirstOrDefault();
                            _serviceStops.Add(serviceStop);
                        }
                    }
                }
                else
                {
                    if (IncludeAllEligibleServices == true)
                    {
                        // get all services
                        foreach (var serviceGroup in _allEligibleServices.Where(
                            service => service.ServiceStopSearchTag.ToUpper().Contains(filter.ToUpper())).GroupBy(
                                service => new { service.StopDescription, service.ContractID }))
                        {
                            _serviceStops.Add(serviceGroup.FirstOrDefault());
                        }
                    }
                    else
                    {
                        // get assigned services
                        foreach (var serviceGroup in _allEligibleServices.Where(
                            service => service.ServiceStopSearchTag.ToUpper().Contains(filter.ToUpper()) &&
                                service.CrewID == App.AS.CrewID).GroupBy(
                                    service => new { service.StopDescription, service.ContractID }))
                        {
                            _serviceStops.Add(serviceGroup.FirstOrDefault());
                        }
                    }
                }
            }
            catch (Exception errX)
            {
                Logger.LogError(errX);
                await _pageDialogService.DisplayAlertAsync(str.Probems_were_encountered,
                    Logger.FormatContextMessages(str.SelectEligibleServicePage),
                    str.Close);
            }
            finally
            {
                // Runs on success and after the error dialog alike, so the context is always
                // closed and IsBusy is always cleared when a rebuild ends.
                Logger.EndContext(str.SelectEligibleServicePage);
                IsBusy = false;
            }
        }

        private void ResourceUpdatedEvent(String resourceName)
        {
            if (resourceName == str.EligibleServices)
            {
            }
        }

    }
}
