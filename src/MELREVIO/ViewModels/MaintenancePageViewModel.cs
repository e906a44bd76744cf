/*
 * Backs a maintenance page where each command runs one housekeeping task: a connectivity check, a
 * refresh of route stops, crew members, eligible services, employees or materials through
 * repositories, a purge of stored job reports or route stops, or opening a list page. All commands
 * share IsBusy: each can-execute returns !IsBusy and observes that property, so starting any task
 * disables every button until it ends. Refresh tasks first pass VerifyConnectivity, then call a
 * repository inside a logger context. They report success in a dialog, or show the context's
 * formatted messages on error. Purges ask for confirmation before going busy.
 */
using MELREVIO.Models;
using MELREVIO.Resx;
using Prism.Commands;
using Prism.Events;
using Prism.Navigation;
using Prism.Services;
using Cyrotor.Services;
using Cyrotor.ViewModels;
using System;
using System.Threading.Tasks;

namespace MELREVIO.ViewModels
{
    internal class MaintenancePageViewModel : ViewModelBase
    {
        public MaintenancePageViewModel(
            INavigationService navigationService
            , IEventAggregator eventAggregator
            , IPageDialogService pageDialogService)
        {
            // These service fields are not declared here, so they come from ViewModelBase and are
            // shared with its members.
            _navigationService = navigationService;
            _eventAggregator = eventAggregator;
            _pageDialogService = pageDialogService;
            // ObservesProperty makes Prism raise CanExecuteChanged whenever IsBusy changes, so
            // bound controls re-read the !IsBusy checks below. The same pairing is repeated for
            // all eleven commands.
            CheckConnectivityCommand = new DelegateCommand(DoConnectivityCheck, CanDoConnectivityCheck)
                .ObservesProperty(() => IsBusy);
            RefreshRouteStopsCommand = new DelegateCommand(ExecuteRefreshRouteStops, CanRefreshRouteStops)
                .ObservesProperty(() => IsBusy);
            RefreshCrewsMembersCommand = new DelegateCommand(DoRefreshCrewsMembers, CanRefreshCrewsMembers)
                .ObservesProperty(() => IsBusy);
            RefreshEligibleServicesCommand = new DelegateCommand(DoRefreshEligibleServices, CanRefreshEligibleServices)
                .ObservesProperty(() => IsBusy);
            RefreshCrewEligibleEmployeesCommand = new DelegateCommand(DoRefreshCrewEligibleEmployees, CanRefreshCrewEligibleEmployees)
                .ObservesProperty(() => IsBusy);
            RefreshCrewEligibleMaterialsCommand = new DelegateCommand(DoRefreshCrewEligibleMaterials, CanRefreshCrewEligibleMaterials)
                .ObservesProperty(() => IsBusy);
            ShowAllJobReportsCommand = new DelegateCommand(DoShowAllJobReports, CanShowAllJobReports)
                .ObservesProperty(() => IsBusy);
            ClearJobReportsCommand = new DelegateCommand(DoClearJobReports, CanClearJobReports)
                .ObservesProperty(() => IsBusy);
            ShowRouteStopsCommand = new DelegateCommand(DoShowRouteStops, CanShowRouteStops)
                .ObservesProperty(() => IsBusy);
            ClearRouteStopsCommand = new DelegateCommand(DoClearRouteStops, CanClearRouteStops)
                .ObservesProperty(() => IsBusy);
            ClearDatabaseCommand = new DelegateCommand(DoClearDatabase, CanClearDatabase)
                .ObservesProperty(() => IsBusy);
        }

