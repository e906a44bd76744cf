/*
 * A service a crew may perform, stored as a local table row and shown as a selectable list item.
 * SQLite attributes mark the key, column lengths and members kept out of the table, while Prism's
 * BindableBase raises change notifications for the Indicator and IsSelected flags.
 */
using Newtonsoft.Json;
using Prism.Mvvm;
using Cyrotor.Interfaces;
using SQLite;

namespace MELREVIO.Models {
    public class EligibleService : BindableBase, ISelectableListItem {
        [PrimaryKey, AutoIncrement]
        private int ServiceID { get; set; }

        public int ContractID { get; set; }

        public string ContractCode { get; set; }

        public int JobTypeID { get; set; }

        public string JobType { get; set; }

        public string ServiceFor { get; set; }

        public int WoID { get; set; }

        public int DOW { get; set; }

        public int StopNo { get; set; }

        public int CrewID { get; set; }

        public string Instructions { get; set; }

        public string Reference { get; set; }

        public string StopDescription { get; set; }

        public string StopDetails { get; set; }

        public int SiteID { get; set; }

        public string SiteDirections { get; set; }

        public string SiteNotes { get; set; }

        public string JobAddress { get; set; }

        public int SvcVisitID { get; set; }

        public int BudgetID { get; set; }
        /// <summary>
        /// MaxLength sets the column size for SvcCode and Task when the table is created.
        /// </summary>
        [MaxLength(64)]
        public string SvcCode { get; set; }

        public int GroupType { get; set; }
        [MaxLength(64)]
        public string Task { get; set; }

        public int VisitNo { get; set; }

        public string ServiceInstructions { get; set; }

        public decimal BudgetHrs { get; set; }

        public string Status { get; set; }

        public string ServiceDescription { get; set; }

        [Ignore]
        public string ServiceSort => StopDescription;

        /// <summary>
        /// Joined with no separator: "Stop 4" and "North gate" give "Stop 4North gate".
        /// </summary>
        [Ignore]
        public string ServiceStopSearchTag => StopDescription + StopDetails;


        /// <summary>
        /// SetProperty only notifies when the value actually changes.
        /// </summary>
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

        /// <summary>
        /// The setter discards any value, so the text always follows Task.
        /// </summary>
        public string DisplayText {
            get { return Task; }
            set { }
        }


    }
}
