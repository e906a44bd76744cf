/*
 * A Picker that opens its option list whenever ShowOptions is set to true. It does this by
 * refocusing itself, then puts the flag back to false so that a later true opens it again.
 */
using Xamarin.Forms;

namespace Cyrotor.Controls
{
	public class PickerEx : Picker
	{
		public PickerEx ()
		{
		}

		public bool ShowOptions
		{
			get { return (bool)GetValue(ShowOptionsProperty); }
			set { SetValue(ShowOptionsProperty, value); }
		}

		public static readonly BindableProperty ShowOptionsProperty = BindableProperty.Create (
			propertyName: "ShowOptions",
			returnType: typeof(bool),
			declaringType: typeof(PickerEx),
			defaultValue: true, //don't want to show picker on init 
			defaultBindingMode: BindingMode.TwoWay,
			validateValue: null,
			propertyChanged: OnShowOptionsPropertyChanged);

		//------------------------------------
		static void OnShowOptionsPropertyChanged(BindableObject bindable, object oldValue, object newValue) {

			var picker = (PickerEx)bindable;

			if ((bool)newValue == true) {
				picker.ShowPicker();
			}
			// Setting false re-enters this callback with false, which skips ShowPicker. The flag
			// then rests at false until it is set to true again.
			picker.ShowOptions = false;
		}

		//-------------------------------------------
		public void ShowPicker()
		{
			// Dropping focus first makes the following Focus a real change even when the picker
			// already holds focus.
			Unfocus();
			Focus();
		}

	}
}
