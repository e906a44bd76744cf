/*
 * Code-behind for a Xamarin.Forms page whose XAML layout is compiled at build time.
 */
using Prism.Mvvm;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MELREVIO.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TimeslipListPage : ContentPage
    {
        public TimeslipListPage()
        {
            // Builds the controls declared in XAML; without this call the page stays empty.
            InitializeComponent();
        }
    }
}
