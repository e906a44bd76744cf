/*
 * A Xamarin.Forms page whose code only builds the layout declared in its XAML.
 */
namespace MELREVIO.Views
{
    using Cyrotor.Interfaces.ArgsReturn;
    using Cyrotor.Services;
    using Cyrotor.Views;
    using Xamarin.Forms;

    using Xamarin.Forms.Xaml;

    public partial class StopServiceListPage : ContentPage
    {

        /** Constructs the stop service list page. */
        public StopServiceListPage()
        {
            // Creates the controls declared in the XAML; without this call the page shows nothing.
            InitializeComponent();
        }
    }
}
