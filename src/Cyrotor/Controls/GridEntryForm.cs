/*
 * Shows a list of items as an editable grid on an overlay, with a header, optional OK and cancel
 * buttons, and an optional row that writes one typed value into every item. ItemsSource and
 * GridEntryColumnDefinitions decide the layout. When either changes, or the source collection
 * raises CollectionChanged, CreateFormGrid tears down the whole grid and rebuilds it from the
 * local EntriesList copy. Cells bind to item properties by each column's PropertyName, and
 * deletions and completion are passed on to bound commands. IsRevealed sets visibility, and
 * IsEnabled is copied onto every generated Entry.
 */
using Prism.Mvvm;
using Cyrotor.Behaviors;
using Cyrotor.Interfaces;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows.Input;
using Xamarin.Forms;

namespace Cyrotor.Controls
{
    public class GridEntryForm : ContentView
    {
        /// <summary>
        /// Local copy of ItemsSource that every grid rebuild and every apply-to-all edit iterates;
        /// OnPropertyChanged and CollectionChanged keep it in step with the source.
        /// </summary>
        private ObservableCollection<ISetPropertyValue> _entriesList = new ObservableCollection<ISetPropertyValue>();
        private ObservableCollection<ISetPropertyValue> EntriesList
        {
            get
            {
                return _entriesList;
            }
            set
            {
                _entriesList = value;
            }
        }

        public static readonly BindableProperty FormHeaderTextProperty =
            BindableProperty.Create("FormHeaderText", typeof(string),
                typeof(GridEntryForm), string.Empty,
                defaultBindingMode: BindingMode.TwoWay,
                propertyChanged: OnFormHeaderTextPropertyChanged);

        public static readonly BindableProperty HeaderTappedCommandProperty =
            BindableProperty.Create("HeaderTappedCommand", typeof(ICommand), typeof(GridEntryForm));

        public static BindableProperty GridEntryColumnDefinitionsProperty =
            BindableProperty.Create("GridEntryColumnDefinitions", typeof(IList),
                typeof(GridEntryForm));

        /// <summary>
        /// Two-way by default; a change moves the collection subscription in
        /// OnItemsSourcePropertyChanged and reloads EntriesList in OnPropertyChanged.
        /// </summary>
        public static BindableProperty ItemsSourceProperty =
            BindableProperty.Create("ItemsSource", typeof(IEnumerable),
                typeof(GridEntryForm),
                defaultBindingMode: BindingMode.TwoWay,
                propertyChanged: OnItemsSourcePropertyChanged);

        public static readonly BindableProperty ItemDeletedCommandProperty =
            BindableProperty.Create("ItemDeletedCommand", typeof(ICommand), typeof(GridEntryForm));

        public static readonly BindableProperty IsRevealedProperty =
            BindableProperty.Create("IsRevealed", typeof(bool),
                typeof(GridEntryForm), false,
                defaultBindingMode: BindingMode.TwoWay);

        public static readonly BindableProperty CompletionCommandProperty =
            BindableProperty.Create("CompletionCommand", typeof(ICommand), typeof(GridEntryForm));

        /// <summary>
        /// Entries of the apply-to-all row; each carries its column index in ClassId and a
        /// TextChanged handler that must be detached before the entry is dropped.
        /// </summary>
        List<Entry> _listApplyAllDataEntryControls = new List<Entry>();
        /// <summary>
        /// Per-cell entries, tracked so IsEnabled changes and cleanup can reach them.
        /// </summary>
        List<Entry> _listGridDataEntryControls = new List<Entry>();

        StackLayout _slForm;
        LabelEx _headerLabel;
        
        Grid _gridForm;

        StackLayout _slCompletionBtns;
        LabelEx _okButton;
        LabelEx _cancelButton;

