using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using MELREVIO.Models;

namespace MELREVIO.Models
{
    public static class StopServiceRepository
    {
        static public async Task<List<StopServiceView>> GetAllStopServicesAsync( bool byStop = true)
        {
            return await StopServiceDB.GetStopsServicesViewAsync(byStop);
        }

        static public async Task<List<StopService>> SetupStopServicesForStopAsync(RouteStop stop)
        {
            // Loads from the database only when the stop has no services cached; a stop whose
            // table rows are also empty is queried again on each call.
            if (stop._listStopServices.Count == 0)
            {
                var _listStopServices = await StopServiceDB.SelectStopServicesForStopIDAsync(stop.StopID);
                stop._listStopServices = _listStopServices;
            }
            // return so call may be awaited on case where local fetch involved
            return stop._listStopServices;
        }
        /// <summary>
        /// Replaces the material lines recorded for the service with the default material the API returns for it
        /// and adds them to the job report, each line tagged with the stop service it belongs to
        /// </summary>
        /// <param name="stop"></param>
        /// <param name="service"></param>
        /// <returns>The list of JrIx records to add to jobreport</returns>
        static public async Task<List<JrIx>> GetStopServiceMaterialAsync(RouteStop stop, StopService service)
        {
            // Remove any material for this service recorded either with svcvisitid or budget id

            if (service.SvcVisitID > 0)
                await JrRepository.RemoveJrIxForSvcVisitAsync(service.SvcVisitID);
            else
                await JrRepository.RemoveJrIxForBudgetAsync(service.StopServiceID, service.BudgetID);

            // The old lines are removed first, so even if the API returns nothing the service is
            // left with no material lines.
            List<ServiceMaterial> jrMaterial = await StopServiceAPI.RetrieveServiceMaterialAsync(stop, service);

            // Convert each service material line into a job report material line for this stop service

            List<JrIx> listJrIx = new List<JrIx>();

            // An empty result adds nothing and returns an empty list.
            if (jrMaterial.Count > 0)
            {
                foreach (var sMat in jrMaterial)
                {
                    JrIx jrIx = new JrIx()
                    {
                        CatalogItemID = sMat.CatalogItemID,
                        ItemDescription = sMat.ItemDescription,
                        StopServiceID = service.StopServiceID,
                        StopID = service.StopID,
                        SvcVisitID = service.SvcVisitID,
                        BudgetID = service.BudgetID,
                        VisitNo = service.VisitNo
                    };
                    listJrIx.Add(jrIx);
                }
                await JrRepository.AddToJrIxAsync(listJrIx);
            }

            return listJrIx;
        }

        static public async Task<List<JrCe>> GetStopServiceEquipmentAsync(RouteStop stop, StopService service)
        {
            // Remove any equipment lines for this service recorded either with svcvisitid or budget id
            if (service.SvcVisitID > 0)
                await JrRepository.RemoveJrCeForSvcVisitAsync(service.SvcVisitID);
            else
                await JrRepository.RemoveJrCeForBudgetAsync(service.StopServiceID, service.BudgetID);

            // The lookup goes by the service's visit, or else its budget line, as the removal does.
            List<ServiceEquipment> jrEquipment = await StopServiceAPI.RetrieveServiceEquipmentAsync(stop, service);

            // Match equipment given only by cost code to a piece of the crew's equipment not yet used,
            // then convert each into a job report equipment line for this stop service

            List<JrCe> listJrCe = new List<JrCe>();

            if (jrEquipment.Count > 0)
            {
                foreach (var assignedEquip in jrEquipment)
                {
                    // The crew equipment is read again for each equipment line.
                    var crewEquipment = await ActiveCrew.GetCrewEquipmentAsync(); // All assigned equipment to the crew
                    // A CeID of zero means only a cost code was given; the first crew item with
                    // that cost code that is not already in this result is used.
                    if (assignedEquip.CeID == 0)
                    {
                        foreach (var ce in crewEquipment)
                        {
                            // Checking listJrCe stops one piece of crew equipment from being used
                            // for two lines of the same service.
                            if ((ce.CeCostCodeID == assignedEquip.CeCostCodeID) && (listJrCe.FirstOrDefault(x => x.CeID == ce.CeID) == null))
                            {
                                assignedEquip.CeID = ce.CeID;
                                assignedEquip.ItemDescription = ce.ItemDescription; // Rent or own
                                assignedEquip.CeMeterTypeID = ce.CeMeterTypeID; // Hours, miles, n/a?
                                break;
                            }
                        }
                    }

                    JrCe jrCe;
                    // A line with no matching crew equipment is dropped rather than saved without
                    // a CeID.
                    if (assignedEquip.CeID != 0)
                    {
                        // MeterEnd starts equal to MeterStart, so the usage starts at zero until
                        // the crew enters an end reading.
                        jrCe = new JrCe()
                        {
                            CeID = assignedEquip.CeID,
                            CeCostCodeID = assignedEquip.CeCostCodeID,
                            ItemDescription = assignedEquip.ItemDescription,
                            MeterStart = assignedEquip.MeterStart,
                            MeterEnd = assignedEquip.MeterStart,
                            StopServiceID = service.StopServiceID,
                            StopID = service.StopID,
                            SvcVisitID = service.SvcVisitID,
                            BudgetID = service.BudgetID,
                            VisitNo = service.VisitNo
                        };
                        listJrCe.Add(jrCe);
                    }
                }
                await JrRepository.AddToJrCeAsync(listJrCe);
            }

            return listJrCe;
        }

        /// <summary>
        /// Service passed from crew's eligible service list and owner opted to add the service to the current stop 
        /// locally on the device only and not preserved for other crew's at same stop/day; routing is being handled outside the app
        /// </summary>
        /// <param name="stop"></param>
        /// <param name="service"></param>
        /// <returns></returns>
        static public async Task<bool> AttachEligibleServiceToStopAsync(RouteStop stop, EligibleService service)
        {
            // A budget line already on the stop is not attached twice; false tells the caller that
            // nothing was added.
            if (stop._listStopServices.Find(svc => svc.BudgetID == service.BudgetID) != null) // Guard: should not happen
                return false;

            StopService stopService = StopService.FromEligibleService(service);

            // FromEligibleService leaves StopID unset, and the insert needs it to link the row to
            // the stop.
            stopService.StopID = stop.StopID; // Service must be attached at this level
            
            // The insert fills in StopServiceID before the service is cached, so later job report
            // lines can refer to it.
            await StopServiceDB.InsertStopServiceAsync(stopService);

            stop._listStopServices.Add(stopService);

            return true;
        }

        static public async Task<int> UpdateStopServiceAsync(StopService ss)
        {
            var result = await StopServiceDB.UpdateStopServiceAsync(ss);
            return result;
        }
    }
}
