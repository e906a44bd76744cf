// Stand-in for the phone's platform: the renderer, drawing the top page as numbered text lines.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace MELREVIO.Host
{
    /// <summary>A tappable row of a list: its group and place in the group, and its cell.</summary>
    sealed class ListRow
    {
        public int Group;
        public int Index;
        public Cell Cell;
    }

    /// <summary>
    /// One rendering of a page: a title line, then one line per visible element, numbered. Rows of
    /// lists are shown under their list by row index, with the row's interactive elements
    /// numbered beneath them.
    /// </summary>
    sealed class TextScreen
    {
        sealed class Line
        {
            public string Text;
            public Element Element;
        }

        List<Line> _out = new List<Line>();
        public readonly List<string> Lines = new List<string>();
        public readonly Dictionary<int, Element> Elements = new Dictionary<int, Element>();
        public readonly Dictionary<int, List<ListRow>> Rows = new Dictionary<int, List<ListRow>>();
        readonly Dictionary<ListView, List<ListRow>> _rowsByList = new Dictionary<ListView, List<ListRow>>();

        public static TextScreen Render(Page top, bool modal, IEnumerable<string> trailer)
        {
            var screen = new TextScreen();
            if (top != null)
            {
                string title = string.IsNullOrEmpty(top.Title) ? "" : OneLine(top.Title) + " ";
                screen.Lines.Add("== " + title + "[" + top.GetType().Name + "]" + (modal ? " (modal)" : "") + " ==");
                screen.Visit(top, "", null);
            }
            else
                screen.Lines.Add("== (no page) ==");
            int number = 0;
            foreach (var line in screen._out)
            {
                if (line.Element == null)
                {
                    screen.Lines.Add("     " + line.Text);
                    continue;
                }
                number++;
                screen.Elements[number] = line.Element;
                if (line.Element is ListView list)
                    screen.Rows[number] = screen._rowsByList[list];
                screen.Lines.Add(number.ToString().PadLeft(3) + "  " + line.Text);
            }
            screen.Lines.AddRange(trailer);
            return screen;
        }

        void Add(string text, Element element)
        {
            _out.Add(new Line { Text = text, Element = element });
        }

        void Visit(Element e, string indent, List<string> rowTexts)
        {
            if (e is VisualElement ve && !ve.IsVisible)
                return;
            if (e is Page page && !(e is ContentPage))
            {
                if (e is IPageContainer<Page> container && container.CurrentPage != null)
                    Visit(container.CurrentPage, indent, rowTexts);
                return;
            }
            string disabled = e is VisualElement v && !IsEnabled(v) ? "  (disabled)" : "";
            switch (e)
            {
                case Label label:
                    string text = LabelText(label);
                    bool tappable = IsTappable(label);
                    if (rowTexts != null && !tappable)
                    {
                        if (text.Length > 0)
                            rowTexts.Add(text);
                    }
                    else if (text.Length > 0 || tappable)
                        Add(indent + text + (tappable ? "  (tap)" : "") + disabled, label);
                    return;
                case Button button:
                    Add(indent + "[" + OneLine(button.Text) + "]" + disabled, button);
                    return;
                case Entry entry:
                    Add(indent + "entry " + Quote(entry.IsPassword ? new string('*', (entry.Text ?? "").Length) : entry.Text, entry.Placeholder) + disabled, entry);
                    return;
                case Editor editor:
                    Add(indent + "editor " + Quote(editor.Text, editor.Placeholder) + disabled, editor);
                    return;
                case SearchBar search:
                    Add(indent + "search " + Quote(search.Text, search.Placeholder) + disabled, search);
                    return;
                case Switch toggle:
                    Add(indent + "switch " + (toggle.IsToggled ? "on" : "off") + disabled, toggle);
                    return;
                case CheckBox check:
                    Add(indent + "checkbox " + (check.IsChecked ? "on" : "off") + disabled, check);
                    return;
                case Picker picker:
                    string selected = picker.SelectedIndex >= 0 && picker.SelectedIndex < picker.Items.Count ? picker.Items[picker.SelectedIndex] : "-";
                    string choices = string.Join(", ", picker.Items.Select((item, i) => i + " " + OneLine(item)));
                    Add(indent + "picker " + (string.IsNullOrEmpty(picker.Title) ? "" : OneLine(picker.Title) + ": ") + OneLine(selected) + "  (" + choices + ")" + disabled, picker);
                    return;
                case TimePicker time:
                    Add(indent + "time " + time.Time.ToString(@"hh\:mm") + disabled, time);
                    return;
                case DatePicker date:
                    Add(indent + "date " + date.Date.ToString("yyyy-MM-dd") + disabled, date);
                    return;
                case ActivityIndicator busy:
                    if (busy.IsRunning)
                    {
                        if (rowTexts != null)
                            rowTexts.Add("(busy)");
                        else
                            Add(indent + "(busy)", busy);
                    }
                    return;
                case ListView list:
                    VisitList(list, indent, disabled);
                    return;
            }
            if (e is View view && IsTappable(view))
                Add(indent + "(tap) " + string.Join(" | ", Texts(view)) + disabled, view);
            foreach (var child in ((IElementController)e).LogicalChildren.ToList())
                Visit(child, indent, rowTexts);
        }

        void VisitList(ListView list, string indent, string disabled)
        {
            var rows = new List<ListRow>();
            _rowsByList[list] = rows;
            int listLine = _out.Count;
            Add("", list);
            if (list.Header is View header)
                Visit(header, indent + "  ", null);
            var templated = list.TemplatedItems;
            if (list.IsGroupingEnabled)
            {
                for (int g = 0; g < templated.Count; g++)
                {
                    var group = (TemplatedItemsList<ItemsView<Cell>, Cell>)((ITemplatedItemsList<Cell>)templated).GetGroup(g);
                    VisitCell(group.HeaderContent, indent + "  -- ");
                    for (int i = 0; i < group.Count; i++)
                    {
                        VisitCell(group[i], indent + "  " + rows.Count + ": ");
                        rows.Add(new ListRow { Group = g, Index = i, Cell = group[i] });
                    }
                }
            }
            else
            {
                for (int i = 0; i < templated.Count; i++)
                {
                    VisitCell(templated[i], indent + "  " + i + ": ");
                    rows.Add(new ListRow { Group = 0, Index = i, Cell = templated[i] });
                }
            }
            if (list.Footer is View footer)
                Visit(footer, indent + "  ", null);
            _out[listLine].Text = indent + "list (" + rows.Count + (rows.Count == 1 ? " row)" : " rows)") + disabled;
        }

        /// <summary>A row line with the row's texts, then the row's interactive elements.</summary>
        void VisitCell(Cell cell, string prefix)
        {
            var texts = new List<string>();
            var outer = _out;
            _out = new List<Line>();
            switch (cell)
            {
                case TextCell textCell:
                    texts.Add(OneLine(textCell.Text));
                    if (!string.IsNullOrEmpty(textCell.Detail))
                        texts.Add(OneLine(textCell.Detail));
                    break;
                case SwitchCell switchCell:
                    texts.Add(OneLine(switchCell.Text) + " " + (switchCell.On ? "on" : "off"));
                    break;
                case EntryCell entryCell:
                    texts.Add(OneLine(entryCell.Label) + " " + Quote(entryCell.Text, entryCell.Placeholder));
                    break;
                case ViewCell viewCell when viewCell.View != null:
                    Visit(viewCell.View, "         ", texts);
                    break;
            }
            var inner = _out;
            _out = outer;
            Add(prefix + string.Join(" | ", texts.Where(t => t.Length > 0)), null);
            _out.AddRange(inner);
        }

        static IEnumerable<string> Texts(Element e)
        {
            if (e is VisualElement ve && !ve.IsVisible)
                yield break;
            if (e is Label label)
            {
                string text = LabelText(label);
                if (text.Length > 0)
                    yield return text;
                yield break;
            }
            if (e is ListView)
                yield break;
            foreach (var child in ((IElementController)e).LogicalChildren.ToList())
                foreach (var text in Texts(child))
                    yield return text;
        }

        static string LabelText(Label label)
        {
            if (label.FormattedText != null)
                return OneLine(string.Concat(label.FormattedText.Spans.Select(s => s.Text)));
            return OneLine(label.Text);
        }

        static string Quote(string text, string placeholder)
        {
            if (string.IsNullOrEmpty(text) && !string.IsNullOrEmpty(placeholder))
                return "\"\" (" + OneLine(placeholder) + ")";
            return "\"" + OneLine(text) + "\"";
        }

        /// <summary>The text on one line; icon-font glyphs (private-use characters) are shown by their code, as &lt;F00D&gt;.</summary>
        public static string OneLine(string text) =>
            string.Concat((text ?? "").Replace("\r\n", " / ").Replace("\n", " / ").Replace("\r", " / ")
                .Select(c => char.GetUnicodeCategory(c) == UnicodeCategory.PrivateUse ? "<" + ((int)c).ToString("X4") + ">" : c.ToString())).Trim();

        static bool IsEnabled(VisualElement e)
        {
            for (Element p = e; p != null; p = p.Parent)
                if (p is VisualElement v && !v.IsEnabled)
                    return false;
            return true;
        }

        /// <summary>A tap gesture, or a Command of its own (a label that runs a command when tapped).</summary>
        public static bool IsTappable(View view) =>
            view.GestureRecognizers.OfType<TapGestureRecognizer>().Any() || CommandOf(view) != null;

        public static PropertyInfo CommandOf(View view)
        {
            if (view is Button)
                return null;
            var property = view.GetType().GetProperty("Command", BindingFlags.Public | BindingFlags.Instance);
            return property != null && typeof(ICommand).IsAssignableFrom(property.PropertyType) ? property : null;
        }

        /// <summary>A tap as the renderer reports it: the tap gestures, else the view's own Command.</summary>
        public static void Tap(View view)
        {
            // Only recognizers needing a single tap fire, so one with NumberOfTapsRequired of 2 or
            // more never fires here, unlike on Android, where a double tap triggers it.
            var taps = view.GestureRecognizers.OfType<TapGestureRecognizer>().Where(t => t.NumberOfTapsRequired <= 1).ToList();
            if (taps.Count > 0)
            {
                foreach (var tap in taps)
                    tap.SendTapped(view);
                return;
            }
            var command = (ICommand)CommandOf(view)?.GetValue(view);
            object parameter = view.GetType().GetProperty("CommandParameter", BindingFlags.Public | BindingFlags.Instance)?.GetValue(view);
            if (command != null && command.CanExecute(parameter))
                command.Execute(parameter);
        }

        public static bool Enabled(Element e) => !(e is VisualElement v) || IsEnabled(v);
    }
}
