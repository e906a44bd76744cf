/*
 * One piece of crew equipment, both as a table row keyed by the server's CeID rather than an
 * auto-increment, and as a selectable list item whose flags notify through Prism's BindableBase.
 */
using Newtonsoft.Json;
using Prism.Mvvm;
using Cyrotor.Interfaces;
using SQLite;

namespace MELREVIO.Models {
    public class Equipment : BindableBase, ISelectableListItem {

        [PrimaryKey]
        public int CeID { get; set; }
        public int CeCostCodeID { get; set; }
        public int CeMeterTypeID { get; set; }
        public string ItemDescription { get; set; }
        public int CrewID { get; set; }


        /// <summary>
        /// Both derived texts come from ItemDescription and stay out of the table.
        /// </summary>
        [Ignore]
        public string EquipmentItemSearchTag => ItemDescription;

        [Ignore]
        public string DisplayText => ItemDescription;

        bool _indicator;
        [Ignore]
        public bool Indicator {
            get { return _indicator; }
            set { SetProperty(ref _indicator, value); }

        }

        bool _isSelected;
        [Ignore]
        public bool IsSelected {
            get { return _isSelected; }
            set { SetProperty(ref _isSelected, value); }
        }
    }
}
