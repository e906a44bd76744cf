/*
 * Code-behind for a Xamarin.Forms page whose XAML markup is compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MELREVIO.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MaintenancePage : ContentPage
    {
        public MaintenancePage()
        {
            // Builds the controls declared in XAML, so it must run before they are used.
            InitializeComponent();
        }
    }
}
