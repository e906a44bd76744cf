using System;
using SQLite;

namespace MELREVIO.Models
{
    public class JrPxView
    {
        public int LocalStorageUniqueID {get;set;}

        public string EmployeeID { get; set; }
        //USED TO HIGHLIGHT CREW WHO HAVE SERVICE HISTORY
        public double HoursWorked { get; set; }

        // Crewmember name
        public string Name { get; set; }


        /// <summary>
        /// Not Stored to Database
        /// </summary>

        // Stop Service Task - not saved
        public string Task { get; set; }

        public string StopDescription { get; set; }

    public DateTime WorkDate {get;set;}

    public string ServiceFor {get;set;}

    public string JobReportHeader
        {
        get
           {
           // The getter has a side effect: it fills StopDescription from ServiceFor when the
           // description is empty.
           if (string.IsNullOrEmpty (StopDescription))
               StopDescription = ServiceFor;
               return StopDescription + " - " + WorkDate.ToString ("ddd MMM d");
           }
        }

    [Ignore]
    public string ServicePerformedFor
    {
        get
        {
                return Task + "   for  " + JobReportHeader;
        }
    }

    [Ignore]
    public string  CrewmemberTag
        {
        get
                {
                return EmployeeID + "   " + Name;
                }
        }


        [Ignore]
    public string  WorkTimeText
        {
        get
                {
                int hours = (int)HoursWorked;
                // The fraction is truncated, not rounded. For example, 1.75 shows as 45 minutes,
                // but a value just below 2.0 shows 59.
                int minutes = (int)((HoursWorked - hours) * 60);

                return String.Format( "{0} hrs. {1} mins.", hours, minutes);
                }
        }



    }
    }
