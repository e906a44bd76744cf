using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using Cyrotor.Services;
using SQLite;
using Cyrotor;
using System.Linq;

namespace MELREVIO.Models
{
    //    
    //  SQL Lite Database Access Methods
    //
    public static class JrRepository    
    {
        // Only check for Purge of timeslips until there is no possibility a device is still on the clock
        // Instance is east since phone process is terminated upon sign-off
        // Use this before querying for "Clock In" condition which never expires once started
        private static bool OnClockHasBeenPurged = false;


        // Select All Jr in Date Range - for Jr View page
        public static async Task<List<JrView>> GetJobReportsInDateRangeAsync (DateTime startDate, DateTime endDate)
        {
            // Returns whatever list the data layer yields; no filtering or sorting is applied
            // here.
            List<JrView> jrViewList = await JrDB.SelectJrInDateRangeAsync(startDate, endDate);
            
            return jrViewList;
            }


        // Select Jr for Stop, may not exist yet
        public static  async Task<JrView> GetJobReportForStopOnDateAsync (int stopID, DateTime workDate)
        {
            // The result may be absent when no report has been created for this stop yet; callers
            // must allow for that.
            JrView jrView = await JrDB.SelectJrForStopOnDateAsync (stopID, workDate);
            
            return jrView;
            }


        // Insert new Jr from RouteStop Source - then Select back to initialize JrView with StopDescription
        public static async Task<JrView> CreateJobReportFromStopAsync (int crewID, RouteStop stop, string stopJrStatus)
        {
            // Times start at DateTime.MinValue to mean not yet recorded, and strings start empty
            // rather than null. LeaveFor starts at the stop's work date (its time of day, 00:00,
            // still reads as not recorded), so the startup purge keeps a report not yet started.
            Jr jr = new Jr { StopID = stop.StopID, CrewID = crewID, 
                             LeaveFor = stop.WorkDate, Arrive = DateTime.MinValue, Depart = DateTime.MinValue, ReturnTimeMinutes=0, 
                             BreakTimeMinutes=0, GpsLongitude="", GpsLattitude="", Notes=""  };
            await JrDB.AddJrAsync(jr);

            // The stop's status is overwritten with the status requested for the new report, so
            // the route list reflects it right away.
            stop.Status = stopJrStatus;                                 // Status from desired new Jr (e.g. 'checked' 'skipped' 'exception')
            await RouteStopRepository.SaveStopAsync(stop);           // update RouteStop.Status to Jr.Status

            // Read back after the insert so the returned view carries fields joined from the stop,
            // such as its description.
            return await JrDB.SelectJrForStopOnDateAsync (stop.StopID, stop.WorkDate);
            }
        




        // Update LeaveFor, Arrive, Depart, BreakTime, ReturnTime times for current Jr on page
        public static async Task PersistJr (JrView jrView)
        {
            // Replaces every stored column from the view, so any field left unset on the view is
            // written as its default.
            await JrDB.UpdateJrAsync (new Jr { JrID = jrView.JrID, StopID = jrView.StopID, CrewID = jrView.CrewID, 
                                               LeaveFor = jrView.LeaveFor, Arrive = jrView.Arrive, Depart=jrView.Depart, BreakTimeMinutes=jrView.BreakTimeMinutes, 
                                               ReturnTimeMinutes=jrView.ReturnTimeMinutes, GpsLattitude=jrView.GpsLattitude, GpsLongitude=jrView.GpsLongitude,
                                               Notes = jrView.Notes });
            }


        // Update GPS Lattitude and Longitude for current Jr on page
        public static async Task PersistJrGeoLocationAsync (JrView jrView)
        {
            await JrDB.UpdateJrGeoLocationAsync (jrView);
            }


        // Update Jr Status
        public static async Task PersistJrStatusAsync (JrView jrView)
        {
            await RouteStopRepository.SetStopStatusAsync (jrView.StopID, jrView.Status);
            }


