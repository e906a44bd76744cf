namespace MELREVIO.Views
{
	public partial class SelectEligibleServicePage : global::Xamarin.Forms.ContentPage
	{
		public SelectEligibleServicePage()
		{
			this.InitializeComponent();
            this._serviceListLV.ItemSelected += _serviceListLV_ItemSelected;
        }
        private void _serviceListLV_ItemSelected(object sender, Xamarin.Forms.SelectedItemChangedEventArgs e)
        {
            //On selected item just reset it
            _serviceListLV.SelectedItem = null;
        }
    }
}
