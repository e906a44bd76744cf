/*
 * Keeps a local SQLite copy of the materials this crew may use and refills it from the REST
 * service. GetCrewEligibleMaterialsAsync reads the local table first and calls the service only
 * when that table is empty. A non-empty reply replaces the whole table, while an empty reply
 * leaves the table unchanged and is returned as is.
 */
using Newtonsoft.Json;
using Prism.Mvvm;
using Cyrotor.Interfaces;
using Cyrotor.Services;
using SQLite;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace MELREVIO.Models
{
    #region ==============================  Database Objects  (tables) ================================

    /// <summary>
    /// CatalogItemID is the primary key without AutoIncrement, so each row keeps the ID the service
    /// sent.
    /// </summary>
    public class Material : BindableBase, ISelectableListItem
    {
        [PrimaryKey]
        public int CatalogItemID { get; set; }

        public string Item { get; set; }
        public string Description { get; set; }
        public string Size { get; set; }
        public string Units { get; set; }

        public string ItemDescription { get; set;}

        public string Classification { get; set; }

        /// <summary>
        /// The three parts are joined with no separator. A null part adds nothing, because C#
        /// string concatenation treats null as empty.
        /// </summary>
        [Ignore]
        public string MaterialItemSearchTag
        {
            get
            {
                return Classification + Item + ItemDescription;
            }
        }

        [Ignore]
        public string DisplayText
        {
            get
            {
                return ItemDescription;
            }
        }

        private bool _indicator;
        [Ignore]
        public bool Indicator
        {
            get { return _indicator; }
            set { SetProperty(ref _indicator, value); }
        }


        private bool _isSelected;
        [Ignore]
        public bool IsSelected
        {
            get { return _isSelected; }
            set { SetProperty(ref _isSelected, value); }
        }
    }
    #endregion

    #region ==============================  Repository ================================
    public class MaterialRepository
    {

        /// <summary>
        /// Fetches from the service, and only when at least one material comes back does it replace
        /// the local table with that list.
        /// </summary>
        public static async Task<List<Material>> AquireEligibleMaterialsAsync()
        {
            List<Material> materialList = await MaterialAPI.RetrieveEligibleMaterialsAsync();
            if (materialList.Count == 0)
            {
                Logger.LogInfo("RetrieveEligibleMaterialsAsync returned NO Materials...");
                return materialList;
            }

            await ResetMaterialAsync(materialList);

            return materialList;

        }


        /// <summary>
        /// Called only with a non-empty list. Deleting first means the table ends up holding
        /// exactly the new list.
        /// </summary>
        private static async Task ResetMaterialAsync(List<Material> materialList)
        {
            // Clear slate and capture current Materials
            await MaterialDB.DeleteAllMaterialAsync();

            // INSERT all material records
            await MaterialDB.InsertMaterial(materialList);
        }

        /// <summary>
        /// If the local table is empty, the service call runs, and a failed service response
        /// surfaces here as the exception RetrieveEligibleMaterialsAsync throws.
        /// </summary>
        public static async Task<List<Material>> GetCrewEligibleMaterialsAsync()
        {
            List<Material> matArray = await MaterialDB.SelectEligibleMaterialsAsync();
            if (matArray.Count == 0)
                matArray = await AquireEligibleMaterialsAsync();

            return matArray;
        }
    }

    #endregion


    #region ==============================  REST Service API Methods  ================================

    public static class MaterialAPI
    {
        /// <summary>
        /// Select Crew Eligible Materials via User Service REST API
        /// </summary>
        public static async Task<List<Material>> RetrieveEligibleMaterialsAsync()
        {
            // Uses the crew ID from the app state. A failed response throws with the service's
            // message, and a successful but empty or null body gives an empty list.
            RestResponse restResp = await RestService.GetJsonREST(string.Format("CIS_Materials/CrewEligible/{0}", App.AS.CrewID));

            List<Material> materialList = new List<Material>();
            if (restResp._result)
            {             
                materialList = JsonConvert.DeserializeObject<List<Material>>(restResp._jsonText) ?? materialList;
            }
            else
                throw new Exception("Retrieve Crew Eligible Material  - " + restResp._resultMessage);

            return materialList;
        }

    }

    #endregion
}
