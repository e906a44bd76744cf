/*
 * Shows the equipment list page and clears each list selection right away, so tapping a row leaves
 * no lasting highlight.
 */
using Cyrotor;
using Cyrotor.Services;
using System.Linq.Expressions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MELREVIO.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class SelectEquipmentPage : ContentPage
	{
        public SelectEquipmentPage()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Subscribing here and unsubscribing in OnDisappearing keeps one handler attached
            // while the page is visible, so repeated appearances don't stack handlers.
            _equipmentListLV.ItemSelected += _equipmentListLV_ItemSelected;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            _equipmentListLV.ItemSelected -= _equipmentListLV_ItemSelected;
        }

        void _equipmentListLV_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Resetting the selection lets the same row be selected again on the next tap.
            _equipmentListLV.SelectedItem = null;
        }
    }
}
