/*
 * Tappable label. The constructor attaches a TapGestureRecognizer, and its handler runs Command
 * with the current CommandParameter. This lets a bound label act as a button.
 */
using System.Windows.Input;
using Xamarin.Forms;

namespace Cyrotor.Controls
{
    /// <summary>
    /// Label that runs Command with CommandParameter when tapped.
    /// </summary>
    public class LabelEx : Label
    {
        public static readonly BindableProperty CommandProperty =
            BindableProperty.Create("Command", typeof(ICommand), typeof(LabelEx));

        public static readonly BindableProperty CommandParameterProperty =
            BindableProperty.Create("CommandParameter", typeof(object), typeof(LabelEx));

        public LabelEx()
        {
            // Added once per label in the constructor, so every instance responds to taps.
            var tapRecognizer = new TapGestureRecognizer();
            tapRecognizer.Tapped += TapRecognizer_Tapped;
            GestureRecognizers.Add(tapRecognizer);
        }

        public ICommand Command
        {
            get { return GetValue(CommandProperty) as ICommand; }
            set { SetValue(CommandProperty, value); }
        }

        public object CommandParameter
        {
            get { return GetValue(CommandParameterProperty); }
            set { SetValue(CommandParameterProperty, value); }
        }

        void TapRecognizer_Tapped(object sender, System.EventArgs e)
        {
            // A null Command or a CanExecute of false makes the tap do nothing; both calls receive
            // the CommandParameter value current at tap time.
            if ((Command != null) && Command.CanExecute(CommandParameter))
                Command.Execute(CommandParameter);
        }
    }
}
