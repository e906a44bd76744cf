/*
 * Lets a user pick equipment items for a service task and hands the chosen ones back to the
 * previous page. On navigation, the full eligible list for the current crew is fetched into
 * _allEligibleEquipment. ShowEligibleEquipment then rebuilds the bound EquipmentItems from that
 * list, applying the search text and the crew/all toggle, and changing either property reruns the
 * rebuild. Tapping an item flips its own IsSelected flag, and the add command collects the flagged
 * items from the full list, not the visible one, and returns them under str.Equipment. IsBusy is
 * set during fetches and rebuilds, and every command is disabled while it is true.
 */
using MELREVIO.Models;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Navigation;
using Prism.Services;
using Cyrotor.Services;
using Cyrotor.ViewModels;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace MELREVIO.ViewModels
{
	public class SelectEquipmentPageViewModel : Cyrotor.ViewModels.ViewModelBase
	{
        #region Constructor
        /// <summary>
        /// Each command observes IsBusy, so Prism re-queries its can-execute whenever IsBusy raises
        /// a change, which disables all three while a fetch or rebuild runs.
        /// </summary>
        public SelectEquipmentPageViewModel(INavigationService navigationService, IEventAggregator eventAggregator, IPageDialogService pageDialogService)
        {
            _navigationService = navigationService;
            _eventAggregator = eventAggregator;
            _pageDialogService = pageDialogService;
            EquipmentItemSelectedCommand = new DelegateCommand<Equipment>(ExecuteEquipmentItemSelected, CanSelectedEquipmentItem).ObservesProperty(() => IsBusy);
            AddSelectedItemsCommand = new DelegateCommand(ExecuteAddSelectedItems, CanAddSelectedItems).ObservesProperty(() => IsBusy);
            RefreshEquipmentCommand = new DelegateCommand(ExecuteRefreshEquipment, CanRefreshEquipment).ObservesProperty(() => IsBusy);
        }
        #endregion

		#region Navigation
        /// <summary>
        /// Full fetched list for the crew and the single source for both the visible EquipmentItems
        /// and the set returned by the add command. Each successful fetch or refresh replaces it as
        /// a whole.
        /// </summary>
        List<Equipment> _allEligibleEquipment = new List<Equipment>();
		/// <summary>
		/// The fetch is awaited before the rebuild so the rebuild sees the new list. The title is
		/// set only when the parameter holds a JrResources; otherwise it stays empty.
		/// </summary>
		public override async void OnNavigatedTo(NavigationParameters parameters)
		{
            if (parameters.ContainsKey(str.ActiveJrResource))
            {
                if (parameters[str.ActiveJrResource] is JrResources activeJrResource)
                {
                    SelectEquipmentForService = "SELECT EQUIPMENT FOR: " + activeJrResource.JrService.Task;
                }
            }
            await GetAllEligibleEquipment();
            ShowEligibleEquipment();
		}
        private string _SelectEquipmentForService = "";
        public string SelectEquipmentForService
        {
            get { return _SelectEquipmentForService; }
            set { SetProperty(ref _SelectEquipmentForService, value, nameof(SelectEquipmentForService)); }
        }
        #endregion

        #region Properties

        private ObservableCollection<Equipment> _EquipmentItems = new ObservableCollection<Equipment>();
        public ObservableCollection<Equipment> EquipmentItems
        {
            get { return _EquipmentItems; }
            set { SetProperty(ref _EquipmentItems, value, nameof(EquipmentItems)); }
        }

        private bool _IncludeAllEligibleEquipment = false;
        public bool IncludeAllEligibleEquipment
        {
            get { return _IncludeAllEligibleEquipment; }
            set
            {
                // Unlike SearchText, this setter runs the prompt update and the rebuild even when
                // the value is unchanged.
                SetProperty(ref _IncludeAllEligibleEquipment, value, nameof(IncludeAllEligibleEquipment));
                IncludedEquipmentPrompt = IncludeAllEligibleEquipment ? "Showing ALL eligible equipment" : "Showing assigned equipment";
                ShowEligibleEquipment();
            }
        }

        private string _IncludedEquipmentPrompt = "Showing assigned equipment";
        public string IncludedEquipmentPrompt
        {
            get => _IncludedEquipmentPrompt;
            set { SetProperty(ref _IncludedEquipmentPrompt, value, nameof(IncludedEquipmentPrompt)); }
        }

		private string _searchText;
		public string SearchText
		{
			get { return _searchText; }
            set
            {
                // Compared before SetProperty overwrites the field, so the list is rebuilt only
                // when the text really changes.
                var changed = _searchText != value;
                SetProperty(ref _searchText, value, nameof(SearchText));
                if (changed)
                {
                    ShowEligibleEquipment();
                }
            }
		}
        #endregion

        #region Commands
        public DelegateCommand<Equipment> EquipmentItemSelectedCommand { get; set; }
        void ExecuteEquipmentItemSelected(Equipment item)
        {
            // Selection lives on the item object itself, so it survives filtering: an item hidden
            // by the search keeps its flag. Indicator mirrors IsSelected.
            item.IsSelected = !item.IsSelected;
            item.Indicator = item.IsSelected;
        }
        bool CanSelectedEquipmentItem(Equipment item)
        {
            if (IsBusy)
            {
                return false;
            }
            return true;
        }

        public DelegateCommand AddSelectedItemsCommand { get; set; }
        async void ExecuteAddSelectedItems()
        {
            var returnParameter = new NavigationParameters();
            List<Equipment> _selectedItems = new List<Equipment>();
            // Reads the full list rather than EquipmentItems, so items selected and then filtered
            // out are still returned. If nothing is selected, an empty list is sent back.
            foreach (Equipment item in _allEligibleEquipment)
            {
                if (item.IsSelected)
                {
                    _selectedItems.Add(item);
                }
            }
            returnParameter.Add(str.Equipment, _selectedItems);
            await _navigationService.GoBackAsync(returnParameter);
        }
        bool CanAddSelectedItems()
        {
            return !IsBusy;
        }

        public DelegateCommand RefreshEquipmentCommand { get; set; }
        /// <summary>
        /// Same shape as GetAllEligibleEquipment, but it calls the repository's refresh method and
        /// rebuilds the view itself. When offline, the held list is left unchanged.
        /// </summary>
        async void ExecuteRefreshEquipment()
        {
            Logger.LogInfo("ExecuteRefreshEquipment");
            IsBusy = true;
            if (await ConCheck.AreWeConnected())
            {
                Logger.BeginContext(str.SelectEligibleServicePage);
                try
                {
                    // Replaces the held list, so selection flags are whatever the item objects in
                    // the new list carry.
                    _allEligibleEquipment = await EquipmentRepository.RefreshCrewEquipmentAsync(App.AS.CrewID);
                    ShowEligibleEquipment();
                }
                catch (Exception ex)
                {
                    Logger.LogError(ex);
                    await _pageDialogService.DisplayAlertAsync(str.Probems_were_encountered, Logger.FormatContextMessages(str.SelectEligibleServicePage), str.Close);
                }
                Logger.EndContext(str.SelectEligibleServicePage);
            }
            else
            {
                await _pageDialogService.DisplayAlertAsync(str.Verfiy_Connectivity, str.Net_Not_Active, str.Close);
            }
            IsBusy = false;
        }
        private bool CanRefreshEquipment()
        {
            return !IsBusy;
        }
        /// <summary>
        /// Prefixes a glyph character to the localized refresh word. It is set once and read-only,
        /// so no change notification is needed.
        /// </summary>
        private string _RefreshEquipmentText = $"\uF021 {str.Refresh}";
        public string RefreshEquipmentText
        {
            get { return _RefreshEquipmentText; }
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Returns the number of items fetched, or 0 when offline or when the fetch throws. In both
        /// of those cases the previous list is kept and the user sees an alert.
        /// </summary>
        private async Task<int> GetAllEligibleEquipment()
        {
            Logger.LogInfo("GetAllEligibleEquipment");
            IsBusy = true;
            int count = 0;
            if (await ConCheck.AreWeConnected())
            {
                Logger.BeginContext(str.SelectEquipmentPage);
                try
                {
                    _allEligibleEquipment = await EquipmentRepository.GetAllCrewEligibleEquipmentAsync(App.AS.CrewID);
                    count = _allEligibleEquipment.Count;
                }
                catch (Exception ex)
                {
                    Logger.LogError(ex);
                    await _pageDialogService.DisplayAlertAsync(str.Probems_were_encountered, Logger.FormatContextMessages(str.SelectEquipmentPage), str.Close);
                }
            }
            else
            {
                await _pageDialogService.DisplayAlertAsync(str.Verfiy_Connectivity, str.Net_Not_Active, str.Close);
            }
            IsBusy = false;
            return count;
        }

        /// <summary>
        /// Rebuilds EquipmentItems in place with Clear and Add rather than replacing the
        /// collection, so the bound view gets collection-change events. It is async void, so
        /// callers cannot await it, and an exception is logged and shown here instead of reaching
        /// them.
        /// </summary>
        private async void ShowEligibleEquipment()
        {
            IsBusy = true;
            Logger.BeginContext(str.SelectEquipmentPage);
            int crewId = App.AS.CrewID;
            // With crewId 0 every item passes, showing all eligible equipment; otherwise only the
            // crew's own items pass, e.g. crew 12 keeps items with CrewID 12.
            if (IncludeAllEligibleEquipment) crewId = 0;
            try
            {
                EquipmentItems.Clear();
                var filter = SearchText;
                if (string.IsNullOrEmpty(filter))
                {
                    foreach (var item in _allEligibleEquipment)
                    {
                        if (crewId == 0 || item.CrewID == crewId)
                        {
                            EquipmentItems.Add(item);
                        }
                    }
                }
                else
                {
                    // Trimming and lower-casing make the match case-insensitive and ignore
                    // surrounding spaces: "  Pump " becomes "pump" and matches a tag such as
                    // "Hydraulic PUMP 3". The crew test still applies after the text match.
                    filter = filter.Trim();
                    filter = filter.ToLower();
                    foreach (var item in _allEligibleEquipment.Where(item =>
                              item.EquipmentItemSearchTag.ToLower().Contains(filter)))
                    {
                        if (crewId == 0 || item.CrewID == crewId)
                        {
                            EquipmentItems.Add(item);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogError(ex);
                await _pageDialogService.DisplayAlertAsync(str.Probems_were_encountered, Logger.FormatContextMessages(str.SelectEquipmentPage), str.Close);
            }
            finally
            {
                // Ends the log context and clears IsBusy even when the rebuild throws, so the
                // commands are re-enabled.
                Logger.EndContext(str.SelectEquipmentPage);
                IsBusy = false;
            }
		}
        #endregion
	}
}