        // Update Jr MoblizeTime
        public static async Task PersistJrMobilizeTimeAsync (JrView jrView)
        {
            await JrDB.UpdateJrMobilizeTimeAsync (jrView);
            }


        // Update Jr ArriveTime
        public static async Task PersistJrArriveTimeAsync (JrView jrView)
        {
            await JrDB.UpdateJrArriveTimeAsync (jrView);
            }


        // Update Jr DepartTime
        public static async Task PersistJrDepartTimeAsync (JrView jrView)
        {
            await JrDB.UpdateJrDepartTimeAsync (jrView);
            }


        // Update Jr Notes
        public static async Task PersistJrNotesAsync (JrView jrView)
        {
            await JrDB.UpdateJrNotesAsync (jrView);
            }


        // Update Jr Service Status
        public static async Task PersistJrServiceStatusAsync (JrResources jrrx)
        {
            // Group type 1 applies the status to every service on the stop; any other type updates
            // only this one service.
            if (jrrx.JrService.GroupType == 1)
                {
                await StopServiceDB.UpdateStopServicesGroupStatusAsync (jrrx.JrService.StopID, jrrx.JrService.Status);
                }

            else
                {
                await StopServiceDB.UpdateStopServiceStatusAsync (jrrx.JrService);
                }
            }


        // Update Jr Timesheet
        public static async Task PersistJrPxAsync (JrPx jrPx)
        {
            // A LocalStorageUniqueID of 0 means the row was never stored, because the
            // auto-increment key is assigned on insert.
            if (jrPx.LocalStorageUniqueID == 0)
                {
                await JrDB.InsertJrPxAsync (jrPx);
                }

            else
                {
                await JrDB.UpdateJrPxAsync (jrPx);
                }
            }


        // Is this worker already on the clock? 
        public static async Task<OnClock> IsOnClockAsync (JrTimeslip ts)
            {
            // While the flag is false, stale clock-ins are purged before each lookup. A purge
            // failure is ignored so the lookup still runs.
            if (!OnClockHasBeenPurged)
                {
                try
                    {
                    await JrDB.PurgeExpiredOnClockEntriesAsync (ts.WorkDate);
                    }

                catch (Exception)
                    {
                    // carry on
                    }
                }

            // The lookup is by crew member only, so an open clock-in on any stop counts as on the
            // clock.
            return await JrDB.SelectOnClockAsync (ts.CrewmemberPxID);
            }


        // Clock in worker for job service
        public static async Task<int> SetOnClockAsync (string stop, JrTimeslip ts)
        {
            return await JrDB.InsertOnClockAsync (new OnClock 
                                            { ClockIn=ts.ClockIn, WorkDate=ts.WorkDate, Crewmember=ts.Crewmember, CrewmemberPxID=ts.CrewmemberPxID, 
                                              StopServiceID=ts.StopServiceID, Task=ts.Task, StopDescription = stop } );
            }


        // Remove Worker's On Clock status
        public static async Task<int> ClearOnClockAsync (JrTimeslip ts)
            {
            // Deletes by service and crew member together; a clock-in the same worker holds on
            // another service is kept.
            return await JrDB.DeleteOnClockAsync (ts.StopServiceID, ts.CrewmemberPxID);
            }


        // Remove Worker's prior On Clock status
        public static async Task<int> ClearPriorOnClockAsync (OnClock onclock)
        {
            return await JrDB.DeleteOnClockAsync (onclock.StopServiceID, onclock.CrewmemberPxID);
            }



