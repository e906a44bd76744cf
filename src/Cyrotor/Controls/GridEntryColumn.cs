using System;
using Xamarin.Forms;

namespace Cyrotor.Controls
{
    /// <summary>
    /// Kind of a GridEntryForm column. The edit kinds may be combined with ApplyToAll.
    /// </summary>
    [Flags]
    public enum GridEntryColumnType
    {
        Label = 1,
        ActionDelete = 2,
        IntegerEdit = 4,
        DecimalEdit = 8,
        TextEdit = 16,
        ApplyToAll = 32
    }

    /// <summary>
    /// One column of a GridEntryForm: its width, header, kind and the record property it shows.
    /// </summary>
    public class GridEntryColumn
    {
        public GridLength Width { get; set; }
        public string HeaderText { get; set; }
        public GridEntryColumnType Type { get; set; }
        public string PropertyName { get; set; }
    }
}
