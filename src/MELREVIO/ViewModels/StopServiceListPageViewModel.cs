/*
 * Loads every stored stop service from the repository each time the page is navigated to and
 * exposes the result as one list for binding.
 */
using MELREVIO.Models;
using Prism.Navigation;
using Prism.Services;
using Cyrotor.ViewModels;
using System.Collections.Generic;

namespace MELREVIO.ViewModels
{
    /// <summary>
    /// Lists every stored stop with its services, ordered by work date and stop number.
    /// </summary>
    public class StopServiceListPageViewModel : ViewModelBase
    {
        private List<StopServiceView> _stopServiceList;

        public List<StopServiceView> StopServiceList
        {
            get { return _stopServiceList; }
            set { SetProperty(ref _stopServiceList, value); }
        }

        public StopServiceListPageViewModel(
            INavigationService navigationService, IPageDialogService pageDialogService)
        {
            _navigationService = navigationService;
            _pageDialogService = pageDialogService;
        }

        public override async void OnNavigatedTo(NavigationParameters parameters)
        {
            // Every visit, including a return from a page opened above this one, reloads the whole
            // list and replaces the property, so the bound list is rebuilt.
            StopServiceList = await StopServiceRepository.GetAllStopServicesAsync();
        }
    }
}
