/*
 * Builds one list item for a single stop service, holding that service's crew timesheet entries,
 * timeslips, materials and equipment for the time card details list. InitAsync loads every
 * collection from the database, adds missing crewmember timesheet entries, sums the hours worked
 * and sets the item's text and color. It then keeps the color in step with later changes to the
 * service's Status. EstablishJrPxEntriesFromTimeslips can be run afterwards to rebuild the
 * timesheet hours from the loaded timeslips. JrService must be set before InitAsync is called.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;

using SQLite;

using Xamarin.Forms;
using Newtonsoft.Json;

using Cyrotor.Interfaces;
using Cyrotor.Converters;
using Cyrotor.Helpers;
using Cyrotor.Net;

using MELREVIO.Db.Repositories;

namespace MELREVIO.Models
{
    /// <summary>
    /// A class of JrResources used for creating list items in the DetailsPage1 of TimeCardPage.
    /// </summary>
    public class JrResources : CommandableListItem
    {
        /// <summary>
        /// The corresponding JrService
        /// </summary>
        private StopService _stopService = new StopService();
        /// <summary>
        /// InitAsync subscribes to whichever service is assigned when it runs, so assign the
        /// service before calling InitAsync.
        /// </summary>
        public StopService JrService
        {
            get { return _stopService; }
            set { SetProperty(ref this._stopService, value); }
        }
        /// <summary>
        /// Indicates if this _stopService is a mobilize/demobilize type job
        /// </summary>
        public bool IsMobilization
        {
            // True only when a service is set and its SvcCode is exactly "MOBILIZE". The string
            // comparison is case-sensitive.
            get { if (JrService != null && JrService.SvcCode == "MOBILIZE") return true; else return false; }
        }

        /// <summary>
        /// Tracks all of the work hours for a particular service across all crewmembers
        /// </summary>
        private double _workHours;
        /// <summary>
        /// InitAsync fills this by summing HoursWorked over the timesheet entries. Rebuilding
        /// entries from timeslips does not recompute it.
        /// </summary>
        public double JrServiceWorkHours
        {
            get { return _workHours; }
            set { SetProperty(ref this._workHours, value); }
        }
        /// <summary>
        /// List of employee designated on a project requirement card for _stopService.  
        /// </summary>
        private ObservableCollection<JrPx> _listJrPx = new ObservableCollection<JrPx>();
        public ObservableCollection<JrPx> JrServiceTimesheets
        {
            get { return _listJrPx; }
            set { SetProperty(ref this._listJrPx, value); }
        }

        /// <summary>
        /// A list of timeslips for _stopService and _stopIndex for this job pager
        /// </summary>
        private ObservableCollection<JrTimeslip> _listTimeslips = new ObservableCollection<JrTimeslip>();
        public ObservableCollection<JrTimeslip> JrServiceTimeslips
        {
            get { return _listTimeslips; }
            set { SetProperty(ref this._listTimeslips, value); }
        }

        /// <summary>
        /// List of materials designed on a project requirement card for _stopService
        /// </summary>
        private ObservableCollection<JrIx> _listJrIx = new ObservableCollection<JrIx>();
        public ObservableCollection<JrIx> JrServiceMaterial
        {
            get { return _listJrIx; }
            set { SetProperty(ref this._listJrIx, value); }
        }

        /// <summary>
        /// List of equipment designed on a project requirement card for _stopService
        /// </summary>
        private ObservableCollection<JrCe> _listJrCe = new ObservableCollection<JrCe>();
        public ObservableCollection<JrCe> JrServiceEquipment
        {
            get { return _listJrCe; }
            set { SetProperty(ref this._listJrCe, value); }
        }

        private bool _isInitilaized = false;
        /// <summary>
        /// Flag useful for avoiding reinitialization of supporting lists.  Recommend that you first check IsInitialized 
        /// before calling InitAsync.
        /// </summary>
        public bool IsInitialized
        {
            get { return _isInitilaized; }
            set { SetProperty(ref _isInitilaized, value); }
        }
        /// <summary>
        /// Initializes all supporting lists
        /// </summary>
        /// <returns></returns>
        public async Task InitAsync()
        {
            // Every later step reads JrService, so the method fails here before any database call
            // is made.
            if(JrService == null)
            {
                throw new Exception("JrResources.InitAsync()  JrService has not been initialized");
            }
            var jrPxList = await JrDB.SelectJrPxForStopServiceAsync(JrService);
            this.JrServiceTimesheets = new ObservableCollection<JrPx>(jrPxList);
            // This must run after the stored entries are loaded, so that only crewmembers without
            // an entry get a new one.
            await this.InitializeTimesheets();

            // The hours are added onto the current value, which starts at zero only on the first
            // call. A repeated InitAsync would add the hours again and attach a second Status
            // handler, which is why callers check IsInitialized.
            foreach(var ts in this.JrServiceTimesheets)
            {
                this.JrServiceWorkHours += ts.HoursWorked;
            }

            // We may or may not have matching timeslips...determined by user's use of optional time tracking
            var timeslips = await JrDB.SelectTimeslipsForStopServiceAsync(JrService);
            JrServiceTimeslips = new ObservableCollection<JrTimeslip>(timeslips);

            var jrIxList = await JrDB.SelectJrIxForStopServiceAsync(JrService);
            this.JrServiceMaterial = new ObservableCollection<JrIx>(jrIxList);

            var jrCeList = await JrDB.SelectJrCeForStopServiceAsync(JrService);
            this.JrServiceEquipment = new ObservableCollection<JrCe>(jrCeList);

            this.ItemText = JrService.StopServiceDescription;
            // The color is set here once and then kept current by JrService_PropertyChanged.
            this.ItemTextColor = StatusToColorConverter.ConvertStatusText2Color(JrService.Status);

            this.JrService.PropertyChanged += JrService_PropertyChanged;

            // This is set only after every await has finished. If a load or save throws, the flag
            // stays false.
            this.IsInitialized = true;
        }
        /// <summary>
        /// Establishes jr pager entries for timesheet consistent with timeslip use
        /// </summary>
        public void EstablishJrPxEntriesFromTimeslips()
        {
            // An empty timeslip list is not caught here, so every entry is still zeroed below.
            if (JrServiceTimeslips == null)
                return;

            // All entries are zeroed first so the slip totals are rebuilt from scratch rather than
            // added to old values.
            foreach (var pxentry in JrServiceTimesheets)
            {
                pxentry.Hours = 0;
                pxentry.Minutes = 0;
            }

            foreach (var tsl in this.JrServiceTimeslips)
            {
                // Entries are matched on both crewmember and stop service. For example, two slips
                // for the same PxID and StopServiceID go to a single entry.
                var jrPx = JrServiceTimesheets.FirstOrDefault(ts => ts.PxID == tsl.CrewmemberPxID && ts.StopServiceID == tsl.StopServiceID);
                if (jrPx == null)
                {
                    // A new entry starts with the first slip's hours and minutes, and later slips
                    // for it are tallied in. Unlike InitializeTimesheets, the entry is only added
                    // to the collection here and is not saved.
                    jrPx = new JrPx()
                    {
                        PxID = tsl.CrewmemberPxID,
                        EmployeeID = tsl.EmployeeID,
                        StopID = tsl.StopID,
                        StopServiceID = tsl.StopServiceID,
                        SvcVisitID = tsl.SvcVisitID,
                        BudgetID = this.JrService.BudgetID,
                        VisitNo = this.JrService.VisitNo,
                        Hours = tsl.Hours,
                        Minutes = tsl.Minutes
                    };

                    JrServiceTimesheets.Add(jrPx);
                }
                else
                {
                    // Tally them up!
                    jrPx.TallyWorkTime(tsl.Hours, tsl.Minutes);
                }
            }

        }
        // Reacts to changes in either the edit or view areas
        void JrService_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only Status changes matter, because the item's color comes from the status alone.
            if (e.PropertyName == "Status")
            {
                this.ItemTextColor = StatusToColorConverter.ConvertStatusText2Color(JrService.Status);
            }
        }

        /// <summary>
        /// Initializes the timesheet enties for the job requirement instances
        /// for designated crewmembers on the unit.
        /// </summary>
        /// <returns></returns>
        public async Task InitializeTimesheets()
        {
            // All designated crewmembers are returned, not only those tied to this service. The
            // loop below adds entries for any who are missing.
            var designatedCrewmembers = await CrewRepository.GetDesignatedCrewmembersAsync();

            // Add a timesheet entry for each crewmember not already designated
            foreach (Crewmember cm in designatedCrewmembers)
            {
                // No entry is created for an absent crewmember. An entry already loaded for them
                // is kept.
                if (cm.Status == CmStatus.absent)
                    continue;

                // Matching is on PxID alone, because the collection was loaded for this stop
                // service only.
                var jrPx = JrServiceTimesheets.FirstOrDefault(ts => ts.PxID == cm.CrewMemberPxID);
                if (jrPx == null)
                {
                    jrPx = new JrPx()
                    {
                        PxID = cm.CrewMemberPxID,
                        Name = cm.Name,
                        EmployeeID = cm.EmployeeID,
                        CrewID = cm.CrewID,
                        Status = cm.Status,
                        BudgetID = this.JrService.BudgetID,
                        VisitNo = this.JrService.VisitNo,
                        StopID = this.JrService.StopID,
                        SvcVisitID = this.JrService.SvcVisitID,
                        StopServiceID = this.JrService.StopServiceID
                    };
                    // The entry is saved before it is added to the collection. If the save throws,
                    // the entry is not added and the remaining crewmembers are skipped.
                    await JrRepository.SaveJrPxAsync(jrPx);

                    JrServiceTimesheets.Add(jrPx);
                }
            }
        }

        public async Task InitializeMaterialEntries()
        {
        }

        public JrResources()
        { 
            
        }

    }
}