        /// <summary>
        /// Stretches over the whole parent AbsoluteLayout with a translucent black backdrop; the
        /// form starts hidden until IsRevealed is set.
        /// </summary>
        public GridEntryForm()
        {
            _entriesList = new ObservableCollection<ISetPropertyValue>();

            AbsoluteLayout.SetLayoutBounds(this, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(this, AbsoluteLayoutFlags.All);
            this.Padding = new Thickness(2, 2, 2, 2);
            this.HorizontalOptions = LayoutOptions.End;
            this.BackgroundColor = Color.FromHex("#80000000");
            
            CreateForm();
        }

        /// <summary>
        /// Builds the controls that outlive every grid rebuild: the outer stack, the header label
        /// and the completion buttons. The grid itself is created later by CreateFormGrid, so
        /// Content stays unset until then.
        /// </summary>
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

            _headerLabel = new LabelEx()
            {
                Style = (Style)Application.Current.Resources["LabelSubtitleSmallStyle"],
                HorizontalTextAlignment = TextAlignment.Center,
                Text = "...",
                Command = new Command(HeaderTapped)
            };

            _okButton = new LabelEx()
            {
                Style = (Style)Application.Current.Resources["LabelImageLargeStyle"],
                Text = "\uF00C",
                Command = new Command(OkTapped),
                IsVisible = false
            };

            _cancelButton = new LabelEx()
            {
                Style = (Style)Application.Current.Resources["LabelImageLargeStyle"],
                Text = "\uF00D",
                Command = new Command(CancelTapped),
                IsVisible = false
            };

            _slCompletionBtns = new StackLayout
            {
                BackgroundColor = Color.White,
                Padding = 4,
                Spacing = 48,
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            _slCompletionBtns.Children.Add(_okButton);
            _slCompletionBtns.Children.Add(_cancelButton);
            // Stays hidden until a CompletionCommand is assigned, in code or by a binding.
            _slCompletionBtns.IsVisible = false;

            IsVisible = false;
        }

        /// <summary>
        /// Hides the form, then passes the string "OK" to CompletionCommand without first checking
        /// CanExecute.
        /// </summary>
        void OkTapped()
        {
            IsRevealed = false;

            if (CompletionCommand != null)
                CompletionCommand.Execute("OK");
        }

        /// <summary>
        /// Cancel only hides the form; no command is executed.
        /// </summary>
        void CancelTapped()
        {
            IsRevealed = false;
        }

        public string FormHeaderText
        {
            get { return (string)GetValue(FormHeaderTextProperty); }
            set { SetValue(FormHeaderTextProperty, value); }
        }

        /// <summary>
        /// Copies the new header text onto the label, the only place the property is shown.
        /// </summary>
        private static void OnFormHeaderTextPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var ctrl = (GridEntryForm)bindable;
            ctrl.FormHeaderText = (string)newValue;
            ctrl._headerLabel.Text = ctrl.FormHeaderText;
        }

        public ICommand HeaderTappedCommand
        {
            get { return GetValue(HeaderTappedCommandProperty) as ICommand; }
            set { SetValue(HeaderTappedCommandProperty, value); }
        }

        /// <summary>
        /// Passes the label's current text as the parameter; before FormHeaderText is first set,
        /// the label still holds its placeholder text, and that is what gets passed.
        /// </summary>
        void HeaderTapped()
        {
            if (HeaderTappedCommand != null)
                HeaderTappedCommand.Execute(_headerLabel.Text);
        }

        /// <summary>
        /// Expected to hold GridEntryColumn objects: CreateFormGrid casts each one while
        /// enumerating, and DataEdit_TextChanged indexes it by column position.
        /// </summary>
        public IList GridEntryColumnDefinitions
        {
            get { return (IList)GetValue(GridEntryColumnDefinitionsProperty); }
            set { SetValue(GridEntryColumnDefinitionsProperty, value); }
        }

        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public ICommand ItemDeletedCommand
        {
            get { return GetValue(ItemDeletedCommandProperty) as ICommand; }
            set { SetValue(ItemDeletedCommandProperty, value); }
        }

        /// <summary>
        /// Moves the CollectionChanged subscription from the old source to the new one, so only the
        /// current collection triggers rebuilds; a source without INotifyCollectionChanged is read
        /// once and not tracked.
        /// </summary>
        private static void OnItemsSourcePropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var ctrl = (GridEntryForm)bindable;
            var observable = oldValue as INotifyCollectionChanged;
            if (observable != null)
            {
                observable.CollectionChanged -= ctrl.CollectionChanged;
            }

