using Prism.Mvvm;
using SQLite;

namespace MELREVIO.Models {
    /// <summary>
    /// A member of the active crew, keyed by CrewMemberPxID; Status holds one of the CmStatus texts.
    /// </summary>
    public class Crewmember : BindableBase {

        [PrimaryKey]
        public int CrewMemberPxID { get; set; }
        public int CrewID { get; set; }
        public string CrewName { get; set; }
        public string EmployeeID { get; set; }
        public string Name { get; set; }
        public string CrewmemberTag { get; set; }
        public string Status { get; set; }

        bool _isSelected;
        [Ignore]
        public bool IsSelected {
            get { return _isSelected; }
            set { SetProperty(ref _isSelected, value); }
        }
    }

    /// <summary>
    /// An employee the crew may take on as an addition.
    /// </summary>
    public class Employee : BindableBase, Cyrotor.Interfaces.ISelectableListItem {

        [PrimaryKey]
        public int EmployeePxID { get; set; }
        public string EmployeeID { get; set; }
        public string Name { get; set; }
        public string EmployeeTag { get; set; }

        [Ignore]
        public string DisplayText => Name;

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

    public class Crew {
        [PrimaryKey]
        public int CrewID { get; set; }
        public string CrewName { get; set; }
    }

    /// <summary>
    /// Crewmember.Status values, compared by exact equality like StopJrStatus.
    /// </summary>
    public static class CmStatus {
        public static string standard = "Standard";
        public static string absent = "Absent";
        public static string addition = "Addition";
    }
}
