/*
 * Shows a full-screen, half-transparent overlay holding a framed form with a header, a search bar,
 * a list and a Done label. ItemsSource holds the full set of ISelectableListItem values. ItemsList
 * is the collection the ListView actually shows, and it is refilled from that full set whenever
 * the source or the search text changes. When the source raises collection change notifications,
 * its additions and removals are copied into ItemsList. Picking a row runs ItemSelectedCommand
 * with the picked item. In single-select mode a pick or a tap on the overlay hides the form;
 * otherwise only Done hides it.
 */
using Cyrotor.Interfaces;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;


namespace Cyrotor.Controls
{
	public class SelectionList : ContentView
	{
		//---------------------
		public static BindableProperty ItemsListProperty
			= BindableProperty.Create(
				propertyName: "ItemsList",
				returnType: typeof(ObservableCollection<ISelectableListItem>),
				declaringType: typeof(SelectionList),
				defaultValue: default(ObservableCollection<ISelectableListItem>),
				defaultBindingMode: BindingMode.TwoWay
			);
		/// <summary>
		/// CreateForm sets this to a fresh collection and binds the ListView to it. Any edit made
		/// here shows up directly in the list.
		/// </summary>
		public ObservableCollection<ISelectableListItem> ItemsList {
			get { return (ObservableCollection<ISelectableListItem>)GetValue(ItemsListProperty); }
			set { SetValue(ItemsListProperty, value); }
		}

		//---------------------
		public static readonly BindableProperty ItemSelectedCommandProperty
			= BindableProperty.Create(
				propertyName: nameof(ItemSelectedCommand),
				returnType: typeof(ICommand),
				declaringType: typeof(SelectionList),
				defaultValue: default(ICommand),
				defaultBindingMode: BindingMode.OneWay);
		public ICommand ItemSelectedCommand {
			get { return GetValue(ItemSelectedCommandProperty) as ICommand; }
			set { SetValue(ItemSelectedCommandProperty, value); }
		}

		//----------------------
		public static readonly BindableProperty FormHeaderTextProperty =
			BindableProperty.Create(propertyName: "FormHeaderText",
				returnType: typeof(string),
				declaringType: typeof(SelectionList),
				defaultValue: string.Empty,
				defaultBindingMode: BindingMode.TwoWay,
				validateValue: null,
				propertyChanged: OnFormHeaderTextPropertyChanged);

		public string FormHeaderText {
			get { return (string)GetValue(FormHeaderTextProperty); }
			set { SetValue(FormHeaderTextProperty, value); }
		}

		static void OnFormHeaderTextPropertyChanged(BindableObject bindable, Object oldValue, Object newValue)
		{
			SelectionList list = (SelectionList)bindable;
			list.FormHeaderText = (string)newValue;
			// Example: "Colors" gives the header "Select from Colors".
			list._headerLabel.Text = "Select from " + list.FormHeaderText;
		}


		//---------------------
		public static BindableProperty ItemsSourceProperty
			= BindableProperty.Create(
				propertyName: "ItemsSource",
				returnType: typeof(IEnumerable),
				declaringType: typeof(SelectionList),
				defaultValue: null,
				defaultBindingMode: BindingMode.TwoWay,
				validateValue: null,
				propertyChanged: OnItemsSourcePropertyChanged
			);

		public IEnumerable ItemsSource {
			get { return (IEnumerable)GetValue(ItemsSourceProperty); }
			set { SetValue(ItemsSourceProperty, value); }
		}

		//----------------------
		static void OnItemsSourcePropertyChanged(BindableObject bindable, Object oldValue, Object newValue)
		{
			SelectionList list = (SelectionList)bindable;

			// The subscription moves from the old source to the new one, so only the current
			// source feeds changes into ItemsList.
			var oldValueCollection = oldValue as INotifyCollectionChanged;
			if (oldValueCollection != null) 
			{
				oldValueCollection.CollectionChanged -= list.CollectionChanged;
			}

			var newValueCollection = newValue as INotifyCollectionChanged;
			if (newValueCollection != null) 
			{
				newValueCollection.CollectionChanged += list.CollectionChanged;
			}
		}

		//--------------------
		IEnumerable<ISelectableListItem> _allItemsList;
		/// <summary>
		/// Reset empties only the shown list. _allItemsList is the source itself, so it already
		/// reflects the change.
		/// </summary>
		void CollectionChanged(object sender, NotifyCollectionChangedEventArgs args) 
		{
			if (args.Action == NotifyCollectionChangedAction.Reset)
			{
				ItemsList.Clear();
				return;
			}

			if (args.NewItems != null) 
			{
				foreach (var item in args.NewItems)
					ItemsList.Add(item as ISelectableListItem);
				// With search text the shown list is filtered again, so it keeps only matches.
				if (!String.IsNullOrEmpty (SearchText))
					FilterItemsList();
			}

			// Items that are not currently shown, for instance ones hidden by the filter, are
			// simply not found and are skipped.
			if (args.OldItems != null) 
			{
				foreach (var item in args.OldItems)
					ItemsList.Remove(item as ISelectableListItem);
			}
		}

