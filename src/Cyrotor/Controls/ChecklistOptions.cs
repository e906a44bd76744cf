/*
 * Modal checklist overlay. The constructor builds a white form with a header, a scrolling list of
 * rows and OK and Cancel buttons, and keeps it hidden. OnPropertyChanged ties the bindable
 * properties to that form: IsRevealed sets visibility, HeaderText fills the header, and a new
 * ItemsSource rebuilds the rows. Each row binds a label and a switch to one item, so toggles go
 * straight into the source objects. Either button hides the overlay first and then tells
 * CompletionCommand which one was pressed.
 */
using Cyrotor.Interfaces;
using System.Collections;
using System.Windows.Input;
using Xamarin.Forms;

namespace Cyrotor.Controls
{
    /// <summary>
    /// Overlay that fills its AbsoluteLayout parent and shows one switch per item of ItemsSource,
    /// each bound to the item's IsSelected. OK and Cancel hide it and report "OK" or "Cancel" to
    /// CompletionCommand. The rows are rebuilt whenever ItemsSource is replaced.
    /// </summary>
    public class ChecklistOptions : ContentView
    {
        /// <summary>
        /// Items are read as ISelectableListItem; each row binds to DisplayText and, two-way, to
        /// IsSelected.
        /// </summary>
        public static BindableProperty ItemsSourceProperty =
            BindableProperty.Create("ItemsSource", typeof(IEnumerable), typeof(ChecklistOptions));

        /// <summary>
        /// Two-way by default, so OK and Cancel setting IsRevealed to false push the hidden state
        /// back to the bound source.
        /// </summary>
        public static readonly BindableProperty IsRevealedProperty =
            BindableProperty.Create("IsRevealed", typeof(bool),
                typeof(ChecklistOptions), false,
                defaultBindingMode: BindingMode.TwoWay);

        public static readonly BindableProperty CompletionCommandProperty =
            BindableProperty.Create("CompletionCommand", typeof(ICommand), typeof(ChecklistOptions));

        public static readonly BindableProperty HeaderTextProperty =
            BindableProperty.Create("HeaderText", typeof(string), typeof(ChecklistOptions), string.Empty);

        StackLayout _slForm;
        Label _headerLabel;
        StackLayout _slItems;
        StackLayout _slCompletionBtns;
        Button _okButton;
        Button _cancelButton;

        public ChecklistOptions()
        {
            AbsoluteLayout.SetLayoutBounds(this, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(this, AbsoluteLayoutFlags.All);
            this.Padding = new Thickness(10, 10, 10, 10);
            // Half-transparent black dims the page behind.
            this.BackgroundColor = Color.FromHex("#80000000");

            CreateForm();
        }

        void CreateForm()
        {
            _slForm = new StackLayout()
            {
                BackgroundColor = Color.White,
                Padding = 4,
                Spacing = 8,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };

            // The resource indexer throws if LabelSubtitleSmallStyle is missing from the
            // application resources when the control is built.
            _headerLabel = new Label()
            {
                Style = (Style)Application.Current.Resources["LabelSubtitleSmallStyle"],
                HorizontalTextAlignment = TextAlignment.Center,
                Text = "..."
            };

            _slItems = new StackLayout()
            {
                Spacing = 4
            };

            _okButton = new Button()
            {
                Text = "OK",
                Command = new Command(OkTapped)
            };

            _cancelButton = new Button()
            {
                Text = "Cancel",
                Command = new Command(CancelTapped)
            };

            _slCompletionBtns = new StackLayout
            {
                Spacing = 48,
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.Center
            };
            _slCompletionBtns.Children.Add(_okButton);
            _slCompletionBtns.Children.Add(_cancelButton);

            _slForm.Children.Add(_headerLabel);
            // Only the item list scrolls; the header and buttons stay in view.
            _slForm.Children.Add(new ScrollView() { Content = _slItems });
            _slForm.Children.Add(_slCompletionBtns);

            Content = _slForm;

            // Hidden until IsRevealed becomes true.
            IsVisible = false;
        }

        void OkTapped()
        {
            // Hidden before the command runs, so the handler already sees IsRevealed false. The
            // switches wrote their states into the items as they were toggled, so the only
            // difference between the buttons is the string passed.
            IsRevealed = false;

            if (CompletionCommand != null)
                CompletionCommand.Execute("OK");
        }

        void CancelTapped()
        {
            IsRevealed = false;

            if (CompletionCommand != null)
                CompletionCommand.Execute("Cancel");
        }

        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public bool IsRevealed
        {
            get { return (bool)GetValue(IsRevealedProperty); }
            set { SetValue(IsRevealedProperty, value); }
        }

        public ICommand CompletionCommand
        {
            get { return GetValue(CompletionCommandProperty) as ICommand; }
            set { SetValue(CompletionCommandProperty, value); }
        }

        public string HeaderText
        {
            get { return (string)GetValue(HeaderTextProperty); }
            set { SetValue(HeaderTextProperty, value); }
        }

        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            if (propertyName == IsRevealedProperty.PropertyName)
            {
                IsVisible = IsRevealed;
            }
            else if (propertyName == HeaderTextProperty.PropertyName)
            {
                _headerLabel.Text = HeaderText;
            }
            else if (propertyName == ItemsSourceProperty.PropertyName)
            {
                // Runs only when the ItemsSource reference is replaced; adding or removing items
                // in the same collection does not rebuild the rows.
                CreateItemRows();
            }
        }

        void CreateItemRows()
        {
            // Old rows are dropped first, so a null source leaves an empty list.
            _slItems.Children.Clear();
            if (ItemsSource == null)
                return;

            // Every item must implement ISelectableListItem, or the cast throws.
            foreach (ISelectableListItem item in ItemsSource)
            {
                var itemLabel = new Label()
                {
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.StartAndExpand
                };
                itemLabel.SetBinding(Label.TextProperty, "DisplayText");

                var itemSwitch = new Switch()
                {
                    VerticalOptions = LayoutOptions.Center
                };
                itemSwitch.SetBinding(Switch.IsToggledProperty, "IsSelected", BindingMode.TwoWay);

                // Setting BindingContext on the row makes both children's bindings resolve against
                // this item.
                var row = new StackLayout()
                {
                    Orientation = StackOrientation.Horizontal,
                    BindingContext = item
                };
                row.Children.Add(itemLabel);
                row.Children.Add(itemSwitch);
                _slItems.Children.Add(row);
            }
        }
    }
}
