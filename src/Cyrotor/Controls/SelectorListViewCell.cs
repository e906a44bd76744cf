/*
 * Cell template with a single label at the app's standard font size, bound to DisplayText of the
 * cell's BindingContext. It is padded 8 on the left and 4 on the right.
 */
using Xamarin.Forms;

namespace Cyrotor.Controls
{
    /// <summary>
    /// List row showing the DisplayText of an ISelectableListItem.
    /// </summary>
    public class SelectorListViewCell : ViewCell
    {
        public SelectorListViewCell()
        {
            var label = new Label
            {
                FontSize = ApplicationGlobal._standardFontSize,
                VerticalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.CenterAndExpand,
            };
            // The binding is by property name, so any item exposing DisplayText fills the label.
            label.SetBinding(Label.TextProperty, "DisplayText");

            View = new StackLayout
            {
                Padding = new Thickness(8, 0, 4, 0),
                Children = { label }
            };
        }
    }
}
