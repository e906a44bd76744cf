/*
 * Xamarin.Forms page that, when it disappears, tells its binding context it is disappearing if
 * that context is a ViewModelBase, then runs the base handler.
 */
using Prism.Mvvm;
using Prism.Navigation;
using Cyrotor.Controls;
using Cyrotor.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MELREVIO.Views {
  [XamlCompilation(XamlCompilationOptions.Compile)]
  public partial class JrCePage : ContentPage {
    public JrCePage () {
      InitializeComponent();
    }
        protected override void OnDisappearing () {
            // The as cast gives null for a missing or differently typed binding context, so those
            // pages skip the notification.
            var vm = this.BindingContext as ViewModelBase;
            if (vm != null) {
                vm.ViewIsDisappearing();
            }
          base.OnDisappearing();
        }
  }
}