        // Update Timeclock and associated Timesheet
        public static async Task PersistTimeslipAsync (JrResources activceJrServiceResources, JrTimeslip timeslip)
        {
            // Perform Rounding for Time Clock - 7 minutes is was the contract says - @7 plusses
            if (App.AS.TimeclockRounding15)
                {
                // Both ends are rounded before saving, so the stored timeslip holds the rounded
                // times, not the raw ones.
                timeslip.ClockIn = PerformTimeclockRounding15 (timeslip.ClockIn);
                timeslip.ClockOut = PerformTimeclockRounding15 (timeslip.ClockOut);
                }

            // Insert/Update Timeslip Timeclock
            if (timeslip.LocalStorageUniqueID == 0)
                {
                // The timeslip is saved first, whether or not a timesheet is found below.
                await JrDB.InsertTimeslipAsync (timeslip);
                }

            else
                {
                await JrDB.UpdateTimeslipAsync (timeslip);
                }


            // Get Timesheet for Timeslip
            if (activceJrServiceResources.JrServiceTimeslips == null)
                return;


            // Matches one timesheet per crew member per stop service.
            JrPx jrPx = activceJrServiceResources.JrServiceTimesheets.FirstOrDefault (tsJrPx => (tsJrPx.PxID == timeslip.CrewmemberPxID
                                                                                            && tsJrPx.StopServiceID == timeslip.StopServiceID));

            if (jrPx == null)
                {
                // A new timesheet is added to the in-memory list only. It is written to the
                // database by PersistJrPxAsync below.
                jrPx = new JrPx 
                    { 
                    PxID = timeslip.CrewmemberPxID, 
                    EmployeeID = timeslip.EmployeeID,
                    StopID = timeslip.StopID,
                    StopServiceID = timeslip.StopServiceID,
                    SvcVisitID = activceJrServiceResources.JrService.SvcVisitID,
                    BudgetID = activceJrServiceResources.JrService.BudgetID,
                    VisitNo = activceJrServiceResources.JrService.VisitNo,
                    
                    Hours = timeslip.Hours,
                    Minutes = timeslip.Minutes }; 
                
                activceJrServiceResources.JrServiceTimesheets.Add (jrPx);
                }


            // The totals are rebuilt from all timeslips instead of adding this slip alone, so
            // editing a slip does not count it twice.
            jrPx.Hours = 0;
            jrPx.Minutes = 0;

            foreach (JrTimeslip ts in activceJrServiceResources.JrServiceTimeslips)
                {
                // Sums the worker's slips across every service in this resource set, not only the
                // matched service.
                if (ts.CrewmemberPxID == jrPx.PxID)
                    {
                    jrPx.TallyWorkTime (ts.Hours, ts.Minutes);
                    }
                }
            

                // Insert/Update Timesheet record to tally up work time Hours/Minutes
                await PersistJrPxAsync (jrPx);
               
            }

              

