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
                // Rounded to the nearest whole minute. For example, 1.75 shows as 45 minutes and
                // 1.7 as 42.
                int minutes = (int)Math.Round(HoursWorked * 60);
                int hours = minutes / 60;
                minutes = minutes % 60;

                return String.Format( "{0} hrs. {1} mins.", hours, minutes);
                }
        }



    }
    }
