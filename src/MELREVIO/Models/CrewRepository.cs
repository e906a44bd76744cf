/*
 * Keeps the crew list, the active crew's members and the crew-eligible employees in a local
 * database and refreshes them from REST routes. CrewAPI fetches JSON and deserializes it with
 * Json.NET, CrewDB runs single statements on the DbService connection, and CrewRepository joins
 * them while keeping the shared ActiveCrew.Members list in step with the Crewmember table.
 * Replacing a table is always delete-all then insert. The membership counters and status text are
 * only current after FormatCrewMembershipStatus runs, so each method that changes
 * ActiveCrew.Members calls it afterwards.
 */
using Newtonsoft.Json;
using Cyrotor.DataUtilities;
using Cyrotor.Interfaces;
using Cyrotor.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MELREVIO.Resx;



namespace MELREVIO.Models {

    public class CrewRepository {


        /// <summary>
        /// Set only by FormatCrewMembershipStatus; active counts every member that is neither
        /// absent nor an addition, and the counts can lag the list between recounts.
        /// </summary>
        private static int cm_activeCount;
        private static int cm_absentCount;
        private static int cm_additionCount;

        /// <summary>
        /// Appends to the Crew table without deleting existing rows; ResetCrewListAsync is the
        /// replacing form.
        /// </summary>
        public static async Task SetCrewListAsync(List<Crew> listCrews) {
            await CrewDB.InsertCrewsAsync(listCrews);
        }
        
        public static async Task ResetCrewListAsync(List<Crew> listCrews) {
            await CrewDB.DeleteAllCrewsAsync();
            await CrewDB.InsertCrewsAsync(listCrews);
        }

        /// <summary>
        /// Reads cached crews in name order; the settings crew is appended only to the returned
        /// list, never stored, so cached crews 3 and 5 with settings crew 7 return 3, 5, 7 whatever
        /// 7's name.
        /// </summary>
        public static async Task<List<Crew>> GetCrewListAsync() {
            var dbCrewList = await CrewDB.SelectCrewsAsync();
            // add an acive crew if it is not on the list
            if (App.AS.CrewID > 0) {
                var crew = dbCrewList.FirstOrDefault(p => p.CrewID == App.AS.CrewID);
                if (crew == null) {
                    crew = new Crew()
                    {
                        CrewID = App.AS.CrewID,
                        CrewName = App.AS.Crewname
                    };
                    dbCrewList.Add(crew);
                }
            }
            return dbCrewList;
        }

        /// <summary>
        /// The server list is returned as fetched, without the settings crew that the cache
        /// fallback would add.
        /// </summary>
        public static async Task<List<Crew>> RefreshCrewListAsync() {
            Logger.LogInfo("Performing RetrieveCrewListAsync()");
            var crewList = await CrewAPI.RetrieveCrewListAsync();
            // Only a list of two or more crews replaces the cache; one or zero crews, or no
            // response, fall back to the cached list.
            if (crewList.Count > 1) {
                Logger.LogInfo("Performing ResetCrewListAsync()");
                await ResetCrewListAsync(crewList);
            }
            else {
                Logger.LogInfo("Performing GetCrewListAsync()");
                crewList = await GetCrewListAsync();
            }
            return crewList;
        }

        /// <summary>
        /// Rebuilt by FormatCrewMembershipStatus from the CREWMEMBERS_STATS resource; empty until
        /// the first recount.
        /// </summary>
        public static string CrewMembershipStatus
        { get; set; } = "";


        /// <summary>
        /// With 5 members of whom 1 is absent this is true; with 5 standard members it is false.
        /// </summary>
        public static bool IsNonStandardCrew => cm_additionCount + cm_absentCount > 0; 


        /// <summary>
        /// Serves the in-memory members when there are any; otherwise loads the table by tag,
        /// recounts and takes the crew name from the first row. An empty table leaves the name as
        /// it was and is read again next call.
        /// </summary>
        public static async Task<List<Crewmember>> GetDesignatedCrewmembersAsync() {
            if (ActiveCrew.Members.Count > 0) {
                return ActiveCrew.Members;
            }
            ActiveCrew.Members = await CrewDB.SelectCrewmembersAsync();
            FormatCrewMembershipStatus();
            if (ActiveCrew.Members.Count > 0) {
                ActiveCrew.Crewname = ActiveCrew.Members[0].CrewName;
            }
            return ActiveCrew.Members;

        }