		//---------------------------
		public static readonly BindableProperty IsRevealedProperty =
			BindableProperty.Create(
				propertyName: "IsRevealed",
				returnType: typeof(bool),
				declaringType: typeof(SelectionList),
				defaultValue: false,
				defaultBindingMode: BindingMode.TwoWay
			);


		//----------------------
		public bool IsRevealed {
			get { return (bool)GetValue(IsRevealedProperty); }
			set { SetValue(IsRevealedProperty, value); }
		}


		//---------------------------
		public static readonly BindableProperty IsSingleSelectProperty =
			BindableProperty.Create(
				propertyName: "IsSingleSelect",
				returnType: typeof(bool),
				declaringType: typeof(SelectionList),
				defaultValue: false,
				defaultBindingMode: BindingMode.TwoWay
			);
		//----------------------
		public bool IsSingleSelect {
			get { return (bool)GetValue(IsSingleSelectProperty); }
			set { SetValue(IsSingleSelectProperty, value); }
		}

		//---------------------------
		protected override void OnPropertyChanged(string propertyName)
		{
			base.OnPropertyChanged(propertyName);

			if (propertyName == IsRevealedProperty.PropertyName) {
				// The form starts hidden in CreateForm and appears only when IsRevealed becomes
				// true.
				IsVisible = IsRevealed;
				return;
			}

			if (propertyName == IsSingleSelectProperty.PropertyName) {
				// Done is needed only in multi-select, since single-select closes as soon as an
				// item is picked.
				_okButton.IsVisible = !IsSingleSelect;
				return;
			}

			if (propertyName == ItemsSourceProperty.PropertyName) {
				// The source must also be an IEnumerable<ISelectableListItem>. This reference is
				// the base that every refill and filter reads from.
				_allItemsList = (IEnumerable<ISelectableListItem>)ItemsSource;
				ShowItems();
				return;
			}

			if (propertyName == ItemsListProperty.PropertyName) {
				return;
			}
		}

		//-------------------
		public double FontSize {
			get { return (double)GetValue(FontSizeProperty); }
			set { SetValue(FontSizeProperty, value); }
		}
		//-------------------
		public static readonly BindableProperty FontSizeProperty =
			BindableProperty.Create(propertyName: "FontSizeProperty",
				returnType: typeof(double),
				declaringType: typeof(SelectionList),
				defaultValue: 30.0,
				defaultBindingMode: BindingMode.OneWay,
				validateValue: null,
				propertyChanged: OnFontSizeChanged);

		static void OnFontSizeChanged(BindableObject bindable, Object oldValue, Object newValue)
		{
		}


		//---------------------
		StackLayout _slForm;
		Label _headerLabel;
		SearchBar _searchBar;
		ListView _selectionsLV;
		LabelEx _okButton;

		//---------------------
		string SearchText = "";
		/// <summary>
		/// Time of the last accepted selection. It starts at construction, so a pick within two
		/// seconds of creating the control is dropped.
		/// </summary>
		DateTime dtLast = DateTime.Now;

		//---------------------
		public SelectionList()
		{
			// Bounds 0,0,1,1 with All flags cover the whole parent. #80000000 is black at half
			// opacity, which dims the page behind.
			AbsoluteLayout.SetLayoutBounds(this, new Rectangle(0, 0, 1, 1));
			AbsoluteLayout.SetLayoutFlags(this, AbsoluteLayoutFlags.All);
			Padding = new Thickness(10, 10, 10, 10);
			BackgroundColor = Color.FromHex("#80000000");

			CreateForm();

			var tapRecognizer = new TapGestureRecognizer();
			// A tap on the overlay closes the form only in single-select mode.
			tapRecognizer.Tapped += _tap2DismissRecognizer_Tapped;
			GestureRecognizers.Add(tapRecognizer);
		}

		//---------------------
		void _tap2DismissRecognizer_Tapped(object sender, EventArgs e)
		{
			if (IsSingleSelect) {
				IsRevealed = false;
			}
		}

