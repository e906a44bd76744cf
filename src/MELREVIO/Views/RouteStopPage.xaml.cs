/*
 * Xamarin.Forms content page whose layout is declared in its XAML markup.
 */
using Xamarin.Forms;

namespace MELREVIO.Views
{
	public partial class RouteStopPage : ContentPage
	{
		public RouteStopPage ()
		{
			// Builds the XAML-declared controls; named elements stay null until this runs.
			InitializeComponent ();
		}
	}
}
