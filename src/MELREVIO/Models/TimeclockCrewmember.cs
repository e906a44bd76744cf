/*
 * Bindable punch-list row. The identity fields are plain auto-properties with no change
 * notification, while EditIsEnabled, ActiveTimeslip and ActiveTask notify. CanClockIn, CanClockOut
 * and ClockStatusColor are computed from ActiveTimeslip, so its setter raises their change events
 * too.
 */
using Prism.Mvvm;
using Xamarin.Forms;

namespace MELREVIO.Models {
    /// <summary>
    /// One row of the Timeclock punch list: a crewmember and the time slip he is clocked in on.
    /// </summary>
    public class TimeclockCrewmember : BindableBase {
        public string Name { get; set; }
        public int CrewMemberPxID { get; set; }
        public string EmployeeID { get; set; }

        bool _editIsEnabled;
        public bool EditIsEnabled {
            get { return _editIsEnabled; }
            set { SetProperty(ref _editIsEnabled, value); }
        }

        JrTimeslip _activeTimeslip;
        public JrTimeslip ActiveTimeslip {
            get { return _activeTimeslip; }
            set {
                // SetProperty returns false when the same slip is assigned again, so the computed
                // properties are re-raised only on a real change; a change of IsActive inside the
                // same slip does not refresh them.
                if (SetProperty(ref _activeTimeslip, value)) {
                    RaisePropertyChanged(nameof(CanClockIn));
                    RaisePropertyChanged(nameof(CanClockOut));
                    RaisePropertyChanged(nameof(ClockStatusColor));
                }
            }
        }

        string _activeTask = "";
        public string ActiveTask {
            get { return _activeTask; }
            set { SetProperty(ref _activeTask, value); }
        }

        /// <summary>
        /// Exactly one of CanClockIn and CanClockOut is true: no slip or an inactive one allows
        /// clock-in, and an active slip allows clock-out.
        /// </summary>
        public bool CanClockIn => ActiveTimeslip == null || !ActiveTimeslip.IsActive;

        public bool CanClockOut => ActiveTimeslip != null && ActiveTimeslip.IsActive;

        /// <summary>
        /// Green only while clocked in; otherwise the platform default colour.
        /// </summary>
        public Color ClockStatusColor => CanClockOut ? Color.Green : Color.Default;
    }
}
