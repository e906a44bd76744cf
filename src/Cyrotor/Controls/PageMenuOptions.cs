/*
 * Shows a column of buttons laid out in an AbsoluteLayout using proportional bounds. A toggle
 * button sits at the top. Pressing it reveals one hidden button per CommandableListItem in
 * ItemsSource and stretches the column to fit them. Pressing the toggle again, or pressing any
 * option, hides the options and shrinks the column back to one button's height. Expanded and
 * collapsed heights are fractions of the screen height. They are recomputed each time ItemsSource
 * changes.
 */
using Cyrotor.Interfaces;
using System;
using System.Collections;
using System.Collections.Generic;
using Xamarin.Forms;

namespace Cyrotor.Controls
{
	public class PageMenuOptions : StackLayout
	{
		


		//---------------------
		Button _btnShowOptions;
		/// <summary>
		/// True between ShowOptions and ClearOptions, and decides which of the two the toggle
		/// button calls.
		/// </summary>
		bool _optionsAreVisible;
		/// <summary>
		/// Both heights are fractions of the screen height, because the layout flags are All. Both
		/// stay zero until ItemsSource is first set.
		/// </summary>
		double _expandedHeight;
		double _collapsedHeight;
		List<Button> optionsBtnList = new List<Button>();


		double _width;
		double _xPos;
		double _btnHeight;

		//----------------------------
		public PageMenuOptions ()
		{
			// With All flags, every bounds set later are proportions of the parent. So _xPos 0.99
			// pins the column near the right edge, and _width 0.25 takes a quarter of the parent's
			// width.
			AbsoluteLayout.SetLayoutFlags(this, AbsoluteLayoutFlags.All);
			Padding = new Thickness(2, 2, 2, 2);
			Spacing = 12;
			BackgroundColor = Color.Transparent;


			// Example: with _charHeight 20, _btnHeight is 56. The toggle is then 28 high on
			// tablets and about 25.5 on phones, while the menu heights still use the full 56.
			_btnHeight = 2.8 * ApplicationGlobal._charHeight;

			//-----------------------
			_width = 0.25;
			var btnHeight = _btnHeight/2;
			if (Device.Idiom == TargetIdiom.Phone) {
				_width = 0.3;
				btnHeight = _btnHeight / 2.2;
			}

			_xPos = 0.99;

			//-----------------------
			_btnShowOptions = new Button { 
				Text =  "\uF141",  
				Style = (Style)Application.Current.Resources["ButtonImageStyle"],
				WidthRequest = (int)ApplicationGlobal._charWidth * 9,
				HeightRequest = btnHeight,
				HorizontalOptions = LayoutOptions.End,
			};
			_btnShowOptions.BackgroundColor = ApplicationGlobal._accentColor; 
			_btnShowOptions.BorderColor = ApplicationGlobal._accentColor; 
			_btnShowOptions.Clicked += btnShowOptions_Click;
			Children.Add(_btnShowOptions);

		}

		//-------------------------
		void btnShowOptions_Click(System.Object sender, System.EventArgs e)
		{
			// A disabled control ignores taps. OnPropertyChanged dims the toggle to 0.65 opacity
			// in that state.
			if (IsEnabled == false) {
				return;
			}

			if (_optionsAreVisible) {
				ClearOptions ();
			} else {
				ShowOptions ();
			}
		}

		//-------------------------
		void OptionBtn_Clicked (System.Object sender, System.EventArgs e)
		{
			// The option's own Command runs through the button's Command property. This handler
			// only collapses the menu.
			ClearOptions ();
		}


		//---------------------
		void ShowOptions()
		{
			foreach (var button in optionsBtnList) {
				button.IsVisible = true;
			}
			_optionsAreVisible = true;
			// The expanded height leaves room for every option plus the toggle row.
			AbsoluteLayout.SetLayoutBounds(this, new Rectangle(_xPos, 0.0, _width, _expandedHeight));
		}

		//---------------------
		void ClearOptions()
		{
			BackgroundColor = Color.Transparent;
			_optionsAreVisible = false;

			foreach (var button in optionsBtnList)
			{
				button.IsVisible = false;
			}

			AbsoluteLayout.SetLayoutBounds(this, new Rectangle(_xPos, 0.0, _width, _collapsedHeight));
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

			if (propertyName == VisualElement.IsEnabledProperty.PropertyName) {
				if (IsEnabled) {
					_btnShowOptions.Opacity = 1.0;
				}
				else {
					_btnShowOptions.Opacity = 0.65;
				}
			}
			else if (propertyName == ItemsSourceProperty.PropertyName) {
				// The previous source's buttons go first, so a new source is not shown twice.
				foreach (var oldButton in optionsBtnList) {
					oldButton.Clicked -= OptionBtn_Clicked;
					Children.Remove(oldButton);
				}
				optionsBtnList.Clear();
				// Each item is cast to CommandableListItem, so a source holding any other type
				// throws at this loop.
				foreach (CommandableListItem item in ItemsSource)
				{
					var optionButton = new Button {
						Text = item.ItemText, 
						IsVisible = false, 
						Style = (Style)Application.Current.Resources["ButtonImageStyle"],
						Command = item.Command,
					};
					optionButton.Clicked += OptionBtn_Clicked;
					Children.Add(optionButton);
					optionsBtnList.Add(optionButton);
				} 

				// Example: 3 items with _btnHeight 56 give 224. A 1920-pixel display at scale 3
				// gives 640, so _expandedHeight is 0.35 and _collapsedHeight is 0.0875.
				double optionsHeight = (optionsBtnList.Count + 1) * _btnHeight;
				double height = ApplicationGlobal._displayHeightPixels / ApplicationGlobal._displayScale;
				_expandedHeight = optionsHeight / height;

				_collapsedHeight = _btnHeight / height;

				// New option buttons start hidden, so the column is sized to the collapsed height.
				AbsoluteLayout.SetLayoutBounds(this, new Rectangle(_xPos, 0.0, _width, _collapsedHeight));
			}
		}
	}
}
