/*
 * A settings page that hides the navigation bar's back button on every platform except UWP and
 * handles the hardware back button itself.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Prism.Navigation;
using Cyrotor.Controls;
using Cyrotor.Views;

namespace MELREVIO.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SettingsPage : ModalPage
    {
        public SettingsPage()
        {
            InitializeComponent();

            if (Device.RuntimePlatform != "UWP")
            {
                NavigationPage.SetHasBackButton(this, false);
            }
        }

        protected override bool OnBackButtonPressed ()
        {
            // Returning true marks the back press as handled, so Xamarin.Forms does not run its
            // default pop navigation.
            return true;
        }

    }
}