            observable = newValue as INotifyCollectionChanged;
            if (observable != null)
            {
                observable.CollectionChanged += ctrl.CollectionChanged;
            }
        }

        /// <summary>
        /// Applies the change to EntriesList item by item, then rebuilds the full grid. Reset only
        /// clears the copy. Added items are appended to the end whatever index the event reports,
        /// and a Replace adds the new item before removing the old one.
        /// </summary>
        private void CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                EntriesList.Clear();
            }
            else
            {
                if (e.NewItems != null)
                {
                    foreach (object item in e.NewItems)
                    {
                        EntriesList.Add(item as ISetPropertyValue);
                    }
                }
                if (e.OldItems != null)
                {
                    foreach (object item in e.OldItems)
                    {
                        EntriesList.Remove(item as ISetPropertyValue);
                    }
                }
            }
            CreateFormGrid();
        }

        public bool IsRevealed
        {
            get { return (bool)GetValue(IsRevealedProperty); }
            set { SetValue(IsRevealedProperty, value); }
        }

        public ICommand CompletionCommand
        {
            get { return GetValue(CompletionCommandProperty) as ICommand; }
            set
            {
                SetValue(CompletionCommandProperty, value);
            }
        }

        /// <summary>
        /// Dispatches property changes; CompletionCommand, IsRevealed, the column definitions and
        /// the inherited IsEnabled have no callback of their own and are handled only here.
        /// </summary>
        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            // A command set in code or by a binding shows the buttons. Setting null later does
            // not hide them again.
            if (propertyName == CompletionCommandProperty.PropertyName)
            {
                // The null check covers calls made before CreateForm has built the buttons.
                if ((CompletionCommand != null) && (_slCompletionBtns != null))
                {
                    _slCompletionBtns.IsVisible = true;
                    _cancelButton.IsVisible = true;
                    _okButton.IsVisible = true;
                }
            }
            else if (propertyName == IsRevealedProperty.PropertyName)
            {
                IsVisible = IsRevealed;
            }
            else if (propertyName == IsEnabledProperty.PropertyName)
            {
                foreach (Entry entry in _listApplyAllDataEntryControls)
                    entry.IsEnabled = IsEnabled;

                foreach (Entry entry in _listGridDataEntryControls)
                    entry.IsEnabled = IsEnabled;
            }
            else if (propertyName == ItemsSourceProperty.PropertyName)
            {
                // Copies the whole new source, casting each element to ISetPropertyValue, so an
                // element that does not implement it throws here. A null source leaves the list
                // empty, and the grid then shows only its header row if columns exist.
                EntriesList.Clear();
                if (ItemsSource != null)
                {
                    foreach (ISetPropertyValue item in ItemsSource)
                    {
                        EntriesList.Add(item);
                    }
                }
                CreateFormGrid();
            }
            else if (propertyName == GridEntryColumnDefinitionsProperty.PropertyName)
            {
                CreateFormGrid();
            }
        }

        /// <summary>
        /// Detaches handlers and behaviors from the generated entries and forgets them; only the
        /// apply-all entries have a TextChanged handler to remove. Called at the start of every
        /// rebuild, before the old grid is discarded.
        /// </summary>
        public void CleanupDataEntryControls()
        {
            foreach (Entry entry in _listApplyAllDataEntryControls)
            {
                entry.TextChanged -= DataEdit_TextChanged;
                entry.Behaviors.Clear();
            }

            foreach (Entry entry in _listGridDataEntryControls)
                entry.Behaviors.Clear();

            _listApplyAllDataEntryControls.Clear();
            _listGridDataEntryControls.Clear();
        }

        /// <summary>
        /// Rebuilds the grid from scratch: row 0 holds the column headers, one row per item
        /// follows, and an optional last row holds apply-to-all entries. With three items the rows
        /// are header 0, items 1 to 3 and apply-all 4.
        /// </summary>
        void CreateFormGrid()
        {
            CleanupDataEntryControls();

            _slForm.Children.Clear();

            // Without columns or a list the stack stays empty, so even the header and buttons
            // disappear until both are present.
            if ((GridEntryColumnDefinitions == null) || (EntriesList == null))
                return;

            _gridForm = null;
            _gridForm = new Grid()
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };

            foreach (GridEntryColumn column in GridEntryColumnDefinitions) {
                _gridForm.ColumnDefinitions.Add(new ColumnDefinition { Width = column.Width });
            }

            int iCurrRow = 0;

            _gridForm.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            int iCurrCol = 0;

            foreach (GridEntryColumn column in GridEntryColumnDefinitions)
            {
                Label label = new Label()
                {
                    BackgroundColor = ApplicationGlobal._baseColor,
                    Text = column.HeaderText
                };
                _gridForm.Children.Add(label, iCurrCol++, iCurrRow);
            }
            iCurrRow++;

            bool haveApplyAllRow = false;
            foreach (ISetPropertyValue aspv in EntriesList)
            {
                Color c;
                // Stripes alternate by absolute grid row: the first item sits on row 1 and gets
                // _bgColor, the second on row 2 gets _bgColorAlt.
                if ((iCurrRow % 2) == 0)
                    c = ApplicationGlobal._bgColorAlt;
                else
                    c = ApplicationGlobal._bgColor;

                iCurrCol = 0;
 
                _gridForm.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                // Added before the cells and spanning every column, so the stripe shows behind all
                // of them, including columns that add no control.
                BoxView rowBackgroundBoxView = new BoxView() { Color = c };
                Grid.SetColumnSpan(rowBackgroundBoxView, GridEntryColumnDefinitions.Count);
                _gridForm.Children.Add(rowBackgroundBoxView, iCurrCol, iCurrRow);

                foreach (GridEntryColumn column in GridEntryColumnDefinitions)
                {
                    // Type is a flags value: Label and ActionDelete are matched by equality, while
                    // edit columns are matched by flag so they can be combined with ApplyToAll.
                    if (column.Type == GridEntryColumnType.Label)
                    {
                        Label cellContent = new Label()
                        {
                            VerticalOptions = LayoutOptions.CenterAndExpand,
                            BackgroundColor = c,
                        };
                        // The binding path is the column's PropertyName, resolved against this
                        // row's item once BindingContext is set.
                        cellContent.SetBinding(Label.TextProperty, column.PropertyName);
                        cellContent.BindingContext = aspv;
                        _gridForm.Children.Add(cellContent, iCurrCol, iCurrRow);
                    }
                    else if (column.Type == GridEntryColumnType.ActionDelete)
                    {
                        // Passes the row item to DeleteItemCommand; the item is not removed here,
                        // only reported through ItemDeletedCommand.
                        var deleteCellContent = new LabelEx()
                        {
                            Style = (Style)Application.Current.Resources["LabelImageStyle"],
                            VerticalOptions = LayoutOptions.CenterAndExpand,
                            HorizontalTextAlignment = TextAlignment.Center,
                            VerticalTextAlignment = TextAlignment.Center,
                            TextColor = Color.Red,
                            Command = new Command<object>(DeleteItemCommand),
                            CommandParameter = aspv,
                            Text = "\uF00D",
                        };
                        deleteCellContent.BindingContext = aspv;
                        _gridForm.Children.Add(deleteCellContent, iCurrCol, iCurrRow);
                    }
                    else if (
                        (column.Type.HasFlag(GridEntryColumnType.IntegerEdit))
                        || (column.Type.HasFlag(GridEntryColumnType.DecimalEdit))
                        || (column.Type.HasFlag(GridEntryColumnType.TextEdit))
                        )
                    {
                        Entry cellContent = new Entry()
                        {
                            BackgroundColor = c,
                            VerticalOptions = LayoutOptions.Center,
                            FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Entry)),
                        };

                        // Integer and decimal columns share the numeric keyboard and validation
                        // behavior; TextEdit gets neither.
                        if ((column.Type.HasFlag(GridEntryColumnType.IntegerEdit)) ||
                            (column.Type.HasFlag(GridEntryColumnType.DecimalEdit)))
                        {
                            cellContent.Keyboard = Keyboard.Numeric;
                            cellContent.Behaviors.Add(new NumericValidationBehavior());
                        }

                        cellContent.SetBinding(Entry.TextProperty, column.PropertyName); // Not allowing value to change in the Grid
                        cellContent.BindingContext = aspv;
                        _gridForm.Children.Add(cellContent, iCurrCol, iCurrRow);

                        cellContent.IsEnabled = IsEnabled;
                        _listGridDataEntryControls.Add(cellContent);

                        // The apply-all row is requested only inside the item loop, so with no
                        // items it is never built.
                        if (column.Type.HasFlag(GridEntryColumnType.ApplyToAll))
                            haveApplyAllRow = true;
                    }
                    iCurrCol++;
                }

                iCurrRow++;
            }

            if (haveApplyAllRow)
            {
                _gridForm.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                iCurrCol = 0;

                foreach (GridEntryColumn column in GridEntryColumnDefinitions)
                {
                    // Columns that are not apply-all still advance iCurrCol, so each entry lands
                    // under its own column and its ClassId matches the column index.
                    if (!column.Type.HasFlag(GridEntryColumnType.ApplyToAll))
                    {
                        iCurrCol++;
                        continue;
                    }

                    // A TextEdit column flagged ApplyToAll leaves its cell empty; only numeric
                    // columns get an entry in this row.
                    if (
                        (column.Type.HasFlag(GridEntryColumnType.IntegerEdit))
                        || (column.Type.HasFlag(GridEntryColumnType.DecimalEdit))
                        )
                    {
                        // Entry
                        Entry data = new Entry()
                        {
                        };
                        _gridForm.Children.Add(data, iCurrCol, iCurrRow);
                        // Stores the column index as text; DataEdit_TextChanged parses it back to
                        // find the column definition.
                        data.ClassId = iCurrCol.ToString();
                        data.Keyboard = Keyboard.Numeric;
                        data.TextChanged += DataEdit_TextChanged;
                        data.Behaviors.Add(new NumericValidationBehavior());

                        data.IsEnabled = IsEnabled;
                        _listApplyAllDataEntryControls.Add(data);
                    }
                    iCurrCol++;
                }
            }

            // Children are re-added in the order header, grid, buttons after being cleared at the
            // start of the rebuild.
            _slForm.Children.Add(_headerLabel);
            _slForm.Children.Add(_gridForm);
            _slForm.Children.Add(_slCompletionBtns);

            Content = _slForm;
        }

        /// <summary>
        /// Passes the delete on only when the bound command exists and its CanExecute accepts the
        /// item.
        /// </summary>
        void DeleteItemCommand(object item)
        {
            if ((ItemDeletedCommand != null) && (ItemDeletedCommand.CanExecute(item)))
                ItemDeletedCommand.Execute(item);
        }

        /// <summary>
        /// Writes a parsed value from an apply-all entry into the same property of every item. For
        /// an IntegerEdit column the text "12" becomes int 12 and is written to each item; "1.5"
        /// fails int parsing, val stays null and nothing is written. Empty or unparsable text is
        /// ignored, so the items keep their previous values.
        /// </summary>
        private void DataEdit_TextChanged(object sender, TextChangedEventArgs e)
        {
            Entry entry = sender as Entry;
            int iClassIdInt = -1;
            if (int.TryParse(entry.ClassId, out iClassIdInt))
            {
                GridEntryColumn gec = GridEntryColumnDefinitions[iClassIdInt] as GridEntryColumn;
                object val = null;

                int cellIntVal;
                if (((gec.Type.HasFlag(GridEntryColumnType.IntegerEdit)) && (int.TryParse(entry.Text, out cellIntVal))))
                {
                    val = cellIntVal;
                }
                double cellDecVal = 0;
                // Checked after the integer parse, so for a column flagged both ways, text such as
                // "12" ends up as the double 12.0.
                if (((gec.Type.HasFlag(GridEntryColumnType.DecimalEdit)) && (double.TryParse(entry.Text, out cellDecVal))))
                {
                    val = cellDecVal;
                }
                if (val != null)
                {
                    foreach (ISetPropertyValue item in EntriesList)
                    {
                        item.SetPropertyValue(gec.PropertyName, val);
                    }
                }
            }
        }
    }
}
