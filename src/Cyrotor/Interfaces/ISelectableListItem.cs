namespace Cyrotor.Interfaces
{
    /// <summary>
    /// An item shown in the selection lists: DisplayText is what the row shows.
    /// </summary>
    public interface ISelectableListItem
    {
        string DisplayText { get; }

        bool IsSelected { get; set; }

        bool Indicator { get; set; }
    }
}
