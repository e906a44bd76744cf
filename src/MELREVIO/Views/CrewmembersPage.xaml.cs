/*
 * Page code-behind that tells a bound CrewmembersPageViewModel the view is appearing and, while
 * the page is visible, immediately undoes any list selection.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MELREVIO.ViewModels;

namespace MELREVIO.Views {
    public partial class CrewmembersPage : ContentPage {

        public CrewmembersPage() {
            InitializeComponent();
        }

        protected override void OnAppearing() {
            base.OnAppearing();
            var vm = (BindingContext as CrewmembersPageViewModel);
            // A missing or differently typed BindingContext simply skips the notification.
            if (vm != null) {
                vm.ViewIsAppearing("");
            }
            // Clear list selection
            _crewMemberLV.ItemSelected += _crewMemberLV_ItemSelected;
        }

        protected override void OnDisappearing() {
            base.OnDisappearing();
            // Detaching here pairs with the attach in OnAppearing, so repeated appearances don't
            // stack duplicate handlers.
            _crewMemberLV.ItemSelected -= _crewMemberLV_ItemSelected;
        }

        private void _crewMemberLV_ItemSelected(object sender, SelectedItemChangedEventArgs e) {
            _crewMemberLV.SelectedItem = null;
        }
    }
}