        #region Properties
        public DelegateCommand CheckConnectivityCommand { get; set; }
        public DelegateCommand RefreshRouteStopsCommand { get; set; }
        public DelegateCommand RefreshCrewsMembersCommand { get; set; }
        public DelegateCommand RefreshEligibleServicesCommand { get; set; }
        public DelegateCommand RefreshCrewEligibleEmployeesCommand { get; set; }
        public DelegateCommand RefreshCrewEligibleMaterialsCommand { get; set; }
        public DelegateCommand ShowAllJobReportsCommand { get; set; }
        public DelegateCommand ClearJobReportsCommand { get; set; }
        public DelegateCommand ShowRouteStopsCommand { get; set; }
        public DelegateCommand ClearRouteStopsCommand { get; set; }
        public DelegateCommand ClearDatabaseCommand { get; set; }
        #endregion

        /// <summary>
        /// Nothing is loaded on arrival; every action on this page starts from a command.
        /// </summary>
        public override void OnNavigatedTo(NavigationParameters parameters)
        {

        }

        #region Private

        /// <summary>
        /// Runs the full check for the current crew and returns its result. With msgOnFailOnly
        /// true, the default used by the refresh commands, a passing check gives !true || !true,
        /// which is false, so no dialog appears and only failures are shown. The connectivity
        /// command passes false, so its message is always shown, with the API in use appended after
        /// a blank line.
        /// </summary>
        private async Task<bool> VerifyConnectivity(bool msgOnFailOnly = true)
        {
            // Sets IsBusy itself and puts back what it found, so callers that set IsBusy first
            // stay busy until their own work finishes.
            bool wasBusy = IsBusy;
            IsBusy = true;

            var info = new ConCheck();
            info = await ConCheck.DoFullConnectivityCheckAsync(App.AS.CrewID,"");

            // Restored before the alert, so when the caller was idle the commands are enabled
            // again while the result dialog is still open.
            IsBusy = wasBusy;

            if (!info.result || !msgOnFailOnly)
            {
                string api = "\r\n\r\nUsing " + App.AS.API;
                await _pageDialogService.DisplayAlertAsync(AppResources.VERIFY_CONNECTIVITY, info.msg + api, AppResources.CLOSE);
            }
            return info.result;
        }
        #endregion

        #region Commands

        /// <summary>
        /// Passing false shows the outcome even when the check succeeds, since this command exists
        /// only to report it.
        /// </summary>
        private async void DoConnectivityCheck()
        {
            await VerifyConnectivity(false);
        }

        private bool CanDoConnectivityCheck()
        {
            return !IsBusy;
        }

        private async void ExecuteRefreshRouteStops()
        {
            // Set before the connectivity check so a second tap cannot start another refresh while
            // the check runs.
            IsBusy = true;

            // Opens a logging context named after the page. The error dialog below formats that
            // context's messages while it is still open, and EndContext closes it only afterwards.
            Logger.BeginContext(str.MaintenancePage);

            // VerifyConnectivity leaves IsBusy set, so commands stay disabled during the refresh
            // below.
            if (await VerifyConnectivity())
            {
                // An exception from the refresh or from the success alert is logged and shown in a
                // dialog rather than leaving this async void handler. When connectivity fails,
                // this block is skipped and only VerifyConnectivity's own alert appears.
                try
                {
                    await RouteStopRepository.RefreshScheduledStopsAsync(App.AS.CrewID);
                    await _pageDialogService.DisplayAlertAsync
                        (AppResources.REFRESH_TODAYS_ROUTE_STOPS, AppResources.COMPLETED, AppResources.CLOSE);
                }
                catch (Exception e)
                {
                    Logger.LogError(e);
                    await _pageDialogService.DisplayAlertAsync(
                        str.Probems_were_encountered
                        , Cyrotor.Services.Logger.FormatContextMessages(str.MaintenancePage)
                        , str.Close);
                }
            }
            Logger.EndContext(str.MaintenancePage);

            // Reached after success, after a caught error and after a failed connectivity check,
            // so commands are re-enabled in each of those cases.
            IsBusy = false;
        }

        private bool CanRefreshRouteStops()
        {
            return !IsBusy;
        }

