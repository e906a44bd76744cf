/*
 * Shows one route stop passed in by navigation and turns its job address into a tappable line that
 * opens that address in the phone's map application. OnNavigatedTo sets SelectedRouteStop and the
 * line's text. The map command's enabled state follows SelectedRouteStop through ObservesProperty,
 * so it switches on once a stop with a non-blank address arrives.
 */
using MELREVIO.Models;
using Prism.Commands;
using Prism.Navigation;
using Cyrotor.ViewModels;
using System;
using Xamarin.Forms;

namespace MELREVIO.ViewModels
{
    /// <summary>
    /// A route stop's description, directions and notes; its address line opens the map.
    /// </summary>
    public class RouteStopPageViewModel : ViewModelBase
    {
        private RouteStop _selectedRouteStop;
        private string _showAddressCommandText;

        public RouteStop SelectedRouteStop
        {
            get { return _selectedRouteStop; }
            set { SetProperty(ref _selectedRouteStop, value); }
        }

        public string ShowAddressCommandText
        {
            get { return _showAddressCommandText; }
            set { SetProperty(ref _showAddressCommandText, value); }
        }

        public DelegateCommand ShowAddressOnMapCommand { get; set; }

        public RouteStopPageViewModel(INavigationService navigationService)
        {
            _navigationService = navigationService;
            // Disabled while no stop is set or its address is blank, so a bound button cannot run
            // the map lookup without an address.
            ShowAddressOnMapCommand = new DelegateCommand(ExecuteShowAddressOnMap, () => !string.IsNullOrWhiteSpace(SelectedRouteStop?.JobAddress))
                .ObservesProperty(() => SelectedRouteStop);
        }

        public override void OnNavigatedTo(NavigationParameters parameters)
        {
            SelectedRouteStop = parameters[str.Stop] as RouteStop;
            // The label is built only here, so a later change of SelectedRouteStop does not
            // refresh it.
            ShowAddressCommandText = $"\uF041 {SelectedRouteStop.JobAddress}";
        }

        private void ExecuteShowAddressOnMap()
        {
            // The phone hands a maps address to its map application.
            Device.OpenUri(new Uri("https://maps.google.com/maps?q=" + Uri.EscapeDataString(SelectedRouteStop.JobAddress)));
        }
    }
}
