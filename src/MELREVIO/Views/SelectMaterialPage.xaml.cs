/*
 * Clears the list view's selection as soon as an item is selected, so no row stays highlighted.
 * The handler is attached only while the page is shown.
 */
using System.Diagnostics.CodeAnalysis;

using MELREVIO.ViewModels;

using Prism.Mvvm;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MELREVIO.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class SelectMaterialPage
	{
		public SelectMaterialPage()
		{
			this.InitializeComponent();
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();
			this._materialListLV.ItemSelected += this._materialListLV_ItemSelected;
		}

		protected override void OnDisappearing()
		{
			base.OnDisappearing();
			// Pairs with the attach in OnAppearing, so that showing the page again does not add
			// the handler a second time.
			this._materialListLV.ItemSelected -= this._materialListLV_ItemSelected;
		}

		private void _materialListLV_ItemSelected(object sender, SelectedItemChangedEventArgs e)
		{
			// Clearing the selection raises ItemSelected again with a null item. This handler then
			// sets null once more, which changes nothing.
			this._materialListLV.SelectedItem = null;
		}
	}
}
