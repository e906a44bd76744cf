/*
 * Holds one crewmember's time on a stop service as a SQLite row with Prism change notification.
 * Setting Hours or Minutes recomputes HoursWorked as hours plus minutes over 60, rounded to four
 * places, and that setter clears WorkTimeText so bound views re-read the formatted text.
 * TallyWorkTime accumulates slips into the totals, so callers zero Hours and Minutes first.
 */
using System;
using SQLite;
using Prism.Mvvm;
using Cyrotor.Interfaces;

namespace MELREVIO.Models
{
    /// <summary>
    /// TIMESHEET OF CREWMEMBER
    /// </summary>
    public class JrPx : BindableBase, ISetPropertyValue
    {
        [PrimaryKey, AutoIncrement]
        public int LocalStorageUniqueID { get; set; }
		
               
        public int  StopServiceID { get; set; }
        public int  StopID { get; set; }
        public int  JrID { get; set; }
        public int  PxID { get; set; }
        public int  CrewID { get; set; }
        public string EmployeeID { get; set; }
        public int  SvcVisitID { get; set; }
        public int BudgetID { get; set; }
        public int  VisitNo { get; set; }

        double _housWorked = 0;
        public double HoursWorked
        {
            get { return _housWorked; }
            set
            {
                // Rounding to four places keeps, say, 20 minutes as 0.3333 rather than a long
                // repeating fraction.
                SetProperty(ref _housWorked, Math.Round(value, 4));
                WorkTimeText = "";
            }
        }

        int _hours = 0;
        public int Hours
        {
            get { return _hours; }
            set
            {
                SetProperty(ref _hours, value);
                // Minutes are not limited here: Hours 2 with Minutes 90 gives 3.5.
                HoursWorked = Math.Round(Hours + Minutes / 60.0d, 4);
            }
        }

        int _minutes = 0;
        public int Minutes
        {
            get { return _minutes; }
            set
            {
                SetProperty(ref _minutes, value);
                HoursWorked = Math.Round(Hours + Minutes / 60.0d, 4);
            }
        }

        /// <summary>
        /// Writes the fields directly, so only HoursWorked raises a change; one hour carries per
        /// call, e.g. 45 + 30 minutes becomes one more hour and 15 minutes.
        /// </summary>
        public void TallyWorkTime (int hours, int minutes)
            {
            _minutes += minutes;

            if (_minutes > 59)
                { 
                hours++; 
                _minutes -= 60; 
                }

            _hours += hours;
            HoursWorked = Math.Round(Hours + Minutes / 60.0d, 4);
            }




        //PERSONNEL NAME
        public string Name { get; set; }

        //Idle -> Busy -> Idle
        public string Status { get; set; }


        // Output Geter
        string _workTimeText = "";
        
        /// <summary>
        /// UI Output Properties
        /// </summary>
	    [Ignore]
        public string CrewmemberTag
            {
            get
                    {
                    return EmployeeID + "   " + Name;
                    }
            }
        
	    [Ignore]
        public string WorkTimeText
            {
            get
                    {
                    // Going through a TimeSpan of the nearest whole minute turns the fraction back
                    // into minutes, so 2.25 hours shows as 2 hrs. 15 mins. and 0.3333 as 20 mins.;
                    // a day or more stays in the hours.
                    TimeSpan hoursWorked = TimeSpan.FromMinutes(Math.Round(HoursWorked * 60));
                    _workTimeText = String.Format("{0} hrs. {1} mins.", (int)hoursWorked.TotalHours, hoursWorked.Minutes);
                    return _workTimeText;
                    }

            // Storing "" does not change what the getter returns, which is rebuilt on every read;
            // it only raises a change when the cached text differed.
            set { SetProperty (ref _workTimeText, value); }
            }

        /// <summary>
        /// Handles "Hours" and "Minutes" by name, each needing a boxed int; other names are
        /// ignored.
        /// </summary>
        public void SetPropertyValue (string propertyName, object value)
            {
            if (propertyName == "Hours")
                {
                Hours = (int)value;
                }

            if (propertyName == "Minutes")
                {
                Minutes = (int)value;
                }
            }


        public JrPx ()
            {
            }
        } 
}
