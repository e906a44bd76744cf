/*
 * Holds one work stop as a SQLite row: StopID is an auto-incremented key, ContractID is indexed,
 * and members marked Ignore stay out of the table. Status and IsSelected raise change
 * notifications through BindableBase for bound views, two computed strings build display text, and
 * CloneFromStop copies stored fields into a fresh instance.
 */
using System;
using SQLite;
using Prism.Mvvm;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Collections.Generic;
using Cyrotor.Helpers;

namespace MELREVIO.Models
{
    /// <summary>
    /// RouteStop - The required stop and scheduling information for an individual work trip.
    /// If the worker receives a customer request to perform additional work, then the RouteStop
    /// object would also contain detailed job informtation in the _listStopServices field.
    /// </summary>
    public class RouteStop : BindableBase
    {

        [PrimaryKey, AutoIncrement]
        public int StopID { get; set; }
        private DateTime _workDate;
        private bool _isSelected;
        /// <summary>
        /// Every assigned value passes through DateTimeUtils.DateFromDateTime, clones included; the
        /// repository compares WorkDate to that same call's result when checking whether the cached
        /// route belongs to a day.
        /// </summary>
        public DateTime WorkDate { get { return _workDate; } set { _workDate = DateTimeUtils.DateFromDateTime(value); } }
        [Indexed]
        public int ContractID { get; set; }
        public string ContractCode { get; set; }
        public int JobTypeID { get; set; }
        public string JobType { get; set; }
        public int WoID { get; set; }
        public int CrewID { get; set; }
        public int StopNo { get; set; }
        public string ServiceFor { get; set; }
        public string Reference { get; set; }
        public string Instructions { get; set; }

        /// <summary>
        /// Starts as an empty string rather than null, so a new stop matches none of the
        /// StopJrStatus values until one is assigned.
        /// </summary>
        private string _status = "";
        public string Status
        {
            get { return _status; }
            set { SetProperty(ref _status, value); }
        }
        public int SubmitToken { get; set; }
        public string StopDescription { get; set; }
        public string StopDetails { get; set; }
        public int SiteID { get; set; }
        public string SiteDirections { get; set; }
        public string SiteNotes { get; set; }
        public string JobAddress { get; set; }

        /// <summary>
        /// Two spaces separate the parts: StopNo 3 with description Lawn gives "3  Lawn".
        /// </summary>
        [Ignore]
        public string RouteStopDescription { get { return this.StopNo + "  " + this.StopDescription; } }
        [Ignore]
        public string StopReference
        {
            get
            {
                // Examples: ContractID 42 and WoID 0 give "Contract #42"; WoID 7 with Reference R1
                // gives "WO #7   R1"; WoID 7 with a blank Reference keeps the contract text after
                // the order number.
                string reference = "Contract #" + ContractID.ToString();
                if (WoID > 0)
                {
                    if (!string.IsNullOrWhiteSpace(Reference))
                    {
                        reference = Reference;
                    }
                    reference = "WO #" + WoID.ToString() + "   " + reference;
                }
                if (!string.IsNullOrWhiteSpace(Instructions))
                {
                    // The text here always starts with "Contract #" or "WO #", so this test holds
                    // and Instructions go on their own line.
                    if (reference.Length > 2)
                    {
                        reference += "\r\n";
                    }
                    reference += Instructions;
                }
                return reference;
            }
        }
        [Ignore]
        public bool IsSelected
        {
            set { SetProperty(ref _isSelected, value); }
            get { return _isSelected; }
        }
        /// <summary>
        /// Filled and cleared by the repository; CloneFromStop copies neither this list nor
        /// SubmitToken or IsSelected, so a clone starts with no services.
        /// </summary>
        public List<StopService> _listStopServices = new List<StopService>();

        /// <summary>
        /// Make a copy of this RouteStop
        /// </summary>
        /// <param name="stop"></param>
        /// <returns></returns>
        public static RouteStop CloneFromStop(RouteStop stop)
        {
            RouteStop clonedStop = new RouteStop()
            {
                StopID = stop.StopID,
                StopNo = stop.StopNo,
                Status = stop.Status,
                ContractID = stop.ContractID,
                ContractCode = stop.ContractCode,
                JobTypeID = stop.JobTypeID,
                JobType = stop.JobType,
                Instructions = stop.Instructions,
                ServiceFor = stop.ServiceFor,
                StopDescription = stop.StopDescription,
                StopDetails = stop.StopDetails,
                Reference = stop.Reference,
                WoID = stop.WoID,
                CrewID = stop.CrewID,
                WorkDate = stop.WorkDate,
                SiteID = stop.SiteID,
                SiteDirections = stop.SiteDirections,
                SiteNotes = stop.SiteNotes,
                JobAddress = stop.JobAddress
            };
            return clonedStop;
        }

    }
}