        // contacts the server to get the latest standard crew, remove additions update absences
        public static async Task<List<Crewmember>> PerformCrewmemberAdjustmentAsync(int woID) {                            
            // update the standard crew

            var listCrewA = await CrewAPI.RetrieveCrewmembersAsync(App.AS.CrewID);
            // A null response keeps the current members; clearing first also empties the old list
            // object for any code still holding it.
            if (listCrewA != null) {
               ActiveCrew.Members.Clear();
                ActiveCrew.Members = listCrewA;
            }

            // get the adjusted crew for this work order
            var listCrewS = await CrewAPI.RetrieveAdjustedCrewmembersAsync(App.AS.CrewID, woID);
            // adjust and update the crew

            if (listCrewS.Count > 0) {
                // Merges by CrewMemberPxID: standard A, B, C with adjusted B, C, D give A absent,
                // B and C standard, D addition. An empty adjusted list skips the merge, so
                // statuses stay as they were.
                var updatedCrew = new List<Crewmember>();
                foreach (var cm in ActiveCrew.Members) {
                    // Earlier additions are dropped; the second loop re-adds those still on the
                    // work order's list.
                    if (cm.Status == CmStatus.addition) {
                        continue;
                    }
                    if (listCrewS.Find(dcm => cm.CrewMemberPxID == dcm.CrewMemberPxID) == null) {
                        cm.Status = CmStatus.absent;
                    }
                    else {
                        cm.Status = CmStatus.standard;
                    }
                    updatedCrew.Add(cm);
                }
                foreach (var cm in listCrewS) {
                    if (updatedCrew.Find(cm1 => cm1.CrewMemberPxID == cm.CrewMemberPxID) == null) {
                        cm.Status = CmStatus.addition;
                        updatedCrew.Add(cm);
                    }

                }

                ActiveCrew.Members = updatedCrew;
            }

            // The day's crew is kept, so status changes and restarts build on it.
            await ResetCrewAsync(ActiveCrew.Members);
            // Recount after storing so IsNonStandardCrew and the status text reflect the merge.
            FormatCrewMembershipStatus();
            return ActiveCrew.Members;
        }


        /// <summary>
        /// Stores the server's standard crew, then makes it the active crew with its ID and name
        /// and recounts; a null response changes none of that, but the equipment refresh still
        /// runs.
        /// </summary>
        public static async Task RefreshStandardCrewAsync(int crewid) {
            var listCrew = await CrewAPI.RetrieveCrewmembersAsync(crewid);
                                              
            if (listCrew != null) {
                await ResetCrewAsync(listCrew);
                ActiveCrew.Members.Clear();
                ActiveCrew.Members = listCrew;
                FormatCrewMembershipStatus();
                // Cleared first so an empty crew leaves no stale name.
                ActiveCrew.Crewname = "";
                ActiveCrew.CrewID = crewid;
                if (listCrew.Count > 0) {
                    ActiveCrew.Crewname = listCrew[0].CrewName;
                    if (ActiveCrew.Crewname != App.AS.Crewname) {
                        App.AS.Crewname = ActiveCrew.Crewname;
                        // update the app settings
                        Settings.AddOrUpdateValue(str.Crew, App.AS.Crewname, false);
                    }
                }
            }
            if (App.AS.EquipmentTrackingEnabled) {
                await EquipmentRepository.RefreshCrewEquipmentAsync(App.AS.CrewID);
            }
        }


        /// <summary>
        /// Returns the in-memory equipment when it has items; otherwise, with tracking on, loads it
        /// and copies it into ActiveCrew.AssignedEquipment, and with tracking off returns an empty
        /// new list.
        /// </summary>
        public static async Task<List<Equipment>> GetActiveCrewEquipmentAsync() {
            if (ActiveCrew.AssignedEquipment.Count > 0) {
                return ActiveCrew.AssignedEquipment;
            }
            var assignedEquipment = new List<Equipment>();
            if (App.AS.EquipmentTrackingEnabled) {
                assignedEquipment = await EquipmentRepository.GetCrewAssignedEquipmentAsync(App.AS.CrewID);
                // The refresh behind that call has filled ActiveCrew.AssignedEquipment already.
                ActiveCrew.AssignedEquipment.Clear();
                // Clearing before the copy keeps each item once.
                foreach (var equip in assignedEquipment) {
                    ActiveCrew.AssignedEquipment.Add(equip);
                }
            }
            return assignedEquipment;
        }


        /// <summary>
        /// Status text arguments are total, active, absent, additions: 6 members with 1 absent and
        /// 2 additions give 6, 3, 1, 2.
        /// </summary>
        static void FormatCrewMembershipStatus() {
            cm_activeCount = 0;
            cm_absentCount = 0;
            cm_additionCount = 0;
            foreach (var cm in ActiveCrew.Members) {
                if (cm.Status == CmStatus.absent) {
                    cm_absentCount++;
                }
                else if (cm.Status == CmStatus.addition) {
                    cm_additionCount++;
                }
                else {
                    cm_activeCount++;
                }
            }
            CrewMembershipStatus = string.Format(AppResources.CREWMEMBERS_STATS, ActiveCrew.Members.Count, cm_activeCount, cm_absentCount, cm_additionCount);

        }


