/*
 * Holds a small bindable set of job requirement fields that is stored with SQLite and shown in
 * lists. Most text setters pass the incoming value through ExtractField with a fixed size before
 * storing it and raising change notification. A static helper maps status text to a numeric status
 * id. Selection state and formatted header text are kept out of the table by the Ignore attribute.
 */
using System;
using System.Linq;

using Newtonsoft.Json;
using Prism.Mvvm;
using SQLite;

using Cyrotor.Extension;
using Cyrotor.Helpers;
using Cyrotor.Net;

namespace MELREVIO.Models
{
    /// <summary>
    /// This class is used to track a small subset of information from the Job Requirement Table
    /// The information is used when logging in on occasional authentication to retrieve Job Requirements
    /// </summary>
    public class JrView : BindableBase
    {
        /// <summary>
        /// The key property
        /// </summary>
        private int _jrID;
        public int JrID
        {
            get { return _jrID; }
            set { SetProperty(ref this._jrID, value); }
        }
        /// <summary>
        /// The SQLite attribute adds a table index on this column for lookups by stop.
        /// </summary>
        [Indexed]
        public int StopID { get; set; }
        public int CrewID { get; set; }
        public DateTime LeaveFor { get; set; }
        public DateTime Arrive { get; set; }
        public DateTime Depart { get; set; }
        public int BreakTimeMinutes { get; set; }
        public int ReturnTimeMinutes { get; set; }

        private string _GpsLongitude;
        public string GpsLongitude
        {
            get { return _GpsLongitude; }
            // Unlike the other setters, this one uses the static call form, but it is the same
            // helper with a size of 16.
            set { SetProperty(ref this._GpsLongitude, StringExtensions.ExtractField(value, 16)); }
        }

        private string _GpsLattitude;
        public string GpsLattitude
        {
            get { return _GpsLattitude; }
            // The value is the receiver of the ExtractField call.
            set { SetProperty(ref this._GpsLattitude, value.ExtractField(16)); }
        }
        
        private string _Notes;
        public string Notes
        {
            get { return _Notes; }
            set { SetProperty(ref this._Notes, value.ExtractField(1000)); }
        }

        public int JrStatusID { get; set; }
        /// <summary>
        /// Supports a 'skipped' flag of the stop on the server
        /// </summary>
        public int StopNo { get; set; }

        DateTime _workDate;
        public DateTime WorkDate
        {
            get { return _workDate; }
            // The value goes through DateFromDateTime and is stored without SetProperty, so no
            // change notification is raised.
            set { _workDate = DateTimeUtils.DateFromDateTime(value); }
        }

        /// <summary>
        /// Text fields start as an empty string rather than null, so the header concatenation has a
        /// value even before they are assigned.
        /// </summary>
        private string _status = "";
        public string Status
        {
            get { return _status; }
            set { SetProperty(ref this._status, value); }
        }

        private string _StopDescription = "";
        public string StopDescription
        {
            get { return _StopDescription; }
            set { SetProperty(ref this._StopDescription, value.ExtractField(64)); }
        }

        private string _ServiceFor = "";
        public string ServiceFor
        {
            get { return _ServiceFor; }
            set { SetProperty(ref this._ServiceFor, value.ExtractField(64)); }
        }
        public int WoID { get; set; }
        public int ContractID { get; set; }
        public int JobTypeID { get; set; }
        public string JobType { get; set; }
        private string _Reference = "";
        public string Reference
        {
            get { return _Reference; }
            set { SetProperty(ref this._Reference, value.ExtractField(64)); }
        }

        private string _Instructions = "";
        public string Instructions
        {
            get { return _Instructions; }
            // Unlike the other text fields, instructions are stored exactly as given, with no
            // ExtractField call.
            set { SetProperty(ref _Instructions, value); }
        }

        /// <summary>
        /// Maps a status text to its status id
        /// </summary>
        public static int ConvertStatusToStatusID(string status)
        {
            // Each check is an exact, case-sensitive string equality against a StopJrStatus value.
            // Each status returns its own distinct id.
            if (status == StopJrStatus.complete)
                return 131072;

            if (status == StopJrStatus.skipped)
                return 1024;

            if (status == StopJrStatus.partial)
                return 8192;

            if (status == StopJrStatus.pending)
                return 1;

            if (status == StopJrStatus.open)
                return 16;

            if (status == StopJrStatus.inprocess)
                return 4096;

            if (status == StopJrStatus.accepted)
                return 32;

            // A null or unrecognized status falls through every check and returns 0.
            return 0;
        }

        private bool _isSelected;
        /// <summary>
        /// Ignore keeps this UI-only selection flag out of the SQLite table.
        /// </summary>
        [Ignore]
        public bool IsSelected
        {
            get { return _isSelected; }
            set { SetProperty(ref this._isSelected, value); }
        }

        [Ignore]
        public string JobReportHeader => this.StopDescription + " - " + WorkDate.ToString("ddd MMM d");
        [Ignore]
        public string WorkDateText => WorkDate.ToString("ddd MMM d");
    }
}
