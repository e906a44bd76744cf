using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using MELREVIO.Models;
using Cyrotor.Services;

using Newtonsoft.Json;

namespace MELREVIO.Models
{
    public static class StopServiceAPI
    {
        /// <summary>
        /// Scheduled service for crew today
        /// </summary>
        /// <param name="crewid"></param>
        /// <returns></returns>
        static public async Task<List<ScheduledService>> RetrieveTodaysScheduledStopsAsync(int crewid)
        {
            Logger.LogInfo("RetrieveTodaysScheduledStopsAsync");

            // The result is deserialized without a check, so a null or empty response gives a null
            // list.
            string result = await RestService.GetREST(string.Format("CIS_Stops/CrewAssigned/{0}", crewid));
            return JsonConvert.DeserializeObject<List<ScheduledService>>(result);
        }

        /// <summary>
        /// 08/2017 The api should return the default material lines for a service based on the task code 
        /// defined under code/description; ie "Grooving Existing Sidewalks"  could be grooving new 
        /// sidewalks differently; default Jr lines will be generated this way until the project can be closed
        /// and the code replaced with budget codes that link to catalog
        /// </summary>
        /// <param name="stop"></param>
        /// <param name="service"></param>
        /// <returns>List of ServiceMaterial structured like the ix table of the JR</returns>
        static public async Task<List<ServiceMaterial>> RetrieveServiceMaterialAsync(RouteStop stop, StopService service)
        {
            // A service with a visit is looked up by its SvcVisitID, and anything else by its
            // budget line, which matches how the repository removes old lines.
            if (service.SvcVisitID > 0)
            {
                // It's formatted SvcVisitID/JrIx with visitno/code embedded in route
                string result = await RestService.GetREST(string.Format("CIS_Stops/ServiceMaterial/{0}", service.SvcVisitID));
                return JsonConvert.DeserializeObject<List<ServiceMaterial>>(result);
            }
            else
            {
                // It's a quote without Svc/visitid at the top and a budget id underneath, a catalogitemid follows the budget 
                string result = await RestService.GetREST(string.Format("CIS_Stops/ServiceMaterial/Budget/{0}", service.BudgetID));
                return JsonConvert.DeserializeObject<List<ServiceMaterial>>(result);
             }
        }
        /// <summary>
        /// Equipment for a service, by its visit or else by its budget line
        /// </summary>
        /// <param name="stop"></param>
        /// <param name="service"></param>
        /// <returns></returns>
        static public async Task<List<ServiceEquipment>> RetrieveServiceEquipmentAsync(RouteStop stop, StopService service)
        {
            // Looked up the way material is, by SvcVisitID, which matches how the repository removes
            // old lines.
            if (service.SvcVisitID > 0)
            {
                // Visit equipment
                string result = await RestService.GetREST(string.Format("CIS_Stops/ServiceEquipment/{0}", service.SvcVisitID));
                return JsonConvert.DeserializeObject<List<ServiceEquipment>>(result);
            }
            else
            {
                // It's a quote without Svc/visitid at the top and a budget id underneath, a catalogitemid follows the budget 
                string result = await RestService.GetREST(string.Format("CIS_Stops/ServiceEquipment/Budget/{0}", service.BudgetID));
                return JsonConvert.DeserializeObject<List<ServiceEquipment>>(result);
            }
        }
    }
}