        /// <summary>
        /// Matches EmployeePxID against CrewMemberPxID and returns null for someone already on the
        /// crew; otherwise stores and returns a new addition for the settings crew.
        /// </summary>
        public static async Task<Crewmember> AddEmployeeToCrewAsync(Employee employee) {
            if (ActiveCrew.Members.Find(cm => cm.CrewMemberPxID == employee.EmployeePxID) != null) {
                return null;
            }
            var cm = new Crewmember()
            {
                CrewMemberPxID = employee.EmployeePxID,
                EmployeeID = employee.EmployeeID,
                Name = employee.Name,
                CrewmemberTag = employee.EmployeeTag,
                Status = CmStatus.addition,
                CrewID = App.AS.CrewID
            };
            await AddDesignatedCrewmemberAsync(cm);
            return cm;
        }



        // DATABASE / COLLECTIONS

        public static async Task ResetCrewAsync(List<Crewmember> crewmembersList) {
            // Afterwards the table holds exactly the given list, absent members and additions
            // included.
            await CrewDB.DeleteAllCrewmembersAsync();
            await CrewDB.InsertCrewmembersAsync(crewmembersList);
        }

        /// <summary>
        /// Row first, then the in-memory list, then a recount so the new addition is counted.
        /// </summary>
        public static async Task AddDesignatedCrewmemberAsync(Crewmember crewmember) {
            await CrewDB.InsertCrewmembersAsync(new List<Crewmember> { crewmember });
            ActiveCrew.Members.Add(crewmember);
            FormatCrewMembershipStatus();
        }

        /// <summary>
        /// Writes only when a member with the same CrewMemberPxID is on the crew; the recount
        /// always runs, picking up status changes made on shared member objects.
        /// </summary>
        public static async Task UpdateDesignatedCrewmemberAsync(Crewmember crewmember) {
            if (ActiveCrew.Members.Find(cm => cm.CrewMemberPxID == crewmember.CrewMemberPxID) != null) {
                await CrewDB.UpdateCrewmemberAsync(crewmember);
            }
            FormatCrewMembershipStatus();
        }

        /// <summary>
        /// Deletes and removes only when the CrewMemberPxID is on the crew; recounts either way.
        /// </summary>
        public static async Task RemoveDesignatedCrewmemberAsync(Crewmember crewmember) {
            if (ActiveCrew.Members.Find(cm => cm.CrewMemberPxID == crewmember.CrewMemberPxID) != null) {
                await CrewDB.DeleteCrewmemberAsync(crewmember);
                ActiveCrew.Members.Remove(crewmember);
            }
            FormatCrewMembershipStatus();
        }




        /// <summary>
        /// Cache first; an empty Employee table triggers a fetch whose result is stored, and a
        /// server failure throws before anything is stored.
        /// </summary>
        public static async Task<List<Employee>> GetCrewEligibleEmployeesAsync(int crewid) {
            var employeeList = await CrewDB.SelectEligibleEmployeesAsync();
            if (employeeList.Count == 0) {
                employeeList = await CrewAPI.RetrieveEligibleEmployeesAsync(crewid);
                await CrewDB.InsertEligibleEmployeesAsync(employeeList);
            }
            return employeeList;
        }

        public static async Task RefreshEligibleEmployeesAsync(int crewid) {
            var employeeList = await CrewAPI.RetrieveEligibleEmployeesAsync(crewid);
            if (employeeList.Count == 0) {
                // Throwing before the delete keeps the cached employees when the server returns
                // none.
                throw new Exception("Retrieve Crew Eligible Employees returned NO employees...");
            }
            await CrewDB.DeleteAllEligibleEmployeesAsync();
            await CrewDB.InsertEligibleEmployeesAsync(employeeList);
        }
    }






    /// <summary>
    /// Failures differ by call: crew members give null, adjusted members and the crew list give an
    /// empty list, eligible employees throw.
    /// </summary>
    public static class CrewAPI {

        public static async Task<List<Crewmember>> RetrieveCrewmembersAsync(int crewid) {
            var json = await RestService.GetREST($"CIS_Crewmembers/{crewid}", "");
            List<Crewmember> listCreewmembers = null;
            // A null response gives null, so the callers keep the crew they have.
            if (json != null) {
                listCreewmembers = JsonConvert.DeserializeObject<List<Crewmember>>(json);
            }
            return listCreewmembers;
        }

        // this route brings back the crewmembers for the crewid, minus absences plus additions for the workorder
        public static async Task<List<Crewmember>> RetrieveAdjustedCrewmembersAsync(int crewid, int woID) {
            // An empty list here makes PerformCrewmemberAdjustmentAsync skip its merge.
            var json = await RestService.GetREST($"CIS_Crewmembers/Adjusted/{crewid}/{woID}", "");
            var listCreewmembers = new List<Crewmember>();
            if (json != null) {
                listCreewmembers = JsonConvert.DeserializeObject<List<Crewmember>>(json);
            }
            return listCreewmembers;
        }



