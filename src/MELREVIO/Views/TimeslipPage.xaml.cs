/*
 * Xamarin.Forms page with no logic of its own; its content is defined in XAML.
 */
using Xamarin.Forms;

namespace MELREVIO.Views
{
    public partial class TimeslipPage : ContentPage
    {
        public TimeslipPage()
        {
            // Generated from the paired XAML file; builds the page's controls.
            InitializeComponent();
        }
    }
}
