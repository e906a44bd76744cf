using Cyrotor.Interfaces;
using System;
using System.Collections;
using System.Collections.Generic;
using Xamarin.Forms;

namespace Cyrotor.Controls
{
	/// <summary>
	/// Context menu: while IsRevealed it shows one button per CommandableListItem of ItemsSource.
	/// A tap runs the item's command and hides the menu, writing false back to the bound source.
	/// </summary>
	public class MenuOptions : StackLayout
	{
		//---------------------
		List<Button> optionsBtnList = new List<Button>();

		double _width;
		double _xPos;
		double _yPos;
		double _btnHeight;

		//----------------------------
		public MenuOptions ()
		{
			AbsoluteLayout.SetLayoutFlags(this, AbsoluteLayoutFlags.All);
			Padding = new Thickness(4, 4, 4, 4);
			Spacing = 8;
			BackgroundColor = ApplicationGlobal._darkColor;

			_btnHeight = 2.8 * ApplicationGlobal._charHeight;

			_width = 0.4;
			if (Device.Idiom == TargetIdiom.Phone) {
				_width = 0.6;
			}
			_xPos = 0.5;
			_yPos = 0.5;

			// Hidden until IsRevealed becomes true.
			IsVisible = false;
		}

		//-------------------------
		void OptionBtn_Clicked (System.Object sender, System.EventArgs e)
		{
			// The button's Command has already run the option's work.
			IsRevealed = false;
		}

		//----------------------------
		public static BindableProperty ItemsSourceProperty
			= BindableProperty.Create(
				propertyName: "ItemsSource",
				returnType: typeof(IEnumerable),
				declaringType: typeof(MenuOptions),
				defaultValue: null,
				defaultBindingMode: BindingMode.OneWay
			);

		public IEnumerable ItemsSource {
			get { return (IEnumerable)GetValue(ItemsSourceProperty); }
			set { SetValue(ItemsSourceProperty, value); }
		}

		//---------------------------
		public static readonly BindableProperty IsRevealedProperty =
			BindableProperty.Create(
				propertyName: "IsRevealed",
				returnType: typeof(bool),
				declaringType: typeof(MenuOptions),
				defaultValue: false,
				defaultBindingMode: BindingMode.TwoWay
			);

		//---------------------
		public bool IsRevealed
		{
			get { return (bool)GetValue (IsRevealedProperty); }
			set { SetValue(IsRevealedProperty, value); }
		}

		//---------------------------
		protected override void OnPropertyChanged(string propertyName)
		{
			base.OnPropertyChanged(propertyName);

			if (propertyName == IsRevealedProperty.PropertyName) {
				IsVisible = IsRevealed;
			}
			else if (propertyName == ItemsSourceProperty.PropertyName) {
				foreach (var button in optionsBtnList) {
					button.Clicked -= OptionBtn_Clicked;
				}
				optionsBtnList.Clear();
				Children.Clear();

				if (ItemsSource != null) {
					foreach (CommandableListItem item in ItemsSource)
					{
						// Bound to the item, so a later change of its text or command shows here.
						var optionButton = new Button {
							Style = (Style)Application.Current.Resources["ButtonImageStyle"],
							BindingContext = item,
						};
						optionButton.SetBinding(Button.TextProperty, "ItemText");
						optionButton.SetBinding(Button.CommandProperty, "Command");
						optionButton.Clicked += OptionBtn_Clicked;
						Children.Add(optionButton);
						optionsBtnList.Add(optionButton);
					}
				}

				// Height as a fraction of the screen height, as PageMenuOptions does.
				double optionsHeight = optionsBtnList.Count * _btnHeight;
				double height = ApplicationGlobal._displayHeightPixels / ApplicationGlobal._displayScale;
				AbsoluteLayout.SetLayoutBounds(this, new Rectangle(_xPos, _yPos, _width, optionsHeight / height));
			}
		}
	}
}