        public static async Task<List<Employee>> RetrieveEligibleEmployeesAsync(int crewid) {
            var jsonResponse = await RestService.GetJsonREST($"CIS_Employees/CrewEligible/{crewid}");
            var employeeList = new List<Employee>();
            // A failed response becomes an exception carrying the server's message rather than an
            // empty list.
            if (jsonResponse._result) {
                employeeList = JsonConvert.DeserializeObject<List<Employee>>(jsonResponse._jsonText);
            }
            else {
                throw new Exception("Retrieve Crew Eligible Employees - " + jsonResponse._resultMessage);

            }

            return employeeList;
        }

        public static async Task<List<Crew>> RetrieveCrewListAsync() {
            var json = await RestService.GetREST("CIS_Sys/Crew/0", "");
            // A null response gives an empty list.
            var listCrews = new List<Crew>();
            if (json != null) {
                // The ?? covers a body that deserializes to null, such as the JSON literal null.
                listCrews = JsonConvert.DeserializeObject<List<Crew>>(json) ?? listCrews;
            }
            return listCrews;
        }
    }




    /// <summary>
    /// Each method logs, takes a connection from DbService and runs one statement; reads order
    /// crews by CrewName, members by CrewmemberTag, employees by EmployeeTag.
    /// </summary>
    public static class CrewDB {


        public static async Task InsertCrewsAsync(List<Crew> crewList) {
            Logger.LogInfo("Performing InsertCrewsAsync()");
            var connection = DbService.GetAsyncConnection();
            await connection.InsertAllAsync(crewList);
        }

        public static async Task<List<Crew>> SelectCrewsAsync() {
            Logger.LogInfo("Performing SelectCrewsAsync()");
            var connection = DbService.GetAsyncConnection();
            string sql = $"SELECT * FROM  Crew ORDER BY CrewName";
            var crewList = await connection.QueryAsync<Crew>(sql);
            return crewList;
        }

        public static async Task DeleteAllCrewsAsync() {
            Logger.LogInfo("Performing DeleteAllCrewsAsync()");
            var connection = DbService.GetAsyncConnection();
            string sql = "DELETE FROM Crew";
            await connection.ExecuteAsync(sql);
        }

        public static async Task<List<Crewmember>> SelectCrewmembersAsync() {
            Logger.LogInfo("Performing SelectCrewmembersAsync()");
            var connection = DbService.GetAsyncConnection();
            string sql = $"SELECT * FROM  Crewmember ORDER BY CrewmemberTag";
            var crewList = await connection.QueryAsync<Crewmember>(sql);
            return crewList;
        }

        public static async Task InsertCrewmembersAsync(List<Crewmember> crewmembersList) {
            Logger.LogInfo("Performing InsertCrewmembersAsync()");
            var connection = DbService.GetAsyncConnection();
            await connection.InsertAllAsync(crewmembersList);
        }

        public static async Task UpdateCrewmemberAsync(Crewmember crewmember) {
            Logger.LogInfo("Performing UpdateCrewmemberAsync()");
            var connection = DbService.GetAsyncConnection();
            await connection.UpdateAsync(crewmember);
        }

        public static async Task DeleteCrewmemberAsync(Crewmember crewmember) {
            Logger.LogInfo("Performing DeleteCrewmember()");
            var connection = DbService.GetAsyncConnection();
            await connection.DeleteAsync(crewmember);
        }

        public static async Task DeleteAllCrewmembersAsync() {
            Logger.LogInfo("Performing DeleteAllCrewmembersAsync()");
            var connection = DbService.GetAsyncConnection();
            string sql = "DELETE FROM Crewmember";
            await connection.ExecuteAsync(sql);
        }

        public static async Task<List<Employee>> SelectEligibleEmployeesAsync() {
            Logger.LogInfo("Performing SelectEligibleEmployeesAsync()");
            var connection = DbService.GetAsyncConnection();
            string sql = $"SELECT * FROM  Employee ORDER BY EmployeeTag";
            var employeeList = await connection.QueryAsync<Employee>(sql);
            return employeeList;
        }

        public static async Task DeleteAllEligibleEmployeesAsync() {
            Logger.LogInfo("Performing DeleteAllEligibleEmployeesAsync()");
            var connection = DbService.GetAsyncConnection();
            string sql = "DELETE FROM Employee";
            await connection.ExecuteAsync(sql);
        }

        public static async Task InsertEligibleEmployeesAsync(List<Employee> employeeList) {
            Logger.LogInfo("Performing InsertEligibleEmployeesAsync()");
            var dbAsync = DbService.GetAsyncConnection();
            await dbAsync.InsertAllAsync(employeeList);
        }
    }
}
