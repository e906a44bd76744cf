/*
 * Code-behind of the main page: each time the page appears, it calls ViewIsAppearing with an empty
 * argument on its MainPageViewModel binding context.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MELREVIO.ViewModels;

namespace MELREVIO.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainPage : ContentPage
    {
        public MainPage()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            MainPageViewModel vm = BindingContext as MainPageViewModel;
            if (vm != null)
            {
                vm.ViewIsAppearing("");
            }
        }
    }
}
