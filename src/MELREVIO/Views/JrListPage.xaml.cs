/*
 * Hosts a job report list whose selection is cleared as soon as an item is picked, with the
 * selection handler attached only while the page is showing.
 */
using Xamarin.Forms;

namespace MELREVIO.Views
{
    public partial class JrListPage : ContentPage
    {
        public JrListPage()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            _jobReportLV.ItemSelected += _jobReportLV_ItemSelected;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Detaching here keeps repeated appearances from stacking duplicate handlers.
            _jobReportLV.ItemSelected -= _jobReportLV_ItemSelected;
        }


        private void _jobReportLV_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Clearing raises ItemSelected once more with a null item, which just clears again and
            // stops there.
            _jobReportLV.SelectedItem = null;
        }
    }
}