        /// <summary>
        /// Follows the same sequence as the route-stop refresh: go busy, open context, check
        /// connectivity, refresh for App.AS.CrewID, show a dialog, then go idle.
        /// </summary>
        private async void DoRefreshCrewsMembers()
        {
            IsBusy = true;

            Logger.BeginContext(str.MaintenancePage);

            if (await VerifyConnectivity())
            {
                try
                {
                    await CrewRepository.RefreshStandardCrewAsync(App.AS.CrewID);
                    await _pageDialogService.DisplayAlertAsync(AppResources.REFRESH_STD_CREWMEMBERS, AppResources.COMPLETED, AppResources.CLOSE);
                }
                catch (Exception e)
                {
                    Logger.LogError(e);
                    await _pageDialogService.DisplayAlertAsync(
                        str.Probems_were_encountered
                        , Cyrotor.Services.Logger.FormatContextMessages(str.MaintenancePage)
                        , str.Close);
                }
            }
            Logger.EndContext(str.MaintenancePage);

            IsBusy = false;
        }

        private bool CanRefreshCrewsMembers()
        {
            return !IsBusy;
        }

        /// <summary>
        /// Same sequence, but the repository call takes no crew ID.
        /// </summary>
        private async void DoRefreshEligibleServices()
        {
            IsBusy = true;

            Logger.BeginContext(str.MaintenancePage);

            if (await VerifyConnectivity())
            {
                try
                {
                    await EligibleServiceRepository.AcquireEligibleServicesAsync();
                    await _pageDialogService.DisplayAlertAsync(AppResources.REFRESH_ELIGIBLE_STOPS_AND_SERVICES, AppResources.COMPLETED, AppResources.CLOSE);
                }
                catch (Exception e)
                {
                    Logger.LogError(e);
                    await _pageDialogService.DisplayAlertAsync(
                        str.Probems_were_encountered
                        , Cyrotor.Services.Logger.FormatContextMessages(str.MaintenancePage)
                        , str.Close);
                }
            }
            Logger.EndContext(str.MaintenancePage);

            IsBusy = false;
        }

        private bool CanRefreshEligibleServices()
        {
            return !IsBusy;
        }

        /// <summary>
        /// Same sequence, refreshing the eligible employees for App.AS.CrewID.
        /// </summary>
        private async void DoRefreshCrewEligibleEmployees()
        {
            IsBusy = true;

            Logger.BeginContext(str.MaintenancePage);

            if (await VerifyConnectivity())
            {
                try
                {
                    await CrewRepository.RefreshEligibleEmployeesAsync(App.AS.CrewID);
                    await _pageDialogService.DisplayAlertAsync(AppResources.REFRESH_CREW_ELIGIBLE_EMPLOYEES, AppResources.COMPLETED, AppResources.CLOSE);
                }
                catch (Exception e)
                {
                    Logger.LogError(e);
                    await _pageDialogService.DisplayAlertAsync(
                        str.Probems_were_encountered
                        , Cyrotor.Services.Logger.FormatContextMessages(str.MaintenancePage)
                        , str.Close);
                }
            }
            Logger.EndContext(str.MaintenancePage);

            IsBusy = false;
        }

        private bool CanRefreshCrewEligibleEmployees()
        {
            return !IsBusy;
        }

        /// <summary>
        /// Replaces the stored crew-eligible materials with the server's list; an empty list keeps them.
        /// </summary>
        private async void DoRefreshCrewEligibleMaterials()
        {
            IsBusy = true;

            Logger.BeginContext(str.MaintenancePage);
            if (await VerifyConnectivity())
            {
                try
                {
                    // Like the eligible-services refresh, this call takes no crew ID.
                    await MaterialRepository.AquireEligibleMaterialsAsync();
                    await _pageDialogService.DisplayAlertAsync(AppResources.REFRESH_CREW_ELIGIBLE_MATERIALS, AppResources.COMPLETED, AppResources.CLOSE);
                }
                catch (Exception e)
                {
                    Logger.LogError(e);
                    await _pageDialogService.DisplayAlertAsync(
                        str.Probems_were_encountered
                        , Cyrotor.Services.Logger.FormatContextMessages(str.MaintenancePage)
                        , str.Close);
                }
            }
            Logger.EndContext(str.MaintenancePage);

            IsBusy = false;
        }

