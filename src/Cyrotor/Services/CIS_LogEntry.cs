/*
 * Plain data for one log record, plus the enum of entry kinds. Nothing in these types fills,
 * stores or sends a record.
 */
using System;

namespace Cyrotor.Services
{
    /// <summary>
    /// Members take the implicit values 0, 1 and 2 in declared order, so reordering them changes
    /// any stored or serialized number.
    /// </summary>
    public enum LogEntryType
    {
        Info,
        Error,
        Operating
    }

    /// <summary>
    /// One log record as posted to the API (CIS_Sys/Log).
    /// </summary>
    public class CIS_LogEntry
    {
        public string App { get; set; }
        public string UserName { get; set; }
        public string UserType { get; set; }
        public int ID { get; set; }
        public int EntryCode { get; set; }
        public string Context { get; set; }
        public string EntryText { get; set; }
        public DateTime EntryTime { get; set; }
        public string GpsLongitude { get; set; }
        public string GpsLattitude { get; set; }
        public string GpsAddress { get; set; }
        public bool Submitted { get; set; }
    }
}