        // Peform Rounding on Timeclock and Timesheet
        static TimeSpan PerformTimeclockRounding15 (TimeSpan ts)
            {
 
            // 15 minute timeclock quantization
            TimeSpan qts = ts;
            // Seconds are dropped, and the minutes are snapped to the nearest quarter hour, with 7
            // minutes rounding down and 8 rounding up.
            float minutes = ts.Hours * 60;

            // Example: 8:07 becomes 8:00, 8:08 becomes 8:15 and 8:53 becomes 9:00, carrying into
            // the next hour.
            if (ts.Minutes <= 7)
                {
                qts = TimeSpan.FromMinutes (minutes);
                }

            else if (ts.Minutes <= 22)
                {
                qts = TimeSpan.FromMinutes (minutes + 15f);
                }

            else if (ts.Minutes <= 37)
                {
                qts = TimeSpan.FromMinutes (minutes + 30f);
                }

            else if (ts.Minutes <= 52)
                {
                qts = TimeSpan.FromMinutes (minutes + 45f);
                }

            else 
                {
                qts = TimeSpan.FromMinutes (minutes + 60f);
                }

            return qts;
            }

      
        // Called from NewEdit - in the save operation  - Saves all Jr, JrPx, JrService and JrEx - not editable in NewEdit
        public static async Task SaveJrAsync( JrView jrView, IEnumerable<JrResources> jrResourcesList)
        {
            Jr jr = new Jr();

            // The stop status is written before the report row, so a failure later in the method
            // still leaves the new status in place.
            await RouteStopRepository.SetStopStatusAsync (jrView.StopID, jrView.Status);
                
            jr.JrID = jrView.JrID;
            jr.StopID = jrView.StopID;
            jr.CrewID = jrView.CrewID;
            jr.LeaveFor = jrView.LeaveFor;
            jr.Arrive = jrView.Arrive;
            jr.Depart = jrView.Depart;
            jr.BreakTimeMinutes = jrView.BreakTimeMinutes;
            jr.ReturnTimeMinutes = jrView.ReturnTimeMinutes;
            jr.GpsLattitude = jrView.GpsLattitude;
            jr.GpsLongitude = jrView.GpsLongitude;
            jr.Notes = jrView.Notes;

            await JrDB.UpdateJrAsync (jr);


            // Each child row is inserted or updated by its local key. Rows removed from the lists
            // are not deleted here.
            foreach (JrResources jrrx in jrResourcesList)
                {

                foreach (JrPx jrPx in jrrx.JrServiceTimesheets)
                    {
                    if (jrPx.LocalStorageUniqueID == 0)
                    
                        await JrDB.InsertJrPxAsync (jrPx);
                    
                    else
                        await JrDB.UpdateJrPxAsync (jrPx);
                    }
                

                foreach (JrTimeslip ts in jrrx.JrServiceTimeslips)
                    {
                    if (ts.LocalStorageUniqueID == 0)
                    
                        await JrDB.InsertTimeslipAsync (ts);
                    
                    else
                        await JrDB.UpdateTimeslipAsync (ts);
                    }
                

                foreach (JrIx jrIx in jrrx.JrServiceMaterial)
                    {
                    if (jrIx.LocalStorageUniqueID == 0)
                    
                        await JrDB.InsertJrIxAsync (jrIx);
                    
                    else
                        await JrDB.UpdateJrIxAsync (jrIx);
                    }
                

                await StopServiceDB.UpdateStopServiceStatusAsync (jrrx.JrService);
                }
            }

        
       

        // Update Jr Timesheet
        public static async Task<int> SaveJrPxAsync (JrPx jrPx)
        {
            if (jrPx.LocalStorageUniqueID == 0)
                return await JrDB.InsertJrPxAsync (jrPx);


            return await JrDB.UpdateJrPxAsync (jrPx);
            }

        // Delete Jr Timesheet
        public static async Task RemoveJrPxAsync (JrPx jrPx)
        {
            await JrDB.DeleteJrPxAsync (jrPx);
        }

        // Select multiple Jr Timesheets
        public static async Task<List<JrPxView>> GetJrPxForJobReportAsync(JrView jrView)
        {
            return await JrDB.SelectJrPxViewAsync (jrView);
            }


        // Select multiple Jr Timesheets
        public static async Task<List<JrPxView>> GetAllJrPxAsync ()
        {
            return await JrDB.SelectJrPxViewAsync ("");
            }


        //=============================
        // J O B  R E P O R T  I T E M S
        //=============================

        // This is called by the Material page to add Material Acquisitions to JR
        public static async Task AddToJrIxAsync(List<JrIx> listIx)
        {
            foreach (JrIx ix in listIx)
                {
                await JrDB.InsertJrIxAsync (ix);
                }
            }


        // This is needed when a JrService entry is deleted or its child collection is destroyed
        public static async Task RemoveJrIxForSvcVisitAsync(int svcVisitID)
        {
            // Remove from Item Rx list
            await JrDB.DeleteJrIxAsync (svcVisitID);
        }

        // This is needed when a JrService material list entry is deleted
        public static async Task RemoveJrIxForBudgetAsync(int stopServiceID, int budgetID)
            {
            // Remove from Item Rx list
            await JrDB.DeleteJrIxAsync (stopServiceID, budgetID);
            }

        //========================================
        // J O B  R E P O R T  I T E M S  E Q U I P M E N T
        //========================================

        // This is called by the Equipment page to add Equipment to JR
        public static async Task AddToJrCeAsync(List<JrCe> listCe)
            {
            foreach (JrCe ce in listCe)
                {
                await JrDB.InsertJrCeAsync (ce);
                }
            }
       

