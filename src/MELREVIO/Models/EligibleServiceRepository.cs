/*
 * Caches the services the settings crew may perform. Reads go to the local table first and fetch
 * from the server only when it is empty; a fetch always replaces the whole table.
 */
using Newtonsoft.Json;
using Cyrotor.Interfaces;
using Cyrotor.Services;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace MELREVIO.Models {
    public static class EligibleServiceRepository {

        /// <summary>
        /// The delete runs even for an empty or null server list, so such a response empties the
        /// cache.
        /// </summary>
        public static async Task<List<EligibleService>> AcquireEligibleServicesAsync() {
            Logger.LogInfo($"AcquireEligibleServicesAsync");
            var serviceList = await EligibleServiceAPI.RetreiveEligibleServices();
            await EligibleServiceDB.ClearAndInsertEligibleServicesAsync(serviceList);
            return serviceList;
        }

        /// <summary>
        /// An empty table triggers a fetch, so a crew with no services fetches on every call.
        /// </summary>
        public static async Task<List<EligibleService>> GetCrewEligibleServicesAsync() {
            Logger.LogInfo($"GetCrewEligibleServicesAsync");
            var serviceList = await EligibleServiceDB.SelectEligibleServicesAsync();
            if (serviceList.Count == 0) {
                serviceList = await AcquireEligibleServicesAsync();
            }
            return serviceList;
        }


    }

    class EligibleServiceAPI {
        public static async Task<List<EligibleService>> RetreiveEligibleServices() {
            Logger.LogInfo($"RetreiveEligibleServices");
            // The crew ID is read from settings at call time.
            var json = await RestService.GetREST($"CIS_Services/CrewEligible/{App.AS.CrewID}", "");
            var serviceList = new List<EligibleService>();
            if (json != null) {
                serviceList = JsonConvert.DeserializeObject<List<EligibleService>>(json);
            }
            return serviceList;
        }
    }



    public static class EligibleServiceDB {
        public static async Task<List<EligibleService>> SelectEligibleServicesAsync() {
            Logger.LogInfo($"SelectEligibleServicesAsync");
            var dbAsync = DbService.GetAsyncConnection();
            return await dbAsync.QueryAsync<EligibleService>("SELECT * FROM  EligibleService");
        }


        /// <summary>
        /// Returns true whatever the counts; they are only logged, e.g. 12 removed then 0 retrieved
        /// for a null list.
        /// </summary>
        public static async Task<bool> ClearAndInsertEligibleServicesAsync(List<EligibleService> serviceList) {
            Logger.LogInfo($"ClearAndInsertEligibleServicesAsync");
            var dbAsync = DbService.GetAsyncConnection();
            var deletedCount = await dbAsync.ExecuteAsync("DELETE FROM EligibleService");
            var insertedCount = 0;
            if (serviceList != null && serviceList.Count > 0) {
                insertedCount = await dbAsync.InsertAllAsync(serviceList);
            }
            Logger.LogInfo($"Initialize Eligible Services removed {deletedCount} then retrieved {insertedCount} eligible services");
            return true;
        }
    }
}
