/*
 * Holds one selectable entry for a horizontal selector: display text, a command and a selection
 * flag. Only SelectorTextColor and SelectorText raise change notifications through SetProperty;
 * the auto-properties do not notify.
 */
using Prism.Mvvm;
using System.Windows.Input;
using Xamarin.Forms;

namespace Cyrotor.Controls
{
    public class HorizontalSelectorItem : BindableBase
    {
        private Color _selectorTextColor;
        private string _selectorText;

        public string DisplayText { get; set; }

        public ICommand Command { get; set; }

        public Color SelectorTextColor
        {
            get { return _selectorTextColor; }
            set { SetProperty(ref _selectorTextColor, value); }
        }

        public string SelectorText
        {
            get { return _selectorText; }
            set { SetProperty(ref _selectorText, value); }
        }

        public bool IsSelected { get; set; }
    }
}
