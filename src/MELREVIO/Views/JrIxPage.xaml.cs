/*
 * Compiled XAML page that, on disappearing, notifies a ViewModelBase binding context through
 * ViewIsDisappearing before the base handler runs.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Prism.Mvvm;
using Cyrotor.ViewModels;

namespace MELREVIO.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class JrIxPage : ContentPage
	{
		public JrIxPage()
		{
			InitializeComponent();
		}

        protected override void OnDisappearing()
        {
            // A null or non-ViewModelBase binding context is skipped.
            if((BindingContext as ViewModelBase) != null) 
                (BindingContext as ViewModelBase).ViewIsDisappearing();
            base.OnDisappearing();
        }
	}
}