		//----------------------
		void CreateForm ()
		{
			// The collection must exist before the ListView is bound to it further down.
			ItemsList = new ObservableCollection<ISelectableListItem>();

			//-------------------
			var _frame = new FrameEx {
				OutlineColor = ApplicationGlobal._darkColor,
				BorderWidth = 2, 
				Padding = new Thickness(4, 4, 4, 4),
				InnerBackground = ApplicationGlobal._darkColor,
				WidthRequest = ApplicationGlobal._charWidth * 36, 
				HeightRequest = ApplicationGlobal._charHeight * 20,
				HorizontalOptions = LayoutOptions.End,
				VerticalOptions = LayoutOptions.CenterAndExpand,
			};

			_slForm = new StackLayout {
				BackgroundColor = Color.White,
				Padding = new Thickness (2, 2, 2, 2),
				Spacing = 4,

			};

			_headerLabel = new Label { 
				Style = (Style)Application.Current.Resources["LabelSubtitleSmallStyle"],
				HorizontalTextAlignment = TextAlignment.Center,
				Text = "...The Header...",
				WidthRequest = ApplicationGlobal._charWidth * 30,
			};

			//-----------------------------
			_searchBar = new SearchBar {
				FontSize = ApplicationGlobal._standardFontSize,
				Placeholder="Search",
				CancelButtonColor = Color.Red,
				WidthRequest = ApplicationGlobal._charWidth * 30

			};
			_searchBar.TextChanged += _searchBar_TextChanged;
	

			//-----------------------------
			_selectionsLV = new ListView { 
				BackgroundColor = ApplicationGlobal._bgColor,
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				VerticalOptions = LayoutOptions.CenterAndExpand,
				RowHeight = (int)(ApplicationGlobal._charHeight + 12),
				HeightRequest = (ApplicationGlobal._charHeight + 12)* 10
			}; 
			_selectionsLV.ItemTemplate = new DataTemplate (typeof(SelectorListViewCell));
			_selectionsLV.ItemsSource = ItemsList;
			_selectionsLV.ItemSelected += _selectionsLV_ItemSelected;

			//----------------------------
			_okButton = new LabelEx {
				Style = (Style)Application.Current.Resources["LabelImageLargeStyle"],
				Text =  "Done", 
				Command = new Command(OkTapped),
				HorizontalOptions = LayoutOptions.Center,
			};

			//---------------------
			_slForm.Children.Add(_headerLabel);
			_slForm.Children.Add(_searchBar);
			_slForm.Children.Add(_selectionsLV);
			_slForm.Children.Add(_okButton);

			//--------------------
			IsVisible = false;
			_frame.Content = _slForm;
			Content = _frame;
		}

		//---------------------
		void _searchBar_TextChanged (object sender, TextChangedEventArgs e)
		{
			// SearchText changes only when the text really differs, but the list is rebuilt in
			// either case.
			if (e.OldTextValue != e.NewTextValue) {
				SearchText = e.NewTextValue;
			}
			ShowItems();
		}

		//--------------------
		void ShowItems ()
		{
			// With no search text, every source item is shown in source order.
			if (!String.IsNullOrEmpty (SearchText)) {
				FilterItemsList();
			} else {
				ItemsList.Clear();
				foreach (var item in _allItemsList)
					ItemsList.Add(item);
			}
		}

		//--------------------
		void FilterItemsList()
		{
			// The leading space on both sides restricts matches to word starts. Example: "ap"
			// becomes " ap", which matches " green apple" and " apple" but not " grape".
			var searchText = " " + SearchText.ToLower();
			var items = _allItemsList.Where (item => (" " + item.DisplayText.ToLower()).Contains (searchText));

			ItemsList.Clear();
			foreach (var item in items)
				ItemsList.Add(item);
		}

		//--------------------
		void _selectionsLV_ItemSelected (object sender, SelectedItemChangedEventArgs e)
		{
			//-- dt prevents double selection
			var dtNow = DateTime.Now;
			// Example: a pick accepted at 10:00:00 blocks another at 10:00:01.5, because 10:00:02
			// is later than that. The highlight is cleared and the call returns.
			if ( dtLast.AddSeconds(2.0) > dtNow ) {
				_selectionsLV.SelectedItem = null;
				return;
			} else {
				dtLast = dtNow;
			}

			var item = e.SelectedItem as ISelectableListItem;
			// Clearing the highlight leaves the same row free to be picked again later.
			_selectionsLV.SelectedItem = null; 

				if (item != null) {
                    // The command receives the picked item itself as its parameter.
                    if (ItemSelectedCommand != null) {
						ItemSelectedCommand.Execute(item);
					}

					if (IsSingleSelect){
						IsRevealed = false;
					}
				}
		}


		//---------------------
		void OkTapped()
		{
			// Done hides the form whatever the selection mode.
			IsRevealed = false;
		}


	}
}