        private bool CanRefreshCrewEligibleMaterials()
        {
            return !IsBusy;
        }

        /// <summary>
        /// Pushes the stop service list page with empty parameters. The last two NavigateAsync
        /// arguments request non-modal, animated navigation. IsBusy clears only once the awaited
        /// navigation completes.
        /// </summary>
        private async void DoShowRouteStops()
        {
            IsBusy = true;

            var navParams = new NavigationParameters();
            await _navigationService.NavigateAsync(str.StopServiceListPage, navParams, false, true);

            IsBusy = false;
        }
        private bool CanShowRouteStops()
        {
            return !IsBusy;
        }


        /// <summary>
        /// The navigation task is awaited, so the command cannot fire again while navigation is
        /// still running.
        /// </summary>
        private async void DoShowAllJobReports()
        {
            IsBusy = true;

            var navParams = new NavigationParameters();
            // Uses the same arguments as the route-stop page: empty parameters, non-modal,
            // animated.
            await _navigationService.NavigateAsync(str.JrPxListPage, navParams, false, true);

            IsBusy = false;
        }

        private bool CanShowAllJobReports()
        {
            return !IsBusy;
        }

        /// <summary>
        /// Confirmation comes before going busy, so cancelling returns with IsBusy and the logger
        /// untouched. Unlike the refreshes, this does not check connectivity first and shows a
        /// dialog only on error, not on success.
        /// </summary>
        private async void DoClearJobReports()
        {
            if (!await _pageDialogService.DisplayAlertAsync(str.Cleanup, str.Clear_Job_Reports, AppResources.OK, AppResources.CANCEL))
            {
                return;
            }
            IsBusy = true;

            Cyrotor.Services.Logger.BeginContext(str.MaintenancePage);
            {
                try
                {
                    await JrRepository.PurgeExpiredJrAsync();
                }
                catch (Exception e)
                {
                    Logger.LogError(e);
                    await _pageDialogService.DisplayAlertAsync(
                        str.Probems_were_encountered
                        , Cyrotor.Services.Logger.FormatContextMessages(str.MaintenancePage)
                        , str.Close);
                }
            }
            Cyrotor.Services.Logger.EndContext(str.MaintenancePage);

            IsBusy = false;
        }

        private bool CanClearJobReports()
        {
            return !IsBusy;
        }

        /// <summary>
        /// Same confirm-then-purge sequence as clearing job reports, applied to stored route stops,
        /// with no connectivity check and no success dialog.
        /// </summary>
        private async void DoClearRouteStops()
        {
            if (!await _pageDialogService.DisplayAlertAsync(str.Cleanup, str.Clear_RouteStops_Services, AppResources.OK, AppResources.CANCEL))
            {
                return;
            }

            IsBusy = true;

            Cyrotor.Services.Logger.BeginContext(str.MaintenancePage);
            try
            {
                await RouteStopRepository.PurgeExpiredStopsAsync();
            }
            catch (Exception e)
            {
                Logger.LogError(e);
                await _pageDialogService.DisplayAlertAsync(
                    str.Probems_were_encountered
                    , Cyrotor.Services.Logger.FormatContextMessages(str.MaintenancePage)
                    , str.Close);
            }
            Cyrotor.Services.Logger.EndContext(str.MaintenancePage);

            IsBusy = false;
        }

        private bool CanClearRouteStops()
        {
            return !IsBusy;
        }

        private void DoClearDatabase()
        {
            IsBusy = true;

            Cyrotor.Services.Logger.BeginContext(str.MaintenancePage);
            Cyrotor.Services.Logger.EndContext(str.MaintenancePage);

            IsBusy = false;
        }

        private bool CanClearDatabase()
        {
            return !IsBusy;
        }

        #endregion //Commands
    }
}
