/*
 * Code-behind for a page whose list view drops each selection right after it is made, and which
 * notifies its view model whenever the page appears.
 */
using Prism.Navigation;
using Xamarin.Forms;
using MELREVIO;
using MELREVIO.ViewModels;
using MELREVIO.Models;
using Prism.Services;
using Cyrotor;


using Xamarin.Forms.Xaml;

namespace MELREVIO.Views
{
	[XamlCompilation (XamlCompilationOptions.Compile)]
	public partial class RouteListPage : ContentPage
	{
		public RouteListPage ()
		{
			InitializeComponent ();
		}
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Subscribed on appearing and removed on disappearing, so repeated appearances never
            // stack handlers.
            _stopListLV.ItemSelected += _stopListLV_ItemSelected;

            // When the binding context is unset or another type, no notification is sent.
            RouteListPageViewModel vm = this.BindingContext as RouteListPageViewModel;
            if (vm != null)
            {
                vm.ViewIsAppearing("");
            }
        }
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            _stopListLV.ItemSelected -= _stopListLV_ItemSelected;

        }
        void _stopListLV_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Clearing the selection lets the same row be tapped again.
            _stopListLV.SelectedItem = null;
        }
    }
}
