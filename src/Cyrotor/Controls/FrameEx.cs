/*
 * Frame subclass with two bindable properties. InnerBackground is forwarded to the frame's own
 * BackgroundColor each time it changes. BorderWidth holds a double that defaults to 1.0.
 */
using Xamarin.Forms;

namespace Cyrotor.Controls
{
    /// <summary>
    /// Frame with a border width and an inner background colour.
    /// </summary>
    public class FrameEx : Frame
    {
        public static readonly BindableProperty BorderWidthProperty =
            BindableProperty.Create("BorderWidth", typeof(double), typeof(FrameEx), 1.0);

        public static readonly BindableProperty InnerBackgroundProperty =
            BindableProperty.Create("InnerBackground", typeof(Color), typeof(FrameEx), Color.Default,
                propertyChanged: OnInnerBackgroundChanged);

        public double BorderWidth
        {
            get { return (double)GetValue(BorderWidthProperty); }
            set { SetValue(BorderWidthProperty, value); }
        }

        public Color InnerBackground
        {
            get { return (Color)GetValue(InnerBackgroundProperty); }
            set { SetValue(InnerBackgroundProperty, value); }
        }

        /// <summary>
        /// Runs only on change, so the default Color.Default leaves BackgroundColor untouched until
        /// InnerBackground is set to another colour.
        /// </summary>
        static void OnInnerBackgroundChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((FrameEx)bindable).BackgroundColor = (Color)newValue;
        }
    }
}
