using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MELREVIO.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class TimeclockPage : ContentPage
	{
		public TimeclockPage ()
		{
			InitializeComponent ();
		}

		internal DataTemplate CreateTimeslipTemplate ()
		{
			return new DataTemplate (CreateTimeslipViewCell);
		}

		private object CreateTimeslipViewCell ()
		{
			var grid = new Grid ();
			grid.RowDefinitions.Add (new RowDefinition { Height = GridLength.Auto });
			grid.RowDefinitions.Add (new RowDefinition { Height = GridLength.Auto });
			// Nothing is placed in this row, so it only adds a fixed 2-unit gap under each slip.
			grid.RowDefinitions.Add (new RowDefinition { Height = new GridLength (2) });
			// Star weights total 1.0, so a 400-wide cell splits 140, 20, 120, 120; column 1 stays
			// empty as a gutter.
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
			// Task spans the clock and hours columns below it.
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

		/// <summary>
		/// Page resources win over application resources; a missing key or a non-Style value yields
		/// null, leaving the label's default look.
		/// </summary>
		private Style FindStyle (string key)
		{
			object value;
			if (Resources != null && Resources.TryGetValue (key, out value))
				return value as Style;
			if (Application.Current != null && Application.Current.Resources != null
				&& Application.Current.Resources.TryGetValue (key, out value))
				return value as Style;
			return null;
		}
	}
}
