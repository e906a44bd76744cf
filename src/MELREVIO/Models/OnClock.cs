using System;
using SQLite;
using Prism.Mvvm;
using Cyrotor.Interfaces;

namespace MELREVIO.Models
{
    /// <summary>
    /// CLOCK IN A CREWMEMBER FOR A SPECIFIC JOB - REMOVE ON CLOCK ENTRY TO CLOCK OUT
    /// </summary>
    public class OnClock
    {	
		/// <summary>
		/// A row exists only while the worker is clocked in. Deleting the row clocks the worker
		/// out.
		/// </summary>
		public DateTime WorkDate { get; set; }
		public int	CrewmemberPxID { get; set; }    
		public string Crewmember { get; set; }    
		public TimeSpan	ClockIn { get; set; }
		public int	StopServiceID { get; set; }    
		public string StopDescription { get; set; }
		public string Task { get; set; }
    }
    }
