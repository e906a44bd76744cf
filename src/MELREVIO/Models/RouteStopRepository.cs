using MELREVIO.Resx;
using Cyrotor.Extensions;
using Cyrotor.Helpers;
using Cyrotor.Repository;
using Cyrotor.Services;
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace MELREVIO.Models
{
    /// <summary>
    /// This sigleton class is responsible for managing ALL Repository access to all stop objects 
    /// </summary>
    public static class RouteStopRepository
    {


        /// <summary>
        /// Counters shared by the whole app; FormatRouteStats rebuilds them from the global list
        /// each time it runs.
        /// </summary>
        static int route_stopCount;
        static int route_completeCount;
        static int route_pendingCount;
        static int route_openCount;
        static int route_inProcessCount;
        static int route_submittedCount;
        static int route_skippedCount;
        [SQLite.Ignore]
        public static string RouteStats { get; set; }

 
        /// <summary>
        /// Update a RouteStop entry in database
        /// </summary>
        /// <returns></returns>
        public static async Task<int> SaveStopAsync(RouteStop stop)
        {
            return await RouteStopDB.UpdateStopAsync(stop);
        }


        /// <summary>
        /// Retrieve route stop object for given job report list model
        /// </summary>
        /// <param name="jr"></param>
        /// <returns></returns>
        public static async Task<RouteStop> GetRouteStopForJobReport(JrView jr)
        {
            // attempt parent object locatation before attempting retrieval from db
            RouteStop rs;
            // Reloads the global list from the database when it holds another day, so the lookup
            // searches the job report's date.
            await VerifyGlobalRSLIsCurrent(jr.WorkDate);

            // Returns null when no stop in that day's list has the job report's StopID.
            rs = GlobalRSL.Instance.RouteStopList.FirstOrDefault(x => x.StopID == jr.StopID);

            return rs;
        }



        /// <summary>
        /// Perform cleanup by removing entries that are older then the number of days supplied
        /// </summary>
        /// <param name="expiredAfterDays"></param>
        /// <param name="dbAsync"></param>
        /// <returns>count of stop entries that were deleted</returns>
        public static async Task<int> PurgeExpiredStopsAsync(int expiredAfterDays = 3, SQLite.SQLiteAsyncConnection dbAsync = null)
        {
            Logger.LogInfo("Performing PurgeExpiredStopsAsync");
            DateTime purgeDate = DateTime.Now;
            // Example: with the default 3 and a run at noon on the 10th, stops with WorkDate
            // before noon on the 7th are deleted.
            purgeDate = purgeDate.AddDays(expiredAfterDays * -1);
            int affectedStopCount = 0;

            dbAsync = DbService.GetAsyncConnection(dbAsync);
            int stopcount = 0;
            int servicecount = 0;
            try
            {
                // Count failures are only logged; the counts then stay zero and both delete steps
                // are skipped.
                stopcount = await dbAsync.ExecuteScalarAsync<int>("SELECT Count(*) FROM RouteStop");
                servicecount = await dbAsync.ExecuteScalarAsync<int>("SELECT Count(*) FROM StopService");
                Logger.LogInfo(String.Format("Evaluating {0} Stops and {1} Services for purge.", stopcount, servicecount));

            }
            catch (Exception ex)
            {
                Logger.LogError("Evaluating stop and service count " + ex.Message);
            }

            if (stopcount > 0)
            {
                affectedStopCount = await dbAsync.ExecuteAsync("DELETE FROM RouteStop WHERE WorkDate < ?", purgeDate);
                Logger.LogInfo(string.Format("Purged {0} Expired Stop entries older than ", affectedStopCount) + purgeDate.ToString());
                stopcount = await dbAsync.ExecuteScalarAsync<int>("SELECT Count(*) FROM RouteStop");
            }

            if (servicecount > 0)
            {
                int stopMinVal = 0;
                if (stopcount > 0)
                {
                    // Stop IDs are auto-incremented, so the smallest surviving ID marks where
                    // older services can be cut.
                    stopMinVal = await dbAsync.ExecuteScalarAsync<int>("SELECT MIN(StopID) FROM RouteStop");
                }

                int cleanserviceCount = 0;

                //	Delete StopService entries that are older than the orphaned TopID 
                if (stopMinVal > 1)
                {
                    Logger.LogInfo(String.Format("Removing StopService where StopID < {0}", stopMinVal));
                    cleanserviceCount = await dbAsync.ExecuteAsync("DELETE FROM StopService WHERE StopID < ?", stopMinVal);
                }
                else if (stopcount == 0)
                {
                    Logger.LogInfo("Removing ALL StopService since there are NO STOPs remaining");
                    cleanserviceCount = await dbAsync.ExecuteAsync("DELETE FROM StopService");
                }

                Logger.LogInfo(string.Format("Purged {0} related Stop Services", cleanserviceCount));

            }

            return affectedStopCount;
        }


        public static async Task<int> ClearAllStopsAsync()
        {
            // Clears memory before the database so the list never shows stops already deleted.
            GlobalRSL.Instance.RouteStopList.Clear();
            return await RouteStopDB.DeleteAllStops();
        }






        /// <summary>
        /// Ensure that the Global RouteStopList is complete for selected date and return a results list
        /// of Today's stops
        /// 
        /// of Note:  the RSL and all components are runtiom, and should be refreshed from database periodically to prevent showing of state information after switching crews
        /// </summary>
        /// <param name="workDate"></param>
        /// <returns></returns>
		public static async Task<List<RouteStop>> GetStopsByWorkDateAsync(DateTime workDate)
        {
			Logger.LogInfo("GetStopsByWorkDateAsync");
            // Must run first so the count check below sees the list for the requested day.
            await VerifyGlobalRSLIsCurrent(workDate);

            //  Cleanup routine will refresh the route list using an async call. ensure that work is completed before using rsl list.
            //	latest code resturns the ready list to the work process.
            if (GlobalRSL.Instance.RouteStopList.Count == 0 && DateTimeUtils.DateFromDateTime(workDate) == DateTimeUtils.DateFromDateTime(DateTime.Now))
            {
                // An empty today triggers a server fetch of today's stops; the fetch merges into
                // the same global list read below. Another day is read from storage only.
                await RefreshScheduledStopsAsync(App.AS.CrewID);
            }


            // Stats must be rebuilt after any refresh so RouteStats reflects the returned list.
            FormatRouteStats();

			return GlobalRSL.Instance.RouteStopList.ToList();
        }

        /// <summary>
        /// Return list of today's stops after they had been refreshed from server.
        /// </summary>
        /// <param name="crewID"></param>
        /// <returns></returns>
        public static async Task<List<RouteStop>> RefreshScheduledStopsAsync(int crewID)
        {
            List<ScheduledService> scheduledServiceList;
            // Merging is skipped for an empty server result, so local stops stay as they are.
            scheduledServiceList = await StopServiceAPI.RetrieveTodaysScheduledStopsAsync(crewID);

            // stops exist, load & Merge any new stops to device local db NOTE THIS MUST RUN BEFORE GETTING RSL LIST!!
            if (scheduledServiceList.Count > 0)
            {
                await RouteStopRepository.MergeRouteStopsAsync(scheduledServiceList);
            }


            return GlobalRSL.Instance.RouteStopList.ToList();
        }

        public static async Task VerifyGlobalRSLIsCurrent(DateTime workDate)
        {
            // get the RouteStop list from approprate source for the currently set day
            DateTime dayStartDate = DateTimeUtils.DateFromDateTime(workDate);
            // check is current date.
            if (GlobalRSL.Instance.RouteStopList.Count > 0 && GlobalRSL.Instance.RouteStopList[0].WorkDate == dayStartDate)
            {
                return;
            }
            // Upper bound of 23:59:59 covers the full day for the inclusive range query.
            DateTime dayEndDate = new DateTime(workDate.Year, workDate.Month, workDate.Day, 23, 59, 59);

            GlobalRSL.Instance.SetRouteStopList(await RouteStopDB.SelecteStopsInDateRangeAsync(dayStartDate, dayEndDate));
        }


        private static void FormatRouteStats()
        {
            route_stopCount = GlobalRSL.Instance.RouteStopList.Count;
            // The skipped counter is not reset here, unlike the others.
            route_pendingCount = 0;
            route_openCount = 0;
            route_inProcessCount = 0;
            route_completeCount = 0;
            route_submittedCount = 0;

            foreach (RouteStop rs in GlobalRSL.Instance.RouteStopList)
            {
                if (rs.Status == StopJrStatus.pending)
                    route_pendingCount++;

                else if (rs.Status == StopJrStatus.complete)
                    route_completeCount++;

                else if (rs.Status == StopJrStatus.open)
                    route_openCount++;

                else if (rs.Status == StopJrStatus.inprocess)
                    route_inProcessCount++;

                else if (rs.Status == StopJrStatus.accepted)
                    route_submittedCount++;

                else if (rs.Status == StopJrStatus.skipped)
                    route_skippedCount++;

            }
            // AppResources.ROUTE_STATS must take six placeholders in this order: total, pending,
            // open, in-process, complete, submitted.
            RouteStats = string.Format(AppResources.ROUTE_STATS, route_stopCount, route_pendingCount, route_openCount, route_inProcessCount, route_completeCount, route_submittedCount);
        }


        /// <summary>
        /// Merge supplied list of scheduled stops into the local route list.  Existing stops are preserved, and new stops are appended.
        /// </summary>
        /// <param name="listScheduledService"></param>
        /// <returns></returns>
        public static async Task<int> MergeRouteStopsAsync(List<ScheduledService> listScheduledService)
        {
            int insertedServiceCount = 0;

            // ensure the RSL is current for today
            await VerifyGlobalRSLIsCurrent(DateTimeUtils.DateFromDateTime(DateTime.Now));
            // Iterates a copy because removals below change the global list.
            List<RouteStop> existingStopList = GlobalRSL.Instance.RouteStopList.ToList();

            // cull existing entries based on lack of confirmation from server
            foreach (RouteStop existingStop in existingStopList)
            {
                // Bypass Overheads	from Server Sync
                if (existingStop.JobTypeID == App.AS.OverheadJobTypeID) continue;

                // remove entries that can't be altered
                if (existingStop.Status == StopJrStatus.pending || existingStop.Status == StopJrStatus.skipped)
                {
                    await RouteStopRepository.RemoveStopFromRouteAsync(existingStop);
                    continue;
                }

                // remove or correct entries matching work orders only since contract jobs don't change
                if (existingStop.Status == StopJrStatus.open)
                {
                    // Open stops survive only when the server still lists the same work order and
                    // contract pair.
                    if (listScheduledService.FirstOrDefault(ss => ss.WoID == existingStop.WoID && ss.ContractID == existingStop.ContractID) == null)
                    {
                        await RouteStopRepository.RemoveStopFromRouteAsync(existingStop);
                        continue;
                    }

                    // cull existing services for the order and re-attach services that are mapped on the server
                    // clear in db
                    await RouteStopDB.DeleteStopServicesAsync(existingStop.StopID);

                    // clear in ram 
                    existingStop._listStopServices.Clear();
                }

            }

            // Add new entries returned from server call
            foreach (ScheduledService ss in listScheduledService)
            {

                // Counts every service that was attached or produced a new stop; failed and denied
                // services are not counted.
                if (await RouteStopRepository.AddEligibleServiceToStopAsync(new EligibleService()
                {
                    WoID = ss.WoID,
                    StopNo = ss.StopNo,
                    CrewID = ss.CrewID,
                    ContractID = ss.ContractID,
                    ContractCode = ss.ContractCode,
                    JobType = ss.JobType,
                    JobTypeID = ss.JobTypeID,
                    ServiceFor = ss.ServiceFor,
                    Instructions = ss.Instructions,
                    Reference = ss.Reference,
                    StopDescription = ss.StopDescription,
                    SiteID = ss.SiteID,
                    SiteDirections = ss.SiteDirections,
                    SiteNotes = ss.SiteNotes,
                    JobAddress = ss.JobAddress,
                    SvcVisitID = ss.SvcVisitID,
                    BudgetID = ss.BudgetID,
                    SvcCode = ss.SvcCode,
                    GroupType = ss.GroupType,
                    VisitNo = ss.VisitNo,
                    Task = ss.Task,
                    BudgetHrs = ss.BudgetHrs,
                    ServiceInstructions = ss.ServiceInstructions,
                    ServiceDescription = ss.ServiceDescription
                }) is AddServiceResult.NewStop or AddServiceResult.AddServicetoExisting or AddServiceResult.AddStopForRevisit) insertedServiceCount++;
            }


            // Sorting by StopNo keeps display order after new stops were appended.
            GlobalRSL.Instance.RouteStopList.Sort(s => s.StopNo);
            FormatRouteStats();

            return insertedServiceCount;
        }


        /// <summary>
        /// Duplicate given stop and stop services for revisit on route doing business
        /// </summary>
        /// <param name="sourceStop"></param>
        /// <returns></returns>
        public static async Task<AddServiceResult> CloneStopForRevistAsync(RouteStop sourceStop)
        {

            // Create a DUPLICATE of the entire Stop object as a NEW Stop
            RouteStop stop = RouteStop.CloneFromStop(sourceStop);
            // Services are loaded before StopID is reset, so they are read for the source stop.
            List<StopService> serviceList = await StopServiceRepository.SetupStopServicesForStopAsync(stop);

            // set some required stop props that must be different then original
            stop.StopID = 0;
            stop.Status = StopJrStatus.open;
            // StopNo 99 and above are left out of the max; Max throws if no stop has StopNo below
            // 99.
            int maxStopNo = GlobalRSL.Instance.RouteStopList.Where(s => s.StopNo < 99).Max(s => s.StopNo);  // don't include 99 in this call
            maxStopNo++;
            // Example: stops 1, 2, 5 and 99 give the copy StopNo 6.
            stop.StopNo = maxStopNo;


            // Write new Stop object to DB
            if (await RouteStopDB.InsertStopAsync(stop) > 0)
            {
                GlobalRSL.Instance.RouteStopList.Add(stop);
                GlobalRSL.Instance.RouteStopList.Sort(s => s.StopNo);
            }
            else
            {
                // flag failed
                return AddServiceResult.AddServiceOpFailed;
            }

            // Write new Stop Services to DB
            foreach (var cb in serviceList)
            {
                // Points each service at the new row's ID, which the insert assigned above.
                cb.StopID = stop.StopID;
                // database trigger generates new primary key GUID and becomes part of new array
                await StopServiceDB.InsertStopServiceAsync(StopService.CloneFromStopService(cb));
            }
            // The loaded services are the source's rows: the copy reads its own back when needed.
            stop._listStopServices.Clear();

            FormatRouteStats();

            return AddServiceResult.AddStopForRevisit;
        }



        /// <summary>
        /// Add an eligible service to a give stop in the RouteStopLIst.
        /// Requires the eligible service item
        /// </summary>
        /// <param name="eligibleSvc"></param>
        /// <returns></returns>
        public static async Task<AddServiceResult> AddEligibleServiceToStopAsync(EligibleService eligibleSvc)
        {
            AddServiceResult result = AddServiceResult.ServiceNotAdded;

            // find the parent stop to add service to, by matching the OrderID,
            RouteStop stop = GlobalRSL.Instance.RouteStopList.FirstOrDefault(s => s.ContractID == eligibleSvc.ContractID && s.WoID == eligibleSvc.WoID);
            if (stop != null)
            {
                await StopServiceRepository.SetupStopServicesForStopAsync(stop);

                //	Update the StopNo of the Order is exists and a value was provide (for work orders)
                if (eligibleSvc.StopNo > 0 && stop.StopNo != eligibleSvc.StopNo)
                {
                    stop.StopNo = eligibleSvc.StopNo;
                    await RouteStopDB.UpdateStopAsync(stop);
                }
            }
            else
            {
                // if adding a new order as opposed to a service to an existing order, start by creating new order row object
                stop = new RouteStop();

                // get the next stopID based on what is available in the mystop collection 

                stop.StopNo = eligibleSvc.StopNo;

                // otherwise keep the supplied value of the StopNo
                // set the stop number based on next highest value to what already exists in RSL
                if (stop.StopNo == 0)
                {
                    if (GlobalRSL.Instance.RouteStopList.Count > 0)
                    {
                        // Numbers at 99 and above are skipped, so a list holding only those makes
                        // Max throw.
                        stop.StopNo = 1 + GlobalRSL.Instance.RouteStopList.Where(s => s.StopNo < 99).Max(s => s.StopNo); // don't include overhead in this query
                    }
                    else
                    {
                        stop.StopNo = 1;
                    }
                }

                stop.ContractID = eligibleSvc.ContractID;
                stop.JobTypeID = eligibleSvc.JobTypeID;
                stop.JobType = eligibleSvc.JobType;
                stop.WoID = eligibleSvc.WoID;
                stop.CrewID = App.AS.CrewID;
                stop.ServiceFor = eligibleSvc.ServiceFor;
                stop.ContractCode = eligibleSvc.ContractCode;
                stop.StopDescription = eligibleSvc.StopDescription;
                stop.StopDetails = eligibleSvc.StopDetails;
                stop.Reference = eligibleSvc.Reference;
                stop.SiteID = eligibleSvc.SiteID;
                stop.SiteDirections = eligibleSvc.SiteDirections;
                stop.SiteNotes = eligibleSvc.SiteNotes;
                stop.JobAddress = eligibleSvc.JobAddress;
                stop.Instructions = eligibleSvc.Instructions;
                // WorkDate is today, so the stop lands in today's list after the setter drops the
                // time.
                stop.WorkDate = DateTime.Now;
                stop.Status = StopJrStatus.pending;

                result = AddServiceResult.NewStop;

                // create this new stop in database and the memory list version (to also update the UI)
                if (await RouteStopDB.InsertStopAsync(stop) > 0)
                {
                    GlobalRSL.Instance.RouteStopList.Add(stop);

                    // setup default order

                    GlobalRSL.Instance.RouteStopList.Sort(s => s.StopNo);
                }
                else
                {
                    result = AddServiceResult.AddServiceOpFailed;
                    return result;
                }

            }


            // attach current service object to the stop object in current memory and database
            result = await AttachServiceToStopAsync(stop, eligibleSvc);
            if (result == AddServiceResult.AddServicetoExisting)
            {
                // locate location of new object in the stopserviceList
                int addedServiceIndex = stop._listStopServices.Count - 1;

                //	Init New Materials (IX) 
                if (addedServiceIndex >= 0)
                {
                    if (App.AS.MaterialTrackingEnabled)
                    {
                        await StopServiceRepository.GetStopServiceMaterialAsync(stop, stop._listStopServices[addedServiceIndex]);
                    }


                    //	Init Equipment (CE) now that we have the row id. 
                    if (App.AS.EquipmentTrackingEnabled)
                    {
                        await StopServiceRepository.GetStopServiceEquipmentAsync(stop, stop._listStopServices[addedServiceIndex]);
                    }
                }

            }

            FormatRouteStats();
            return result;
        }



        public static async Task<AddServiceResult> AttachServiceToStopAsync(RouteStop stop, EligibleService service)
        {
            // A false return maps to AddServiceOpDenied, which callers do not count as added.
            if (await StopServiceRepository.AttachEligibleServiceToStopAsync(stop, service))
            {
                return AddServiceResult.AddServicetoExisting;
            }
            else return AddServiceResult.AddServiceOpDenied;
        }



        /// <summary>
        /// Remove supplied stop from database and from LIST component api
        /// </summary>
        /// <param name="stop"></param>
        /// <returns></returns>
        public static async Task RemoveStopFromRouteAsync(RouteStop stop)
        {
            // remove confirmed, remove the stop from route data source db
            await RouteStopDB.DeleteStopAsync(stop.StopID);

            // remove from route list UI
            GlobalRSL.Instance.RouteStopList.Remove(stop);
            FormatRouteStats();
        }

        /// <summary>
        /// Perform stop object status update on route and db for given Stop
        /// </summary>
        /// <param name="stopID"></param>
        /// <param name="status"></param>
        /// <returns></returns>
        public static async Task SetStopStatusAsync(int stopID, string status)
        {
            // load the stop from memory
            RouteStop rs = GlobalRSL.Instance.RouteStopList.FirstOrDefault(s => s.StopID == stopID) ?? await RouteStopDB.SelectStopAsync(stopID);
            // A stop not in memory (another day's, or after a restart) is read from the database.
            if (rs == null) throw new Exception(String.Format("Could not locate RouteStop for ID #{0} !!", stopID));

            // save update
            rs.Status = status;
            await RouteStopDB.UpdateStopAsync(rs);
        }



    }
}
