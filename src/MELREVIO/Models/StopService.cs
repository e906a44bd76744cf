using System;
using System.Threading.Tasks;
using System.ComponentModel;
using System.Net.Http;
using System.Net.Http.Headers;

using Plugin.Geolocator.Abstractions;

using Newtonsoft.Json;

using Prism.Mvvm;

using Cyrotor.Services;
using Cyrotor.ViewModels;
using SQLite;

using Image = Xamarin.Forms.Image;

namespace MELREVIO.Models
{
    /// <summary>
    /// Stop service local DB model
    /// </summary>
    public class StopService : BindableBase
    {
        /// <summary>
        /// SQLite assigns this key on insert; clones and services built from eligible services
        /// leave it at zero so the database picks a new one.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int StopServiceID { get; set; }

        /// <summary>
        /// Indexed because stop services are always loaded by StopID, one stop at a time.
        /// </summary>
        [Indexed]
        public int StopID { get; set; }

        public int SvcVisitID { get; set; }

        /// <summary>
        /// Used as the fallback key for material and equipment when SvcVisitID is zero.
        /// </summary>
        public int BudgetID { get; set; } // RouteBud BudgetID

        [MaxLength(64)]
        public string SvcCode { get; set; }

        /// <summary>
        /// Group types 1 and 2 are the ones a stop-wide status update touches; other values are
        /// left alone by that update.
        /// </summary>
        public int GroupType { get; set; }

        [MaxLength(64)]
        public string Task { get; set; }

        public string ServiceInstructions { get; set; }

        public int VisitNo { get; set; }

        public decimal BudgetHrs { get; set; }

        string _status = "";
        /// <summary>
        /// Status drives the three checkbox flags below, so every change must notify them too.
        /// </summary>
        public string Status
        {
            get
            {
                return _status;
            }
            set
            {
                // Only a real change raises notifications, which keeps the flag setters from
                // looping when they write Status back.
                if (value != _status)
                {
                    SetProperty(ref _status, value);
                    // The flags read _status directly and have no setters of their own that fire,
                    // so they must be raised by name here.
                    RaisePropertyChanged("IsPartial");
                    RaisePropertyChanged("IsComplete");
                    RaisePropertyChanged("IsSkipped");
                    RaisePropertyChanged("StopServiceDescription");
                }
            }
        }

        public string StopServiceDescription { get; set; }

        /// <summary>
        /// Ignored by SQLite because it is derived from Status and has no column.
        /// </summary>
        [Ignore]
        public bool IsSkipped
        {
            get
            {
                return _status == StopServiceJrStatus.skipped;
            }
            set
            {
                // Setting false does nothing, so a flag is cleared only by setting another status,
                // the way a radio button works.
                if (value)
                {
                    this.Status = StopServiceJrStatus.skipped;
                }
            }
        }

        [Ignore]
        public bool IsPartial
        {
            get
            {
                return _status == StopServiceJrStatus.partial;
            }
            set
            {
                if (value)
                {
                    this.Status = StopServiceJrStatus.partial;
                }
            }
        }

        [Ignore]
        public bool IsComplete
        {
            get
            {
                return _status == StopServiceJrStatus.complete;
            }
            set
            {
                if (value)
                {
                    this.Status = StopServiceJrStatus.complete;
                }
            }
        }

        /// <summary>
        /// Create instance from stopService
        /// </summary>
        /// <param name="ss"></param>
        /// <returns>new StopService with StopID (required for insert into database) but does not set primary key StopServiceID so database assigns   </returns>
        static public StopService CloneFromStopService(StopService ss)
        {
            // The copy starts as skipped whatever the source status is, and StopServiceID stays
            // zero so the insert makes a new row.
            StopService _stopService = new StopService
            {
                StopID = ss.StopID,
                 Status =  StopServiceJrStatus.skipped,
                SvcVisitID = ss.SvcVisitID,
                BudgetID = ss.BudgetID,
                SvcCode = ss.SvcCode,
                GroupType = ss.GroupType,
                Task = ss.Task,
                VisitNo = ss.VisitNo,
                BudgetHrs = ss.BudgetHrs,
                StopServiceDescription = ss.StopServiceDescription,
                ServiceInstructions = ss.ServiceInstructions,
            };

            return _stopService;
        }

