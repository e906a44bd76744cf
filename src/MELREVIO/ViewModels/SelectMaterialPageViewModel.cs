/*
 * Lets a user pick material items for a service task and returns the chosen ones to the previous
 * page. It follows the same flow as the equipment picker: on navigation the eligible list is
 * fetched into _allEligibleMaterial, ShowEligibleMaterial rebuilds the bound MaterialItems from it
 * with the search text applied, and the add command returns every flagged item from the full list
 * under str.Materials. Unlike equipment, the repository calls take no crew id and the rebuild
 * applies no crew filter. As a result, the IncludeAllEligibleMaterial toggle changes only the
 * prompt text and triggers a rebuild that yields the same items. IsBusy disables all three
 * commands during fetches and rebuilds.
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
	public class SelectMaterialPageViewModel : Cyrotor.ViewModels.ViewModelBase
	{
        #region Constructor
        public SelectMaterialPageViewModel(INavigationService navigationService, IEventAggregator eventAggregator, IPageDialogService pageDialogService)
        {
            _navigationService = navigationService;
            _eventAggregator = eventAggregator;
            _pageDialogService = pageDialogService;
            // ObservesProperty makes Prism re-query each can-execute when IsBusy changes, so all
            // three commands are disabled while busy.
            MaterialItemSelectedCommand = new DelegateCommand<Material>(ExecuteMaterialItemSelected, CanSelectedMaterialItem).ObservesProperty(() => IsBusy);
            AddSelectedItemsCommand = new DelegateCommand(ExecuteAddSelectedItems, CanAddSelectedItems).ObservesProperty(() => IsBusy);
            RefreshMaterialCommand = new DelegateCommand(ExecuteRefreshMaterial, CanRefreshMaterial).ObservesProperty(() => IsBusy);
        }
        #endregion

		#region Navigation
        /// <summary>
        /// Full fetched list, shared by the rebuild and the add command. Each successful fetch or
        /// refresh replaces it as a whole.
        /// </summary>
        List<Material> _allEligibleMaterial = new List<Material>();
		/// <summary>
		/// Awaiting the fetch first ensures the rebuild reads the new list. The title stays empty
		/// unless the parameter holds a JrResources.
		/// </summary>
		public override async void OnNavigatedTo(NavigationParameters parameters)
		{
            if (parameters.ContainsKey(str.ActiveJrResource))
            {
                if (parameters[str.ActiveJrResource] is JrResources activeJrResource)
                {
                    SelectMaterialForService = "SELECT MATERIAL FOR: " + activeJrResource.JrService.Task;
                }
            }
 			await GetAllEligibleMaterial();
            ShowEligibleMaterial();
		}
        private string _SelectMaterialForService = "";
        public string SelectMaterialForService
        {
            get { return _SelectMaterialForService; }
            set { SetProperty(ref _SelectMaterialForService, value, nameof(SelectMaterialForService)); }
        }
        #endregion

        #region Properties

        private ObservableCollection<Material> _MaterialItems = new ObservableCollection<Material>();
        public ObservableCollection<Material> MaterialItems
        {
            get { return _MaterialItems; }
            set { SetProperty(ref _MaterialItems, value, nameof(MaterialItems)); }
        }

        private bool _IncludeAllEligibleMaterial = false;
        public bool IncludeAllEligibleMaterial
        {
            get { return _IncludeAllEligibleMaterial; }
            set
            {
                SetProperty(ref _IncludeAllEligibleMaterial, value, nameof(IncludeAllEligibleMaterial));
                // The prompt switches between two localized resource strings. The rebuild below
                // runs even when the value is unchanged.
                IncludedMaterialPrompt = IncludeAllEligibleMaterial ? MELREVIO.Resx.AppResources.MSG_SHOWING_ALL_SVC : MELREVIO.Resx.AppResources.MSG_SHOWING_ASSIGNED_SVC;
                ShowEligibleMaterial();
            }
        }

        private string _IncludedMaterialPrompt = MELREVIO.Resx.AppResources.MSG_SHOWING_ASSIGNED_SVC;
        public string IncludedMaterialPrompt
        {
            get => _IncludedMaterialPrompt;
            set { SetProperty(ref _IncludedMaterialPrompt, value, nameof(IncludedMaterialPrompt)); }
        }

		private string _searchText;
		public string SearchText
		{
			get { return _searchText; }
            set
            {
                // Checked before SetProperty overwrites the field, so only real text changes
                // trigger a rebuild.
                var changed = _searchText != value;
                SetProperty(ref _searchText, value, nameof(SearchText));
                if (changed)
                {
                    ShowEligibleMaterial();
                }
            }
		}
        #endregion

        #region Commands
        public DelegateCommand<Material> MaterialItemSelectedCommand { get; set; }
        void ExecuteMaterialItemSelected(Material item)
        {
            // The flag is held on the item, so a selection persists while the item is hidden by a
            // search.
            item.IsSelected = !item.IsSelected;
            item.Indicator = item.IsSelected;
        }
        bool CanSelectedMaterialItem(Material item)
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
            List<Material> _selectedItems = new List<Material>();
            // Collects from the full list, not MaterialItems, so filtered-out selections are still
            // returned. With none selected, an empty list is returned.
            foreach (Material item in _allEligibleMaterial)
            {
                if (item.IsSelected)
                {
                    _selectedItems.Add(item);
                }
            }
            returnParameter.Add(str.Materials, _selectedItems);
            await _navigationService.GoBackAsync(returnParameter);
        }
        bool CanAddSelectedItems()
        {
            return !IsBusy;
        }

        public DelegateCommand RefreshMaterialCommand { get; set; }
        /// <summary>
        /// Calls the repository's acquire method and rebuilds the view directly. When offline, the
        /// held list and view stay as they were.
        /// </summary>
        async void ExecuteRefreshMaterial()
        {
            Logger.LogInfo("ExecuteRefreshMaterial");
            IsBusy = true;
            if (await ConCheck.AreWeConnected())
            {
                Logger.BeginContext(str.SelectEligibleServicePage);
                try
                {
                    _allEligibleMaterial = await MaterialRepository.AquireEligibleMaterialsAsync();
                    ShowEligibleMaterial();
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
        private bool CanRefreshMaterial()
        {
            return !IsBusy;
        }
        /// <summary>
        /// A glyph character followed by the localized refresh word. It is fixed at construction,
        /// so the getter needs no notification.
        /// </summary>
        private string _RefreshMaterialText = $"\uF021 {str.Refresh}";
        public string RefreshMaterialText
        {
            get { return _RefreshMaterialText; }
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Returns the fetched count, or 0 when offline or when the fetch throws, leaving the
        /// previous list in place after an alert.
        /// </summary>
        private async Task<int> GetAllEligibleMaterial()
        {
            Logger.LogInfo("GetAllEligibleMaterial");
            IsBusy = true;
            int count = 0;
            if (await ConCheck.AreWeConnected())
            {
                Logger.BeginContext(str.SelectMaterialPage);
                try
                {
                    _allEligibleMaterial = await MaterialRepository.GetCrewEligibleMaterialsAsync();
                    count = _allEligibleMaterial.Count;
                }
                catch (Exception ex)
                {
                    Logger.LogError(ex);
                    await _pageDialogService.DisplayAlertAsync(str.Probems_were_encountered, Logger.FormatContextMessages(str.SelectMaterialPage), str.Close);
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
        /// It is async void so it can await the error alert; callers cannot await it, and any
        /// exception is handled here. Clear and Add on the existing collection raise change events
        /// for the bound view.
        /// </summary>
        private async void ShowEligibleMaterial()
        {
            IsBusy = true;
            Logger.BeginContext(str.SelectMaterialPage);
            try
            {
                MaterialItems.Clear();
                var filter = SearchText;
                if (string.IsNullOrEmpty(filter))
                {
                    foreach (var item in _allEligibleMaterial)
                    {
                        MaterialItems.Add(item);
                    }
                }
                else
                {
                    // Trimming and lower-casing give a case-insensitive substring match: " Cable"
                    // becomes "cable" and matches a tag such as "Copper CABLE 10m".
                    filter = filter.Trim();
                    filter = filter.ToLower();
                    foreach (var item in _allEligibleMaterial.Where(item =>
                              item.MaterialItemSearchTag.ToLower().Contains(filter)))
                    {
                        MaterialItems.Add(item);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogError(ex);
                await _pageDialogService.DisplayAlertAsync(str.Probems_were_encountered, Logger.FormatContextMessages(str.SelectMaterialPage), str.Close);
            }
            finally
            {
                // Runs on success and failure alike, so IsBusy is cleared and the commands become
                // usable again.
                Logger.EndContext(str.SelectMaterialPage);
                IsBusy = false;
            }
		}
        #endregion
	}
}