        // This is needed when a JrService equipment list entry is deleted
        public static async Task RemoveJrCeForSvcVisitAsync(int svcVisitID)
            {
            // Remove from Item Rx list
            await JrDB.DeleteJrCeAsync (svcVisitID);
            }

        // This is needed when a JrService equipment list entry is deleted
        public static async Task RemoveJrCeForBudgetAsync(int stopServiceID, int budgetID)
            {
            // Remove from Item Rx list
            await JrDB.DeleteJrCeAsync (stopServiceID, budgetID);
            }






        // Submit Job Report and its related entries to the Server
        public static async Task SubmitJobReportAsync (JrView jrView)
        {
            Logger.LogInfo ("Submitting " + jrView.Status + " Job Report - " + jrView.JrID.ToString() + "  for " + jrView.ServiceFor);

            // Overhead jobs may be submitted in any status. Other jobs must be complete, accepted
            // or skipped.
            if (jrView.JobTypeID != App.AS.OverheadJobTypeID &&
                jrView.Status != StopJrStatus.complete &&
                jrView.Status !=StopJrStatus.accepted &&
                jrView.Status != StopJrStatus.skipped)
                {
                throw new Exception ("Cannot submit Job Report per status " + jrView.Status);
                }

            jrView.JrStatusID = JrView.ConvertStatusToStatusID (jrView.Status);

            // Add entries to respective submit lists
            List<StopService> listStopService = await StopServiceDB.SelectStopServicesForStopIDAsync (jrView.StopID);

            // All child lists are read before the server call, so they hold local rows that still
            // carry the old report ID.
            List<JrPx> listJrPx = await JrDB.SelectJrPxForJrAsync (jrView);

            List<JrTimeslip> listTimeslip = new List<JrTimeslip>();
            listTimeslip = await JrDB.SelectTimeslipsForJrAsync (jrView);

            //listJrIx
            List<JrIx> listJrIx = new List<JrIx>();
            if (App.AS.MaterialTrackingEnabled)
                listJrIx = await JrDB.SelectJrIxForStopAsync (jrView.StopID);


            //listJrCe
            List<JrCe> listJrCe = new List<JrCe>();
            if (App.AS.EquipmentTrackingEnabled)
                listJrCe = await JrDB.SelectJrCeForStopAsync (jrView.StopID);


            //==============================
            // SUBMIT JOB REPORT
            //==============================
            JrSubmitResonse jrRsp = await JrAPI.SubmitJrAsync (jrView);
            // A server report ID of 0 means the server refused the report; nothing after this
            // point is sent.
            if (jrRsp.JrID == 0)
                {
                throw new Exception ("Server reported a problem handling Submitted Job Report " + jrRsp.Status);
                }
            //******************

            // Skipped is normal Status for Overhead Jobs
            if (jrView.JobTypeID != App.AS.OverheadJobTypeID)
                {
                // The server's status replaces the local one, except for overhead jobs, which keep
                // their local status.
                jrView.Status = jrRsp.Status;
                }
            
            // MUST SAVE SERVER JOB REPORT ID in the JrStopID XREF
            jrView.JrID = jrRsp.JrID;
            // The server report ID is stored against the stop so a later submit or lookup uses the
            // server's ID.
            await JrDB.UpdateJrStopIDAsync (jrView.JrID, jrView.StopID); 

            //==============================
            // SUBMIT JR TIMESHEETS
            //==============================
            Logger.LogInfo ("Submitting Job Report " + listJrPx.Count.ToString() + " Timesheets ");

            foreach (JrPx jrPx in listJrPx)
                {
                // Each child is stamped with the server report ID before it is sent, because the
                // local rows may still hold 0.
                jrPx.JrID = jrView.JrID;
                }

            await JrAPI.SubmitJrPxAsync (listJrPx);
            //******************

            //==================================
            // SUBMIT JOB REPORT INDIVIDUAL TIMESLIPS
            //==================================
            if(listTimeslip.Count > 0)
                {
                Logger.LogInfo ("Submitting " + listTimeslip.Count.ToString() + " Timeslips ");

                foreach (JrTimeslip ts in listTimeslip)
                    {
                    ts.JrID = jrView.JrID;
                    }

                await JrAPI.SubmitJrTimeslipAsync (listTimeslip);
                }
            //******************


            //==================================
            // SUBMIT STREET DEPT MATERIAL - SERVICEMATERIAL A/K/A STATIONARY USE/PREP
            //==================================
            if (App.AS.MaterialTrackingEnabled)
                {
                Logger.LogInfo ("Submitting " + listJrIx.Count.ToString() + " Material Items ");

            if (listJrIx.Count > 0)
                {
                    foreach (JrIx ix in listJrIx)
                        {
                        ix.JrID = jrView.JrID;
                        }

                    await JrAPI.SubmitJrIxAsync (listJrIx);
                    }            
            //******************  
                }


        //==================================
        // SUBMIT EQUIPMENT EXCHANGE
        //==================================
        if (App.AS.EquipmentTrackingEnabled)
                {
                Logger.LogInfo ("Submitting " + listJrCe.Count.ToString() + " Equipment Items ");

                if (listJrCe.Count > 0)
                    {
                    foreach (JrCe ce in listJrCe)
                        {
                        ce.JrID = jrView.JrID;
                        }

                    await JrAPI.SubmitJrCeAsync (listJrCe);
                    }
                //******************  
                }
            

            //========================
            // SERVICE - Update server StopService status for this iteration for this JrID - Button Click - as part of Mobilize status  (e.g. accepted, not-accepted - skipped?)
            //========================
            List<JrService> listJrService = new List<JrService>();

            // Every service on the stop is reported, using each service's own status rather than
            // the report's status.
            foreach (StopService ss in listStopService)
                {
                JrService js = new JrService { 
                                               JrID = jrRsp.JrID,
                                               SvcVisitID = ss.SvcVisitID, 
                                               BudgetID = ss.BudgetID, 
                                               VisitNo = ss.VisitNo,
                                               ServiceStatus = ss.Status, 
                                               ServiceStatusID = JrView.ConvertStatusToStatusID (ss.Status), 
                                               Task = ss.Task };

                listJrService.Add (js);
                }

            if (listJrService.Count > 0)
                {
                await JrAPI.SubmitJrServiceAsync (listJrService);
                }
            //******************

            // Update RouteStop with new Status of complete or exception
            await RouteStopRepository.SetStopStatusAsync (jrView.StopID, jrView.Status);
            }

        

