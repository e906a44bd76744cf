/*
 * Holds one option's text, command and text colour; each setter goes through SetProperty, which
 * raises PropertyChanged only when the value changes, so buttons bound to ItemText and Command, as
 * MenuOptions builds them, follow later edits.
 */
using Prism.Mvvm;
using System.Windows.Input;
using Xamarin.Forms;

namespace Cyrotor.Interfaces
{
    /// <summary>
    /// A text with the command it runs, as shown by the menu controls.
    /// </summary>
    public class CommandableListItem : BindableBase
    {
        private string _itemText;
        private ICommand _command;
        /// <summary>
        /// Color.Default keeps the platform's usual text colour until a colour is set.
        /// </summary>
        private Color _itemTextColor = Color.Default;

        public string ItemText
        {
            get { return _itemText; }
            set { SetProperty(ref _itemText, value); }
        }

        public ICommand Command
        {
            get { return _command; }
            set { SetProperty(ref _command, value); }
        }

        public Color ItemTextColor
        {
            get { return _itemTextColor; }
            set { SetProperty(ref _itemTextColor, value); }
        }
    }
}
