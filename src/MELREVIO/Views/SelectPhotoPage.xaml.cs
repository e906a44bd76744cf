/*
 * Code-behind for a Xamarin.Forms page whose layout is defined in XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MELREVIO.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class SelectPhotoPage : ContentPage
	{
		public SelectPhotoPage ()
		{
			InitializeComponent ();
		}
	}
}
