using System.Collections.Generic;
using System.Threading.Tasks;

namespace MELREVIO.Models {
    /// <summary>
    /// The crew working today: its members and assigned equipment, held in memory for the session.
    /// </summary>
    public static class ActiveCrew {
        public static List<Crewmember> Members = new List<Crewmember>();
        public static string Crewname = "";
        public static int CrewID;
        public static List<Equipment> AssignedEquipment = new List<Equipment>();

        public static Task<List<Equipment>> GetCrewEquipmentAsync() {
            return Task.FromResult(new List<Equipment>(AssignedEquipment));
        }

        public static void SetCrewEquipment(List<Equipment> equipment) {
            AssignedEquipment = equipment ?? new List<Equipment>();
        }
    }

    /// <summary>
    /// The global route stop list of the working day, shared by the repository and the route page.
    /// </summary>
    public class GlobalRSL {
        public static GlobalRSL Instance { get; } = new GlobalRSL();

        public System.Collections.ObjectModel.ObservableCollection<RouteStop> RouteStopList { get; } = new System.Collections.ObjectModel.ObservableCollection<RouteStop>();

        public void SetRouteStopList(List<RouteStop> stops) {
            RouteStopList.Clear();
            foreach (var stop in stops) {
                RouteStopList.Add(stop);
            }
        }
    }

    public enum AddServiceResult {
        ServiceNotAdded,
        NewStop,
        AddServicetoExisting,
        AddStopForRevisit,
        AddServiceOpFailed,
        AddServiceOpDenied
    }
}
