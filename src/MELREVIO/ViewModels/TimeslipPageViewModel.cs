using System;
using Prism.Navigation;
using Cyrotor.ViewModels;
using MELREVIO.Models;

namespace MELREVIO.ViewModels
{
    /// <summary>
    /// Edits the clock-in and clock-out times of one time slip, the very object the calling page
    /// holds; that page saves it when this one is left with back. A slip still on the clock keeps
    /// its clock-out for the Timeclock page.
    /// </summary>
    public class TimeslipPageViewModel : ViewModelBase
    {
        private JrTimeslip _timeslip;
        public JrTimeslip Timeslip
        {
            get { return _timeslip; }
            set { SetProperty(ref _timeslip, value); }
        }

        private TimeSpan _clockInTime;
        public TimeSpan ClockInTime
        {
            get { return _clockInTime; }
            set
            {
                if (SetProperty(ref _clockInTime, value))
                {
                    Timeslip.ClockIn = value;
                    SetClockInformation();
                }
            }
        }

        private TimeSpan _clockOutTime;
        public TimeSpan ClockOutTime
        {
            get { return _clockOutTime; }
            set
            {
                if (SetProperty(ref _clockOutTime, value))
                {
                    Timeslip.ClockOut = value;
                    SetClockInformation();
                }
            }
        }

        private bool _clockOutEnabled;
        public bool ClockOutEnabled
        {
            get { return _clockOutEnabled; }
            set { SetProperty(ref _clockOutEnabled, value); }
        }

        private string _clockInformation = "";
        public string ClockInformation
        {
            get { return _clockInformation; }
            set { SetProperty(ref _clockInformation, value); }
        }

        public override void OnNavigatedTo(NavigationParameters parameters)
        {
            Timeslip = parameters[str.Timeslip] as JrTimeslip;
            ClockOutEnabled = (Timeslip.IsActive == false);
            ClockInTime = Timeslip.ClockIn;
            ClockOutTime = Timeslip.ClockOut;
            SetClockInformation();
        }

        private void SetClockInformation()
        {
            ClockInformation = Timeslip.ClockInOutText + "   " + Timeslip.HoursMinText;
        }
    }
}