        /// <summary>
        /// Builds an unsaved stop service that starts as skipped; the caller must set StopID before
        /// inserting.
        /// </summary>
        static public StopService FromEligibleService(EligibleService service)
        {
            StopService _stopService = new StopService
            {
                // StopID (subservice) Int    Req - The stop on which to attach this
//task/subservice
                Status = StopServiceJrStatus.skipped, // (subservice) Enum{Skip,Complete,Partial} - Skip stops this assignment won't be
//measured.  Only one subservice/assignment should have Complete and/or Partial.
                SvcVisitID = service.SvcVisitID,
                BudgetID = service.BudgetID, // (subservice) Int    Req - The budget line.
                SvcCode = service.SvcCode,
                GroupType = service.GroupType, // (subservice) Int    Req - One - Required task/assignment (one checkbox for whole stop),
//            /// Two - Total Reqired (one checkbox per assignment at this stop), Zero - Optional
                Task = service.Task, //(subservice) String   Req - Description of the service being provided
                VisitNo = service.VisitNo, //(subservice) Int    Req - Presumably this represents when the subservice was last performed or
//which visit it is this stop/day
                BudgetHrs = service.BudgetHrs, // (subservice) Decimal Opt - If present the last completed time on this subservice
                StopServiceDescription = service.ServiceDescription,
                ServiceInstructions = service.ServiceInstructions,
            };
            return _stopService;
        }

    }
    /// <summary>
    /// Class used to query local itinerary database and Models data structures for display on StopServices page
    /// The page has pull-down option to display this as either by stop or by stop service
    /// </summary>
    public class StopServiceView
    {
        public int StopServiceID { get; set; }

        [Indexed]
        public int StopID { get; set; }

        public int BudgetID { get; set; } // RouteBud BudgetID

        [MaxLength(64)]
        public string Task { get; set; }

        public string ServiceInstructions { get; set; }

        public int VisitNo { get; set; }

        public decimal BudgetHrs { get; set; }

        public string Status { get; set; }

        public string StopServiceDescription { get; set; }

        // From RouteStop table in query 
        public DateTime WorkDate { get; set; }

        public int ContractID { get; set; }

        public int WoID { get; set; }

        public int CrewID { get; set; }
        public int StopNo { get; set; }

        public string ServiceFor { get; set; }
        public string Reference { get; set; }
        public string Instructions { get; set; }
        public string StopStatus { get; set; }

        [Ignore]
        public string WorkDateText
        {
            get
            {
                return WorkDate.ToString("ddd MMM dd");
            }
        }

        [Ignore]
        public string StopDescription
        {
            get
            {
                // A StopNo of zero or less means the stop has no number, so only ServiceFor is
                // shown.
                if (StopNo > 0)
                {
                    return StopNo + "  " + ServiceFor;
                }
                else
                {
                    return ServiceFor;
                }
            }
        }

        public string StopReference
        {
            get
            {
                // A null Reference counts as blank.
                string _ref = (Reference ?? "").Trim();
                if (string.IsNullOrEmpty(_ref))
                {
                    // A blank reference falls back to the contract, for example "Contract #1234".
                    _ref = "Contract #" + ContractID.ToString();
                }
                // A work order takes precedence and uses the untrimmed Reference, for example "WO
                // #77   Main St".
                if (WoID > 0)
                {
                    _ref = "WO #" + WoID.ToString() + "   " + Reference;
                }
                return _ref;
            }
        }
    }
    /// <summary>
    /// Material for a service (subservice/task), new api call 08/2017
    /// </summary>
    public class ServiceMaterial
    {
        public int ContractID { get; set; }
        public int WoID { get; set; }
        public int SvcVisitID { get; set; }
        public int BudgetID { get; set; }
        public int VisitNo { get; set; }

        public int CatalogItemID { get; set; }
        public string Item { get; set; }
        public string Description { get; set; }
        public string Units { get; set; }
        public string Size { get; set; }
        public double QtyBudgeted { get; set; }
        public string ItemDescription { get; set; }
        }
    /// <summary>
    /// Equipment for a service (subservice.task)
    /// </summary>
    public class ServiceEquipment
    {
        public int ContractID { get; set; }
        public int WoID { get; set; }
        public int SvcVisitID { get; set; }
        public int BudgetID { get; set; }
        public int VisitNo { get; set; }

        public int CeID { get; set; }
        public int CeCostCodeID { get; set; }
        public int CeMeterTypeID { get; set; }
        public string ItemDescription { get; set; }
        public double QtyBudgeted { get; set; }
        public double MeterStart { get; set; }
    }
}
