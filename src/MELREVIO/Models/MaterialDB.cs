using System;
using System.Threading.Tasks;
using Cyrotor.Services;
using System.Collections.Generic;


namespace MELREVIO.Models
{
    public static class MaterialDB
    {

        /// <summary>
        /// Perform database SELECT ALL on  Material table
        /// </summary>
        /// <returns></returns>
        public static async Task<List<Material>> SelectEligibleMaterialsAsync()
        {
            // Reads every Material row with no filter, so the result is the whole table; an empty
            // table gives an empty list.
            Logger.LogInfo("Performing SelectEligibleMaterialsAsync");

            var dbAsync = DbService.GetAsyncConnection();
            return await dbAsync.QueryAsync<Material>("SELECT * FROM  Material");
        }



        /// <summary>
        /// Insert a list of Materials into the database
        /// </summary>
        /// <param name="materialList"></param>
        /// <returns></returns>
        public static async Task<int> InsertMaterial(List<Material> materialList)
        {
            Logger.LogInfo("Performing InsertMaterial");
            var dbAsync = DbService.GetAsyncConnection();
            // Returns the number of rows inserted; each item in the list becomes one row.
            return await dbAsync.InsertAllAsync(materialList);
        }



        /// <summary>
        /// Remove all Material entries from database
        /// </summary>
        /// <returns></returns>
        public static async Task<int> DeleteAllMaterialAsync()
        {
            var dbAsync = DbService.GetAsyncConnection();
            // Returns the count of deleted rows, zero when the table was already empty.
            return await dbAsync.ExecuteAsync("DELETE FROM Material");
        }


    }
}
