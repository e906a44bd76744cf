/*
 * Shows the time slips passed in by the Timeclock page and lets the user edit one at a time.
 * OnNavigatedTo does two jobs. On a first visit it takes the slip list, the job header and the
 * service resources from the parameters. On a back navigation it saves the slip that
 * ExecuteEditTimeslip remembered in _editingJrTimeslip. The edit privilege and the job header's
 * status decide whether any slip can be opened.
 */
using System;
using System.Collections.ObjectModel;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;
using Cyrotor.Services;
using Cyrotor.ViewModels;
using MELREVIO.Models;

namespace MELREVIO.ViewModels
{
    /// <summary>
    /// The time slips of the Timeclock page's active service. A tapped slip opens TimeslipPage,
    /// which changes that same slip; coming back from it saves the slip and re-totals the hours.
    /// </summary>
    public class TimeslipListPageViewModel : ViewModelBase
    {
        private JrView _jrHeader;

        /// <summary>
        /// Starts empty, so bindings have a list before the parameters arrive.
        /// </summary>
        private ObservableCollection<JrTimeslip> _timeslipList = new ObservableCollection<JrTimeslip>();
        public ObservableCollection<JrTimeslip> TimeslipList
        {
            get { return _timeslipList; }
            set { SetProperty(ref _timeslipList, value); }
        }

        private JrResources _activeJrServiceResources;
        public JrResources ActivceJrServiceResources
        {
            get { return _activeJrServiceResources; }
            set { SetProperty(ref _activeJrServiceResources, value); }
        }

        private string _roundingMessage = "";
        public string RoundingMessage
        {
            get { return _roundingMessage; }
            set { SetProperty(ref _roundingMessage, value); }
        }

        /// Slip handed to TimeslipPage, saved on return
        private JrTimeslip _editingJrTimeslip;

        public TimeslipListPageViewModel(INavigationService navigationService, IPageDialogService pageDialogService)
        {
            _navigationService = navigationService;
            _pageDialogService = pageDialogService;

            // Re-evaluated whenever IsBusy changes, so no slip can be opened while a save is
            // running.
            EditTimeslipCommand = new DelegateCommand<JrTimeslip>(ExecuteEditTimeslip, CanEditTimeslip)
                                      .ObservesProperty(() => IsBusy);
        }

        public override async void OnNavigatedTo(NavigationParameters parameters)
        {
            if (parameters.GetNavigationMode() == NavigationMode.Back)
            {
                // A return that follows no edit has nothing to save.
                if (_editingJrTimeslip == null) { return; }
                IsBusy = true;
                try
                {
                    // Saved under the active service's resources, the ones taken from the
                    // parameters on the first visit.
                    await JrRepository.PersistTimeslipAsync(ActivceJrServiceResources, _editingJrTimeslip);
                    Logger.LogOperating(_jrHeader.StopDescription + "  Timeslip Edited for " + _editingJrTimeslip.Crewmember + " performing " + _editingJrTimeslip.Task);
                }
                catch (Exception e)
                {
                    Logger.LogError("Edit Timeslip - Updating TIMESLIP" + e.Message);
                    await _pageDialogService.DisplayAlertAsync("Editing Timeslip", "Edit Timeslip - Updating TIMESLIP" + e.Message, str.Close);
                    // After the user has been told, the logger's gathered entries are submitted.
                    await Logger.SubmitLogEnties();
                }
                // Cleared after success and failure alike, so a later return without a new edit
                // does not save the same slip again.
                _editingJrTimeslip = null;
                IsBusy = false;
                return;
            }
            TimeslipList = parameters[str.Timeslip] as ObservableCollection<JrTimeslip>;
            _jrHeader = parameters[str.JrHeader] as JrView;
            ActivceJrServiceResources = parameters[str.JrResources] as JrResources;
            // The message is blank unless App.AS.TimeclockRounding15 is set.
            RoundingMessage = App.AS.TimeclockRounding15 ? str.MsgTimeclockRounding15 : "";
        }

        /// EDIT Timeslip: TimeslipPage changes the slip itself
        public DelegateCommand<JrTimeslip> EditTimeslipCommand { get; set; }
        private async void ExecuteEditTimeslip(JrTimeslip timeslip)
        {
            var navParams = new NavigationParameters();
            navParams.Add(str.Timeslip, timeslip);
            // Remembered before navigating, so the back navigation that closes TimeslipPage knows
            // which slip to save.
            _editingJrTimeslip = timeslip;
            // The page opens modally, and its closing reaches OnNavigatedTo above with
            // NavigationMode.Back.
            await _navigationService.NavigateAsync(str.TimeslipPage, navParams, useModalNavigation: true);
        }
        /// <summary>
        /// The slip argument is not consulted, so every slip gets the same answer.
        /// </summary>
        private bool CanEditTimeslip(JrTimeslip timeslip)
        {
            // Same rule as the Timeclock page: the edit-time privilege, and never once accepted.
            return (IsBusy == false && App.AS.CanEditTimeEntries && _jrHeader.Status != StopJrStatus.accepted);
        }
    }
}
