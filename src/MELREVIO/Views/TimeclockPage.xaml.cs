/*
 * Builds the row layouts for the timeclock page's list views in code, rather than in markup. The
 * navigation-aware constructor installs a per-row factory on `_timeclockItemsLV`. Each row shows a
 * name and task beside clock-in and clock-out buttons. Those buttons run commands from the list's
 * binding context and pass the row's own item as the parameter. A second factory lays out timeslip
 * rows, and two helpers resolve styles and translated text for both.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Prism.Navigation;
using MELREVIO.Models;
using MELREVIO.ViewModels;
using Cyrotor.Services;

namespace MELREVIO.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TimeclockPage : ContentPage
    {
        /// <summary>
        /// Set only by the navigation-aware constructor; the parameterless one leaves it null.
        /// </summary>
        INavigationService _nav;
		/// <summary>
		/// Runs only the markup setup and assigns no item template to `_timeclockItemsLV`.
		/// </summary>
		public TimeclockPage ()
		{
			InitializeComponent ();
		}

		/// <summary>
		/// Wraps the timeslip row factory in a template, so every realized row gets its own freshly
		/// built grid.
		/// </summary>
		internal DataTemplate CreateTimeslipTemplate ()
		{
			return new DataTemplate (CreateTimeslipViewCell);
		}

		private object CreateTimeslipViewCell ()
		{
			// Two auto-height text rows sit above a fixed 2-unit row that holds no child and only
			// adds spacing. Star widths split the space in ratio; in a 400-unit-wide row, before
			// spacing, the columns get 140, 20, 120 and 120.
			var grid = new Grid ();
			grid.RowDefinitions.Add (new RowDefinition { Height = GridLength.Auto });
			grid.RowDefinitions.Add (new RowDefinition { Height = GridLength.Auto });
			grid.RowDefinitions.Add (new RowDefinition { Height = new GridLength (2) });
			grid.ColumnDefinitions.Add (new ColumnDefinition { Width = new GridLength (.35, GridUnitType.Star) });
			grid.ColumnDefinitions.Add (new ColumnDefinition { Width = new GridLength (.05, GridUnitType.Star) });
			grid.ColumnDefinitions.Add (new ColumnDefinition { Width = new GridLength (.30, GridUnitType.Star) });
			grid.ColumnDefinitions.Add (new ColumnDefinition { Width = new GridLength (.30, GridUnitType.Star) });

			var crewmemberLabel = new Label { Style = FindStyle ("LabelSubtitleSmallStyle") };
			crewmemberLabel.SetBinding (Label.TextProperty, "Crewmember");
			Grid.SetRow (crewmemberLabel, 0);
			Grid.SetColumn (crewmemberLabel, 0);
			grid.Children.Add (crewmemberLabel);

			var taskLabel = new Label { Style = FindStyle ("LabelSubtitleSmallStyle") };
			taskLabel.SetBinding (Label.TextProperty, "Task");
			Grid.SetRow (taskLabel, 0);
			Grid.SetColumn (taskLabel, 2);
			// Spanning columns 2 and 3 gives the task the same width as the clock text and hours
			// below it combined.
			Grid.SetColumnSpan (taskLabel, 2);
			grid.Children.Add (taskLabel);

			var clockInOutLabel = new Label { Style = FindStyle ("LabelSmallStyle") };
			clockInOutLabel.SetBinding (Label.TextProperty, "ClockInOutText");
			Grid.SetRow (clockInOutLabel, 1);
			Grid.SetColumn (clockInOutLabel, 2);
			grid.Children.Add (clockInOutLabel);

			var hoursLabel = new Label { Style = FindStyle ("LabelSmallStyle") };
			hoursLabel.SetBinding (Label.TextProperty, "HoursMinText");
			Grid.SetRow (hoursLabel, 1);
			Grid.SetColumn (hoursLabel, 3);
			grid.Children.Add (hoursLabel);

			return new ViewCell { View = grid };
		}

        public TimeclockPage(INavigationService nav)
        {
            InitializeComponent();
            _nav = nav;
            // The factory is called for each realized cell, so controls are never shared between
            // rows.
            _timeclockItemsLV.ItemTemplate = new DataTemplate(CreateTimeclockItemCell);
        }

        object CreateTimeclockItemCell()
        {
            var timeclockItemViewCell = new ViewCell();

            var grid = new Grid();
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            // The grid has a fixed 4-unit third row with no child. Its star widths
            // .5/.05/.2/.05/.2 put the name and task in half the width and each button in a fifth.
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(4) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(.5, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(.05, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(.2, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(.05, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(.2, GridUnitType.Star) });

            var nameLabel = new Label();
            nameLabel.SetBinding(Label.TextProperty, "Name");
            nameLabel.Style = FindStyle("LabelMediumStyle");
            // The text colour comes from the item, so the name's colour follows whatever
            // `ClockStatusColor` yields for that row.
            nameLabel.SetBinding(Label.TextColorProperty, "ClockStatusColor");
            Grid.SetRow(nameLabel, 0);
            Grid.SetColumn(nameLabel, 0);
            grid.Children.Add(nameLabel);

            var taskLabel = new Label();
            taskLabel.SetBinding(Label.TextProperty, "ActiveTimeslip.Task");
            taskLabel.Style = FindStyle("LabelSmallStyle");
            taskLabel.HorizontalTextAlignment = TextAlignment.Center;
            Grid.SetRow(taskLabel, 1);
            Grid.SetColumn(taskLabel, 0);
            grid.Children.Add(taskLabel);

            var clockInButton = new Button();
            clockInButton.Style = FindStyle("ButtonStartStyle");
            clockInButton.HeightRequest = 36;
            clockInButton.Text = Translate("CLOCK_IN");
            // The button's context is rebound to the list's context, so `ClockInCommand` on the
            // next line resolves there and not on the row item.
            clockInButton.SetBinding(BindableObject.BindingContextProperty, new Binding("BindingContext", source: _timeclockItemsLV));
            clockInButton.SetBinding(Button.CommandProperty, "ClockInCommand");
            // The explicit source is the cell, so the parameter is still the row item despite the
            // rebinding above.
            clockInButton.SetBinding(Button.CommandParameterProperty, new Binding("BindingContext", source: timeclockItemViewCell));
            Grid.SetRow(clockInButton, 0);
            // Spanning both text rows centres the button beside the name and task.
            Grid.SetRowSpan(clockInButton, 2);
            Grid.SetColumn(clockInButton, 2);
            grid.Children.Add(clockInButton);

            var clockOutButton = new Button();
            clockOutButton.Style = FindStyle("ButtonStopStyle");
            clockOutButton.HeightRequest = 36;
            clockOutButton.Text = Translate("CLOCK_OUT");
            clockOutButton.SetBinding(BindableObject.BindingContextProperty, new Binding("BindingContext", source: _timeclockItemsLV));
            clockOutButton.SetBinding(Button.CommandProperty, "ClockOutCommand");
            clockOutButton.SetBinding(Button.CommandParameterProperty, new Binding("BindingContext", source: timeclockItemViewCell));
            Grid.SetRow(clockOutButton, 0);
            Grid.SetRowSpan(clockOutButton, 2);
            Grid.SetColumn(clockOutButton, 4);
            grid.Children.Add(clockOutButton);

            timeclockItemViewCell.View = grid;
            return timeclockItemViewCell;
        }

        /// <summary>
        /// Page resources win over application resources. A non-Style value makes the cast throw,
        /// and a key missing from both throws from the application dictionary indexer.
        /// </summary>
        Style FindStyle(string key)
        {
            object value;
            if (Resources != null && Resources.TryGetValue(key, out value))
                return (Style)value;
            return (Style)Application.Current.Resources[key];
        }

        static string Translate(string key)
        {
            // Builds the markup extension directly and calls it with no service provider, casting
            // its result to a string.
            return (string)new TranslateExtension { Text = key }.ProvideValue(null);
        }
    }
}
