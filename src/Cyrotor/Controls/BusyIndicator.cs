/*
 * Full-page busy overlay. The constructor sizes it to cover its AbsoluteLayout parent, builds a
 * centred stack of indicator and label, and starts hidden. OnPropertyChanged mirrors IsBusy into
 * both the visibility and the indicator's running state, and copies BusyText into the label, so
 * bindings on these two properties drive everything.
 */
using Xamarin.Forms;

namespace Cyrotor.Controls
{
    /// <summary>
    /// Overlay that covers its AbsoluteLayout parent while IsBusy, with a running indicator and
    /// BusyText. Covering the page also keeps taps from reaching it.
    /// </summary>
    public class BusyIndicator : ContentView
    {
        public static readonly BindableProperty IsBusyProperty =
            BindableProperty.Create("IsBusy", typeof(bool), typeof(BusyIndicator), false);

        public static readonly BindableProperty BusyTextProperty =
            BindableProperty.Create("BusyText", typeof(string), typeof(BusyIndicator), string.Empty);

        ActivityIndicator _activityIndicator;
        Label _busyLabel;

        public BusyIndicator()
        {
            // Proportional bounds 0,0,1,1 with AbsoluteLayoutFlags.All give the full width and
            // height of the parent.
            AbsoluteLayout.SetLayoutBounds(this, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(this, AbsoluteLayoutFlags.All);
            // ARGB hex with alpha 0x40 over black: a lighter dim than a half-transparent one.
            BackgroundColor = Color.FromHex("#40000000");

            _activityIndicator = new ActivityIndicator
            {
                Color = ApplicationGlobal._accentColor,
                IsRunning = false
            };

            _busyLabel = new Label
            {
                HorizontalTextAlignment = TextAlignment.Center,
                TextColor = Color.White
            };

            Content = new StackLayout
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Children = { _activityIndicator, _busyLabel }
            };

            // Starts hidden to match IsBusy's default of false, since the change handler runs only
            // when the value changes.
            IsVisible = false;
        }

        public bool IsBusy
        {
            get { return (bool)GetValue(IsBusyProperty); }
            set { SetValue(IsBusyProperty, value); }
        }

        public string BusyText
        {
            get { return (string)GetValue(BusyTextProperty); }
            set { SetValue(BusyTextProperty, value); }
        }

        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            if (propertyName == IsBusyProperty.PropertyName)
            {
                IsVisible = IsBusy;
                _activityIndicator.IsRunning = IsBusy;
            }
            else if (propertyName == BusyTextProperty.PropertyName)
            {
                // BusyText defaults to empty, so the label stays blank until a different text is
                // set.
                _busyLabel.Text = BusyText;
            }
        }
    }
}
