/*
 * Reads and writes StopService rows in the local SQLite database, each call taking a connection
 * from DbService.GetAsyncConnection, which logs and throws if none opens. Besides single-row
 * insert and update, it sets status for one row or a stop's group rows, and builds StopServiceView
 * rows by joining RouteStop and StopService in either direction.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using SQLite;

using MELREVIO.Models;
using Cyrotor.Services;

namespace MELREVIO.Models
{
    public static class StopServiceDB
    {
        static public async Task<List<StopService>> SelectStopServicesForStopIDAsync(int stopID)
        {
            List<StopService> services = await DbService.GetAsyncConnection().QueryAsync<StopService>("SELECT * FROM  StopService WHERE StopID = ? ", stopID);
            return services;
        }

        static public async Task<int> InsertStopServiceAsync(StopService stopService)
        {
            // Returns the count of rows inserted; sqlite-net also writes the new auto-increment
            // key into stopService.StopServiceID.
            return await DbService.GetAsyncConnection().InsertAsync(stopService);
        }

        static public async Task<int> UpdateStopServiceAsync(StopService ss)
        {
            // Matches on the primary key StopServiceID and rewrites every mapped column; returns 0
            // if no row has that key.
            return await DbService.GetAsyncConnection().UpdateAsync(ss);
        }

        static public async Task<int> UpdateStopServiceStatusAsync(StopService ss)
        {
            return await DbService.GetAsyncConnection().ExecuteAsync("UPDATE StopService SET Status = ?  WHERE StopServiceID = ?", ss.Status, ss.StopServiceID);
        }

        static public async Task<int> UpdateStopServicesGroupStatusAsync(int stopID, string status)
        {
            // Only rows with GroupType 1 or 2 change; other rows at the stop keep their status.
            return await DbService.GetAsyncConnection().ExecuteAsync("UPDATE StopService SET Status = ?  WHERE StopID = ? AND GroupType IN(1,2)", status, stopID);
        }

        /// <summary>
        /// Get StopService joined with RouteStop info, either by stop service or as default sorted by work date and stop
        /// </summary>
        /// <param name="byStop"></param>
        /// <returns></returns>
        static public async Task<List<StopServiceView>> GetStopsServicesViewAsync(bool byStop = true)
        {
            List<StopServiceView> svcViews = new List<StopServiceView>();
            var cnn = DbService.GetAsyncConnection();
            if (byStop)
            {
                svcViews = await cnn.QueryAsync<StopServiceView>(_selectByStopView);
            }
            else // By service
            {
                svcViews = await cnn.QueryAsync<StopServiceView>(_selectByStopServiceView);
            }
            return svcViews;
        }
        /// <summary>
        /// Starting from RouteStop keeps stops with no services, as one row whose StopService
        /// columns are null; a stop with three services gives three rows. RouteStop.Status is
        /// aliased StopStatus to avoid clashing with StopService.Status; BudgetID and BudgetHrs are
        /// not selected, so they stay 0.
        /// </summary>
        static string _selectByStopView = "SELECT RouteStop.StopID, RouteStop.WorkDate, RouteStop.Instructions, \r\n                                RouteStop.Status AS StopStatus, RouteStop.WoID, RouteStop.CrewID, RouteStop.ContractID, RouteStop.StopNo, RouteStop.ServiceFor, \r\n                                RouteStop.Reference, StopService.StopServiceID, StopService.Task, StopService.StopServiceDescription, StopService.ServiceInstructions, StopService.VisitNo, StopService.Status  \r\n                                FROM RouteStop LEFT OUTER JOIN StopService \r\n                                ON RouteStop.StopID = StopService.StopID \r\n                                ORDER BY RouteStop.WorkDate, RouteStop.StopNo";

        /// <summary>
        /// Starting from StopService lists every service and drops stops without one; with no ORDER
        /// BY, row order is whatever SQLite returns.
        /// </summary>
        static string _selectByStopServiceView = "SELECT RouteStop.StopID, RouteStop.WorkDate, RouteStop.Instructions, \r\n                                RouteStop.Status AS StopStatus, RouteStop.WoID, RouteStop.CrewID, RouteStop.ContractID, RouteStop.StopNo, RouteStop.ServiceFor, RouteStop.Reference, \r\n                                StopService.StopServiceID, StopService.Task, StopService.StopServiceDescription, StopService.ServiceInstructions, StopService.VisitNo, StopService.Status \r\n                                FROM StopService LEFT OUTER JOIN RouteStop\r\n                                ON StopService.StopID = RouteStop.StopID ";

    }
}
