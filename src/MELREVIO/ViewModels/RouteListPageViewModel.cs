/*
 * Drives the route list page. It shows the shared global stop list, loads today's stops whenever
 * the view appears, and offers refresh, add and a per-stop context menu. Tapping a stop makes it
 * SelectedRouteStop, which enables the six menu commands, and each of them acts on that stop.
 * Every repository call sets IsBusy, opens a logger context for the page, and on any exception
 * logs it and shows the context's messages in an alert. All commands observe IsBusy, so none can
 * start while one is running.
 */
using MELREVIO.Models;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;
using Cyrotor.Interfaces;
using Cyrotor.Services;
using Cyrotor.ViewModels;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace MELREVIO.ViewModels
{
    public class RouteListPageViewModel : ViewModelBase
    {
        private bool _isStopSelected;
        private RouteStop _selectedRouteStop;
        // Set until the first appearance, so coming back from an empty route build does not go there again.
        private bool _arriving = true;

        /// <summary>
        /// The global list itself, so every change the repository makes shows at once.
        /// </summary>
        public ObservableCollection<RouteStop> RouteStopList
        {
            get { return GlobalRSL.Instance.RouteStopList; }
        }

        /// <summary>
        /// Built once in the constructor; each entry pairs a command with its menu text.
        /// </summary>
        public List<CommandableListItem> CommandItemList { get; set; }

        public RouteListPageViewModel(INavigationService navigationService, IPageDialogService pageDialogService)
        {
            _navigationService = navigationService;
            _pageDialogService = pageDialogService;

            // Add shares CanRefreshStops, so it also needs an idle page and a crew ID above zero;
            // ObservesProperty re-queries CanExecute whenever IsBusy changes.
            RefreshStopsCommand = new DelegateCommand(ExecuteRefreshStops, CanRefreshStops).ObservesProperty(() => IsBusy);
            AddStopCommand = new DelegateCommand(ExecuteAddStop, CanRefreshStops).ObservesProperty(() => IsBusy);
            // Selection is blocked while busy, so the selected stop cannot change under a running
            // command.
            RouteStopSelectedCommand = new DelegateCommand<RouteStop>(ExecuteRouteStopSelected, (rs) => !IsBusy).ObservesProperty(() => IsBusy);

            // NewStopCommand gives every menu command the same rule: enabled only when the page is
            // idle and a stop is selected.
            TimeEntryCommand = NewStopCommand(() => NavigateWithStop(str.TimeclockPage));
            ShowStopCommand = NewStopCommand(() => NavigateWithStop(str.RouteStopPage));
            PhotoCommand = NewStopCommand(() => NavigateWithStop(str.SelectPhotoPage));
            ReturnVisitCommand = NewStopCommand(ExecuteReturnVisit);
            SkipStopCommand = NewStopCommand(ExecuteSkipStop);
            RemoveStopCommand = NewStopCommand(ExecuteRemoveStop);

            // The order here is the order of the context menu.
            CommandItemList = new List<CommandableListItem>();
            // Each ItemText places a fixed character before the localized label.
            CommandItemList.Add(new CommandableListItem() { Command = TimeEntryCommand, ItemText = $"\uF017 {str.Time_Entry}" });
            CommandItemList.Add(new CommandableListItem() { Command = ShowStopCommand, ItemText = $"\uF05A {str.Stop}" });
            CommandItemList.Add(new CommandableListItem() { Command = PhotoCommand, ItemText = $"\uF030 {str.Photo}" });
            CommandItemList.Add(new CommandableListItem() { Command = ReturnVisitCommand, ItemText = $"\uF01E {str.Return_Visit}" });
            CommandItemList.Add(new CommandableListItem() { Command = SkipStopCommand, ItemText = $"\uF04E {str.Skip}" });
            CommandItemList.Add(new CommandableListItem() { Command = RemoveStopCommand, ItemText = $"\uF00D {str.Remove}" });
        }

        /// <summary>
        /// Loads today's stops; then, on the first appearance only, goes to route building if the
        /// app setting asks for it and the list is still empty.
        /// </summary>
        public async override void ViewIsAppearing(string page = "")
        {
            base.ViewIsAppearing(page);

            this.IsBusy = true;
            Logger.BeginContext(str.RouteListPage);
            try
            {
                // Fills the global list from local storage, or from the server when today has no stop.
                await RouteStopRepository.GetStopsByWorkDateAsync(DateTime.Now);
            } catch (Exception ex)
            {
                Logger.LogError(ex);
                await _pageDialogService.DisplayAlertAsync(str.Probems_were_encountered, Logger.FormatContextMessages(str.RouteListPage), str.Close);
            }
            // Reset after the catch, so a failure still re-enables the commands; it stays true
            // while the error alert is open.
            this.IsBusy = false;
            Logger.EndContext(str.RouteListPage);

            // The flag is read and cleared before the navigation await, so the automatic jump
            // happens at most once for this view model.
            bool arriving = _arriving;
            _arriving = false;
            // Example: first appearance, setting on and 0 stops after loading leads to
            // SelectEligibleServicePage; coming back later with still 0 stops stays here, because
            // _arriving is now false.
            if (arriving && App.AS.AutoNavigate2BuildRoute && RouteStopList.Count == 0)
            {
                await _navigationService.NavigateAsync(str.SelectEligibleServicePage);
            }
        }

        #region Refresh and Add ...................................

        public DelegateCommand RefreshStopsCommand { get; set; }

        /// <summary>
        /// Fixed at construction; the property has no setter and raises no change.
        /// </summary>
        private string _refreshStopsText = $"\uF021 {str.Refresh}";
        public string RefreshStopsText
        {
            get { return _refreshStopsText; }
        }

        private async void ExecuteRefreshStops()
        {
            this.IsBusy = true;
            Logger.BeginContext(str.RouteListPage);
            Logger.LogInfo("ExecuteRefreshStops");
            try
            {
                // Reloads the current crew's stops; when run through the command, CanRefreshStops
                // has already required CrewID above zero.
                await RouteStopRepository.RefreshScheduledStopsAsync(App.AS.CrewID);
            } catch (Exception ex)
            {
                Logger.LogError(ex);
                await _pageDialogService.DisplayAlertAsync(str.Probems_were_encountered, Logger.FormatContextMessages(str.RouteListPage), str.Close);
            }
            this.IsBusy = false;
            Logger.EndContext(str.RouteListPage);
        }

        /// <summary>
        /// Both the server's stops and the eligible services belong to a crew, so a crew must be set.
        /// </summary>
        private bool CanRefreshStops()
        {
            return !IsBusy && App.AS.CrewID > 0;
        }

        public DelegateCommand AddStopCommand { get; set; }

        private string _addStopsText = $"\uF067 {str.Add}";
        public string AddStopsText
        {
            get { return _addStopsText; }
        }

        private async void ExecuteAddStop()
        {
            // No busy flag or logging, since this only navigates.
            await _navigationService.NavigateAsync(str.SelectEligibleServicePage);
        }

        #endregion Refresh and Add

        #region Stop selection and context menu ...................................

        public DelegateCommand<RouteStop> RouteStopSelectedCommand { get; set; }

        /// <summary>
        /// Passing null clears the selection: the old stop loses its highlight, IsStopSelected
        /// becomes false and the menu commands turn disabled.
        /// </summary>
        private void ExecuteRouteStopSelected(RouteStop stop)
        {
            // Clear the previous highlight first, so that at most one stop shows as selected.
            if (null != SelectedRouteStop)
                SelectedRouteStop.IsSelected = false;

            SelectedRouteStop = stop;

            if (null != SelectedRouteStop)
                SelectedRouteStop.IsSelected = true;
            this.IsStopSelected = null != SelectedRouteStop;
        }

        /// <summary>
        /// Set by selection. When it is set false from elsewhere, OnPropertyChanged removes the
        /// highlight but keeps SelectedRouteStop.
        /// </summary>
        public bool IsStopSelected
        {
            get { return _isStopSelected; }
            set { SetProperty(ref _isStopSelected, value); }
        }

        /// <summary>
        /// Private, yet set through SetProperty so that ObservesProperty on the menu commands sees
        /// its changes.
        /// </summary>
        private RouteStop SelectedRouteStop
        {
            get { return _selectedRouteStop; }
            set { SetProperty(ref _selectedRouteStop, value); }
        }

        /// <summary>
        /// Hiding the context menu clears only the highlight; the menu's commands still act on the
        /// last picked stop.
        /// </summary>
        protected override void OnPropertyChanged(PropertyChangedEventArgs args)
        {
            base.OnPropertyChanged(args);
            // The property name is compared as a literal string, so renaming IsStopSelected means
            // updating this text; the field is used so a null stop is checked directly.
            if (args.PropertyName == "IsStopSelected" && !this.IsStopSelected && null != _selectedRouteStop)
                _selectedRouteStop.IsSelected = false;
        }

        /// <summary>
        /// Both observed properties re-evaluate the shared condition: page idle and a stop picked.
        /// </summary>
        private DelegateCommand NewStopCommand(Action execute)
        {
            return new DelegateCommand(execute, () => !IsBusy && null != SelectedRouteStop)
                .ObservesProperty(() => SelectedRouteStop)
                .ObservesProperty(() => IsBusy);
        }

        public DelegateCommand TimeEntryCommand { get; set; }
        public DelegateCommand ShowStopCommand { get; set; }
        public DelegateCommand PhotoCommand { get; set; }

        /// <summary>
        /// The time clock, the stop's details and the photo page all read the stop under str.Stop.
        /// </summary>
        private async void NavigateWithStop(string pageName)
        {
            NavigationParameters parameters = new NavigationParameters();
            // The stop object itself is passed, not just its ID, so the target page works on this
            // same instance.
            parameters.Add(str.Stop, SelectedRouteStop);
            await _navigationService.NavigateAsync(pageName, parameters);
        }

        public DelegateCommand ReturnVisitCommand { get; set; }

        private async void ExecuteReturnVisit()
        {
            this.IsBusy = true;
            Logger.BeginContext(str.RouteListPage);
            Logger.LogInfo("ExecuteReturnVisit");
            try
            {
                // The repository makes the revisit from the selected stop; the list changes only
                // as far as the repository updates the global list.
                await RouteStopRepository.CloneStopForRevistAsync(SelectedRouteStop);
            } catch (Exception ex)
            {
                Logger.LogError(ex);
                await _pageDialogService.DisplayAlertAsync(str.Probems_were_encountered, Logger.FormatContextMessages(str.RouteListPage), str.Close);
            }
            this.IsBusy = false;
            Logger.EndContext(str.RouteListPage);
        }

        public DelegateCommand SkipStopCommand { get; set; }

        private async void ExecuteSkipStop()
        {
            this.IsBusy = true;
            Logger.BeginContext(str.RouteListPage);
            Logger.LogInfo("ExecuteSkipStop");
            try
            {
                // A stop opened in Time Entry already has its report, keyed by the stop: only the
                // stop's status, which is the report's, changes then.
                if (null == await JrRepository.GetJobReportForStopOnDateAsync(SelectedRouteStop.StopID, SelectedRouteStop.WorkDate))
                    await JrRepository.CreateJobReportFromStopAsync(App.AS.CrewID, SelectedRouteStop, StopJrStatus.skipped);
                else
                    await RouteStopRepository.SetStopStatusAsync(SelectedRouteStop.StopID, StopJrStatus.skipped);
            } catch (Exception ex)
            {
                Logger.LogError(ex);
                await _pageDialogService.DisplayAlertAsync(str.Probems_were_encountered, Logger.FormatContextMessages(str.RouteListPage), str.Close);
            }
            this.IsBusy = false;
            Logger.EndContext(str.RouteListPage);
        }

        public DelegateCommand RemoveStopCommand { get; set; }

        private async void ExecuteRemoveStop()
        {
            // Confirmation comes before IsBusy is set, so declining leaves the page untouched; the
            // dialog shows the stop's description.
            var confirm = await _pageDialogService.DisplayAlertAsync(str.Remove, SelectedRouteStop.RouteStopDescription, str.Yes, str.No);
            if (!confirm)
                return;

            this.IsBusy = true;
            Logger.BeginContext(str.RouteListPage);
            Logger.LogInfo("ExecuteRemoveStop");
            try
            {
                // The stop leaves RouteStopList only through the repository, which holds the list
                // this page binds to.
                await RouteStopRepository.RemoveStopFromRouteAsync(SelectedRouteStop);
            } catch (Exception ex)
            {
                Logger.LogError(ex);
                await _pageDialogService.DisplayAlertAsync(str.Probems_were_encountered, Logger.FormatContextMessages(str.RouteListPage), str.Close);
            }
            this.IsBusy = false;
            Logger.EndContext(str.RouteListPage);
        }

        #endregion Stop selection and context menu
    }
}