        //    
        //  Purge Records in database older than X days
        //
        public static async Task PurgeExpiredJrAsync(int expiredAfterDays=3, SQLiteAsyncConnection dbAsync=null)
        {
            if(dbAsync == null)
                dbAsync = DbService.GetAsyncDb();
            
            int totalJrcount = 0;
            int deletedJrCount = 0;
            int totalPxCount = 0;
            string additionalInfo = "";

            //  Evaluate
            try
                {
                // A failed count leaves the counters at 0, which ends the purge below without
                // deleting anything.
                totalJrcount = await dbAsync.ExecuteScalarAsync<int>( "SELECT Count(*) FROM Jr"  );
                totalPxCount = await dbAsync.ExecuteScalarAsync<int>("SELECT Count(*) FROM JrPx"  );
                Logger.LogInfo ($"Evaluating {totalJrcount} Job Reports and {totalPxCount} timesheets for purge.");   
                }
            
            catch (Exception ex)
                {
                Logger.LogError ("PurgeExpiredJrAsync - " + ex.Message);
                }


           //Now subtract days to get logical compare value    
           DateTime expired = DateTime.Now;
            // Example: with the default of 3 days, reports whose LeaveFor is more than 72 hours
            // before now are deleted.
            expired = expired.AddDays (-expiredAfterDays);
 

            try
                {
                //Step One - delete related Jr
                if(totalJrcount > 0)
                    {
                    deletedJrCount = await dbAsync.ExecuteAsync("DELETE FROM Jr WHERE LeaveFor < ?", expired );
                    Logger.LogInfo ($"Purged {deletedJrCount} Expired Job Report entries older than {expiredAfterDays} days.");
                    }

                // Children are only purged when at least one report was just deleted.
                if (deletedJrCount == 0)
                    return;


                // Step Two - delete related Jr children - timesheets, timeslips and materials
                int minStopID = 0;

                // A value of 0 or less for expiredAfterDays leaves minStopID at 0, which deletes
                // all child rows below.
                if (expiredAfterDays > 0)
                    {
                    //Verify there are any Job Reports in the Jobs database Table (routestop id gets ugly if this is attempted without a check)
                    additionalInfo = "Get Minumum StopID from table Jr - exception will occur if no Jr entries in database";
                    totalJrcount = 0;
                    //  Evaluate
                    try
                        {
                        // The count is taken again because MIN(StopID) on an empty table yields no
                        // usable value.
                        totalJrcount = await dbAsync.ExecuteScalarAsync<int>( "SELECT Count(*) FROM Jr"  );
                        }
            
                    catch (Exception ){ 
                                    //No records don't crash
                                    }

                    if(totalJrcount > 0)
                        {
                        minStopID = await dbAsync.ExecuteScalarAsync<int>("SELECT MIN(StopID) FROM Jr" );
                        additionalInfo = "";
                        }

                    }
                        

                // This relies on every child of a surviving report having a StopID at or above the
                // smallest StopID left in Jr.
                if (minStopID > 0)
                    {   
                    Logger.LogInfo ($"Removing Jr related information with StopID < {minStopID}");

                    additionalInfo = "removing timesheets...";
                    await dbAsync.ExecuteAsync("DELETE FROM JrPx WHERE StopID < ?", minStopID );

                    additionalInfo = "removing Timeslips...";
                    await dbAsync.ExecuteAsync ("DELETE FROM JrTimeslip WHERE StopID < ?", minStopID);

                    if (App.AS.MaterialTrackingEnabled)
                       {
                       additionalInfo = "removing materials...";
                       await dbAsync.ExecuteAsync ("DELETE FROM JrIx WHERE StopID < ?", minStopID);
                       }


                    // Step Three - delete JrCe
                    if (App.AS.EquipmentTrackingEnabled)
                        {
                        additionalInfo = "removing equipment...";
                        await dbAsync.ExecuteAsync ("DELETE FROM JrCe WHERE StopID < ?", minStopID);
                        }
                    }


                else
                    {
                    // This branch is reached when no reports remain or when the day count is not
                    // positive.
                    Logger.LogInfo ("Removing ALL Jr related information");

                    additionalInfo = "removing ALL timesheets...";
                    await dbAsync.ExecuteAsync("DELETE FROM JrPx" );

                    additionalInfo = "removing Timeslips...";
                    await dbAsync.ExecuteAsync("DELETE FROM JrTimeslip " );

                    if (App.AS.MaterialTrackingEnabled)
                        {
                        additionalInfo = "removing ALL materials...";
                        await dbAsync.ExecuteAsync("DELETE FROM JrIx" );
                        }


                   if (App.AS.EquipmentTrackingEnabled)
                        {
                        additionalInfo = "removing equipment...";
                        await dbAsync.ExecuteAsync("DELETE FROM JrCe" );
                        }
                    }

                }


        catch (Exception ex)
                {

                // The step label shows which delete failed. Earlier steps are already committed,
                // so the purge can stop partway.
                if(additionalInfo.Length > 2)
                   Logger.LogError ("PurgeExpiredJrAsync - " + additionalInfo);

                Logger.LogError ("PurgeExpiredJrAsync  Error - " + ex.Message);     

                }     
                
        }
    }
}
