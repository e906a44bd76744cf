/*
 * Defines two plain data shapes. Jr is a SQLite row holding a crew's leave, arrive and depart
 * times, break and return minutes, GPS text and notes for one stop. JrService links a JrID to a
 * service visit, budget, visit number and status.
 */
using System;
using SQLite;

namespace MELREVIO.Models
{
    /// <summary>
    /// PARENT OF COMPOSITE OBJECT
    /// </summary>
    public class Jr
    {
        /// <summary>
        /// StopID, not JrID, is the key, so the table holds at most one Jr per stop; JrID is a
        /// plain column.
        /// </summary>
        [PrimaryKey]
        public int StopID { get; set; }
		
        public int  JrID { get; set; }
        public int  CrewID { get; set; }
        public DateTime  LeaveFor { get; set; }
        public DateTime  Arrive { get; set; }
        public DateTime  Depart { get; set; }
        public int  BreakTimeMinutes { get; set; }
        public int  ReturnTimeMinutes { get; set; }
        
        [MaxLength(16)]
        public string  GpsLongitude { get; set; }
        [MaxLength(16)]
        public string  GpsLattitude { get; set; }
        
        [MaxLength(250)]
        public string  Notes { get; set; }
    }



    /// <summary>
    /// Child of parent Jr
    /// </summary>
    public class JrService
    {
        public int  JrID { get; set; }
        public int  SvcVisitID { get; set; }
        public int  BudgetID { get; set; }
        public int  VisitNo { get; set; }
        public string  ServiceStatus { get; set; }
        public int  ServiceStatusID { get; set; }
        public string  Task { get; set; }
      
        }
    }
