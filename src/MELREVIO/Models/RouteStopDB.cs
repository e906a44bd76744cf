using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using SQLite;
using Cyrotor.Services;

namespace MELREVIO.Models
{
    public static class RouteStopDB
    {
        /// <summary>
        /// Retrieve stop objects bounded by date range specified in startDate and endDate params
        /// </summary>
        /// <param name="startDate"></param>
        /// <param name="endDate"></param>
        /// <returns></returns>
        public static async Task<List<RouteStop>> SelecteStopsInDateRangeAsync(DateTime startDate, DateTime endDate)
        {
            var dbAsync = DbService.GetAsyncConnection();
            // Both bounds are inclusive and rows come back ordered by StopNo.
            return await dbAsync.QueryAsync<RouteStop>("SELECT * FROM  RouteStop WHERE WorkDate >= ? AND WorkDate <= ? ORDER BY StopNo", startDate, endDate);
        }

        public static async Task<RouteStop> SelectStopAsync(int stopID)
        {
            var dbAsync = DbService.GetAsyncConnection();
            List<RouteStop> rsList = await dbAsync.QueryAsync<RouteStop>("SELECT * FROM  RouteStop WHERE StopID = ?", stopID);
            if (rsList.Count > 0)
            {
                return rsList[0];
            }
            else throw new Exception($"RouteStop {stopID} not found");
        }


        /// <summary>
        /// Update Stop in database 
        /// </summary>
        /// <param name="stop"></param>
        /// <param name="dbAsync">optional async data connection argument for use inside of transactions</param>
        /// <returns></returns>
        public static async Task<int> UpdateStopAsync(RouteStop stop, SQLite.SQLiteAsyncConnection dbAsync = null)
        {
            Logger.LogInfo("Performing UpdateStopAsync()");
            dbAsync = DbService.GetAsyncConnection(dbAsync);
            // Updates the row matched by StopID; returns zero when that row is absent.
            return await dbAsync.UpdateAsync(stop);
        }

        /// <summary>
        /// Remove given entry from database
        /// </summary>
        /// <returns></returns>
        public static async Task<int> DeleteStopAsync(int stopID, bool cascadeJobReports = true)
        {
            Logger.LogInfo("Performing DeleteStopAsync()");
            var dbAsync = DbService.GetAsyncConnection();

            // Remove the stop
            int result = await dbAsync.ExecuteAsync("DELETE FROM RouteStop WHERE StopID = ?", stopID);

            // Remove from services from db
            await DeleteStopServicesAsync(stopID, cascadeJobReports, dbAsync);


            // Remove associated job reports where no longer required
            // where scenario mat be that worker is removing all services from a stop
            if (cascadeJobReports)
            {
                // Job reports are kept when cascadeJobReports is false, so a stop can be rebuilt
                // without losing them.
                await dbAsync.ExecuteAsync("DELETE FROM Jr WHERE StopID = ?", stopID);
            }

            return result;
        }

        /// <summary>
        /// Remove services assoiciated with given stop and perform a cascade for job reports if flag was set true
        /// </summary>
        /// <param name="stopID"></param>
        /// <param name="cascadeJobReports"></param>
        /// <returns></returns>
        public static async Task DeleteStopServicesAsync(int stopID, bool cascadeJobReports = true, SQLite.SQLiteAsyncConnection dbAsyncXAction = null)
        {
            Logger.LogInfo("Performing DeleteStopServicesAsync()");
            SQLite.SQLiteAsyncConnection dbAsync;
            // A passed connection is reused so the deletes can share a caller's transaction.
            if (dbAsyncXAction == null)
            {
                dbAsync = DbService.GetAsyncConnection();
            }
            else
            {
                dbAsync = dbAsyncXAction;
            }
            await dbAsync.ExecuteAsync("DELETE FROM StopService WHERE StopID = ?", stopID);
            if (cascadeJobReports)
            {
                await dbAsync.ExecuteAsync("DELETE FROM JrPx WHERE StopID = ?", stopID);
                await dbAsync.ExecuteAsync("DELETE FROM JrTimeslip WHERE StopID = ?", stopID);
                // JrIx and JrCe rows are only removed while their tracking feature is on, so rows
                // left from when it was off remain.
                if (App.AS.MaterialTrackingEnabled)
                {
                    await dbAsync.ExecuteAsync("DELETE FROM JrIx WHERE StopID = ?", stopID);
                }

                if (App.AS.EquipmentTrackingEnabled)
                {
                    await dbAsync.ExecuteAsync("DELETE FROM JrCe WHERE StopID = ?", stopID);
                }

            }
        }

        /// <summary>
        /// Insert stop entry into Database
        /// </summary>
        /// <param name="stop"></param>
        /// <returns></returns>
        public static async Task<int> InsertStopAsync(RouteStop stop)
        {
            Logger.LogInfo("Performing InsertStopAsync()");
            var dbAsync = DbService.GetAsyncConnection();
            // Returns rows inserted; on success SQLite-net writes the new autoincrement ID back
            // into stop.StopID.
            return await dbAsync.InsertAsync(stop);
        }


        /// <summary>
        /// Remove daily schedule for the crew bound device
        /// </summary>
        /// <returns></returns>
        public static async Task<int> DeleteAllStops(SQLite.SQLiteAsyncConnection dbAsync = null)
        {
            Logger.LogInfo("Performing DeleteStops()");
            dbAsync = DbService.GetAsyncConnection(dbAsync);
            // Services go too since none may outlive their stops; only the stop count is returned.
            var stopcount = await dbAsync.ExecuteAsync("DELETE FROM RouteStop");
            var servicecount = await dbAsync.ExecuteAsync("DELETE FROM StopService");
            Logger.LogInfo(String.Format("Removing {0} Stops and {1} Services for purge.", stopcount, servicecount));
            return stopcount;
        }


    }
}
