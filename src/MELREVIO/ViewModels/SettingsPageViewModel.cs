using MELREVIO.Models;
using Newtonsoft.Json;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;
using Cyrotor.Services;
using Cyrotor.ViewModels;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace MELREVIO.ViewModels
{
    /// <summary>
    /// Settings page: edits App.AS in place; Update stores it (asking first when the crew
    /// changes), Cancel puts back the values it had on arrival.
    /// </summary>
    public class SettingsPageViewModel : ViewModelBase
    {
        private AppSettings _appSettings;
        private ObservableCollection<Crew> _crewList = new ObservableCollection<Crew>();
        private Crew _selectedCrew;
        private string _settingsOnArrival;

        public SettingsPageViewModel(INavigationService navigationService, IPageDialogService pageDialogService)
        {
            _navigationService = navigationService;
            _pageDialogService = pageDialogService;
            CancelCommand = new DelegateCommand(ExecuteCancel, CanCancel).ObservesProperty(() => IsBusy);
            UpdateCommand = new DelegateCommand(ExecuteUpdate, CanUpdate).ObservesProperty(() => IsBusy);
        }

        public AppSettings AppSettings
        {
            get { return _appSettings; }
            set { SetProperty(ref _appSettings, value); }
        }

        public ObservableCollection<Crew> CrewList
        {
            get { return _crewList; }
            set { SetProperty(ref _crewList, value); }
        }

        public Crew SelectedCrew
        {
            get { return _selectedCrew; }
            set { SetProperty(ref _selectedCrew, value); }
        }

        public DelegateCommand CancelCommand { get; set; }
        public DelegateCommand UpdateCommand { get; set; }

        /// <summary>
        /// The crew list comes from the server and is cached; when the server can't be reached the
        /// cached crews are offered instead.
        /// </summary>
        public override async void OnNavigatedTo(NavigationParameters parameters)
        {
            IsBusy = true;
            _settingsOnArrival = JsonConvert.SerializeObject(App.AS);
            AppSettings = App.AS;
            // On first run the PIN typed at the login comes along as the new PIN.
            if (parameters.ContainsKey(str.PIN))
            {
                AppSettings.PIN = (string)parameters[str.PIN];
            }

            List<Crew> crews;
            try
            {
                crews = await CrewRepository.RefreshCrewListAsync();
            }
            catch (Exception ex)
            {
                Logger.LogError(ex);
                crews = await CrewRepository.GetCrewListAsync();
            }
            CrewList = new ObservableCollection<Crew>(crews);
            SelectedCrew = CrewList.FirstOrDefault(c => c.CrewID == App.AS.CrewID);
            IsBusy = false;
        }

        private async void ExecuteCancel()
        {
            JsonConvert.PopulateObject(_settingsOnArrival, App.AS);
            await _navigationService.GoBackAsync();
        }

        private bool CanCancel()
        {
            return !IsBusy;
        }

        /// <summary>
        /// A new crew takes effect only after yes: the old crew's stops and time entries go, and
        /// the new crew's standard members are loaded. Every setting is then stored and the REST
        /// calls follow the stored API address.
        /// </summary>
        private async void ExecuteUpdate()
        {
            IsBusy = true;
            Logger.BeginContext(str.SettingsPage);
            try
            {
                if (SelectedCrew != null && SelectedCrew.CrewID != App.AS.CrewID
                    && await _pageDialogService.DisplayAlertAsync(str.MsgChangeCrew, str.MsgChangeCrewResults, str.Yes, str.No))
                {
                    await RouteStopRepository.ClearAllStopsAsync();
                    // Zero days makes the purge remove every job report with its time entries.
                    await JrRepository.PurgeExpiredJrAsync(0);
                    App.AS.CrewID = SelectedCrew.CrewID;
                    App.AS.Crewname = SelectedCrew.CrewName;
                    await CrewRepository.RefreshStandardCrewAsync(App.AS.CrewID);
                }
                App.AppSettingsPersist();
                RestService.RoutePrefix = App.AS.API;
                await _navigationService.GoBackAsync();
            }
            catch (Exception ex)
            {
                Logger.LogError(ex);
                await _pageDialogService.DisplayAlertAsync(str.Probems_were_encountered, Logger.FormatContextMessages(str.SettingsPage), str.Close);
            }
            Logger.EndContext(str.SettingsPage);
            IsBusy = false;
        }

        private bool CanUpdate()
        {
            return !IsBusy;
        }
    }
}
