/*
 * Caches crew equipment. A refresh fetches the assigned and the eligible equipment from two
 * routes, merges them by CeID, replaces the Equipment table and hands the merged list to
 * ActiveCrew. The getters fall back to a refresh when their source is empty.
 */
using Newtonsoft.Json;
using Cyrotor.Services;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace MELREVIO.Models {
    public static class EquipmentRepository {
        /// <summary>
        /// The in-memory list comes first; when empty, a refresh fills it and it is read again, so
        /// crewID only matters for that refresh.
        /// </summary>
        public static async Task<List<Equipment>> GetCrewAssignedEquipmentAsync(int crewID) {
            Logger.LogInfo("Performing GetCrewAssignedEquipmentAsync()");
            var list = await ActiveCrew.GetCrewEquipmentAsync();
            if (list.Count == 0) {
                await RefreshCrewEquipmentAsync(crewID);
                list = await ActiveCrew.GetCrewEquipmentAsync();
            }
            return list;

        }

        /// <summary>
        /// Deletes the cache after both server calls, so a failed call leaves the table as it was.
        /// </summary>
        public static async Task<List<Equipment>> RefreshCrewEquipmentAsync(int crewID) {
            Logger.LogInfo("Performing RefreshCrewEquipmentAsync()");
            var assignedEquipment = await EquipmentAPI.RetreiveCrewAssignedEquipmentAsync(crewID);
            var fullEquipment = await EquipmentAPI.RetreiveCrewEligibleEquipmentAsync(crewID);
            await EquipmentDB.DeleteAllCrewEquipmentAsync();
            // Assigned items come first and win over eligible ones with the same CeID: assigned
            // 10, 11 and eligible 11, 12 give 10, 11, 12.
            foreach(var equip in fullEquipment) {
                var ee = assignedEquipment.FirstOrDefault(e => equip.CeID == e.CeID);
                if (ee == null) {
                    assignedEquipment.Add(equip);
                }
            }
            // An empty merge leaves the table empty after the delete.
            if (assignedEquipment.Count > 0) {
                await EquipmentDB.InsertCrewEquipmentAsync(assignedEquipment);
            }
            // write this equipment to the ActiveCrew class for global use
            ActiveCrew.SetCrewEquipment(assignedEquipment);
            return assignedEquipment;
        }

        /// <summary>
        /// Reads every cached row; an empty table returns the refresh's merged list instead.
        /// </summary>
        public static async Task<List<Equipment>> GetAllCrewEligibleEquipmentAsync(int crewID) {
            var list = await EquipmentDB.SelectAllCrewEligibleEquipmentAsync();
            if (list.Count == 0) {
                return await RefreshCrewEquipmentAsync(crewID);
            }
            return list;
        }



    }

    public class EquipmentAPI {
        public static async Task<List<Equipment>> RetreiveCrewAssignedEquipmentAsync(int crewID) {
            var json = await RestService.GetREST($"CIS_Crewmembers/Equipment/{crewID}", "");
            return JsonConvert.DeserializeObject<List<Equipment>>(json);
        }

        public static async Task<List<Equipment>> RetreiveCrewEligibleEquipmentAsync(int crewID) {
            var json = await RestService.GetREST($"CIS_Equipment/CrewEligible/{crewID}", "");
            return JsonConvert.DeserializeObject<List<Equipment>>(json);
        }
    }

    public class EquipmentDB {
        public static async Task<List<Equipment>> SelectCrewAssignedEquipmentAsync(int crewID) {
            // The ? placeholder is bound to crewID by the query call.
            string qryEquipment = "SELECT * FROM Equipment WHERE CrewID = ? ";
            Logger.LogInfo("Performing SelectCrewEquipmentAsync()");
            return await DbService.GetAsyncConnection().QueryAsync<Equipment>(qryEquipment, crewID);
        }

        public static async Task<List<Equipment>> SelectAllCrewEligibleEquipmentAsync() {
            // No crew filter; the table holds one refresh's merged list.
            string qryEquipment = "SELECT * FROM Equipment ";
            Logger.LogInfo("Performing SelectCrewEligibleEquipmentAsync()");
            return await DbService.GetAsyncConnection().QueryAsync<Equipment>(qryEquipment);
        }

        public static async Task<int> InsertCrewEquipmentAsync(List<Equipment> list) {
            Logger.LogInfo("Performing InsertCrewAssignedEquipmentAsync()");
            return await DbService.GetAsyncConnection().InsertAllAsync(list);

        }

        public static async Task<int> DeleteAllCrewEquipmentAsync() {
            Logger.LogInfo("Performing DeleteAllCrewEligibleEquipmentAsync()");
            string sql = "DELETE FROM Equipment";
            return await DbService.GetAsyncConnection().ExecuteAsync(sql);
        }
    }
}
