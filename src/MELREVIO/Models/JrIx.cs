/*
 * Represents one material line recorded against a stop service, stored as a SQLite row and bound
 * to the UI through Prism change notification. Changing QtyUsed flags the row through Indicator,
 * and SetPropertyValue lets generic editing code set QtyUsed by name. AddMaterialToStopService
 * looks for an existing row with the same stop service and catalog item, then inserts a new
 * zero-quantity row and reports the outcome as an AddMaterialResult.
 */
using System;
using SQLite;
using Prism.Mvvm;
using Cyrotor.Interfaces;

namespace MELREVIO.Models
{
    /// <summary>
    /// Generally child of StopService, child of Jr
    /// Ix - Materials / Equipment - To DeliveringTruck or to Crew - To DeliveringTruck or to Crew ---- From Material Aggregate
    /// </summary>
    public class JrIx : BindableBase, ISetPropertyValue
    {
        /// <summary>
        /// AddMaterialOpDenied covers both a missing connection and a duplicate;
        /// AddMaterialOpFailed means the insert threw; MaterialNotAdded means the insert reported
        /// zero rows.
        /// </summary>
        public enum AddMaterialResult
            {
            MaterialNotAdded,
            MaterialAdded,
            AddMaterialOpFailed,
            AddMaterialOpDenied
            }

        /// <summary>
        /// Zero until inserted; the repository uses 0 to choose insert over update.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int LocalStorageUniqueID { get; set; }
		
        public int  CatalogItemID { get; set; }
        public string ItemDescription { get; set; }
        public int  StopServiceID { get; set; }
        public int  StopID { get; set; }
        public int  JrID { get; set; }
        public int  SvcVisitID { get; set; }
        public int BudgetID { get; set; }
        public int  VisitNo { get; set; }

        public double QtyUsed
        {
            get { return _qtyUsed; }
            set
            {
                // Indicator is raised only on a real change and only ever set to true in this
                // class, so it stays set once any quantity change has passed through this setter.
                if (value != _qtyUsed)
                {
                    Indicator = true;
                }
                SetProperty(ref _qtyUsed, value);
            }
        }
        double _qtyUsed = 0d;

        [Ignore]
        public bool IsSelected
            {
            get { return _isSelected; }
            set { SetProperty<bool>(ref _isSelected, value); }
            }
        bool _isSelected = false;

        [Ignore]
        public bool Indicator
        {
            get { return _indicator; }
            set { SetProperty<bool>(ref _indicator, value); }
        }
        bool _indicator = false;

        /// <summary>
        /// Only "QtyUsed" is handled and other names are ignored; value must be a boxed double,
        /// since unboxing a boxed int or float throws InvalidCastException.
        /// </summary>
        public void SetPropertyValue (string propertyName, object value)
            {
            if (propertyName == "QtyUsed")
                {
                QtyUsed = (double)value;
                }
            }
        
        public static async System.Threading.Tasks.Task<AddMaterialResult> AddMaterialToStopService (StopService service, Material material)
            {
            SQLiteAsyncConnection dbAsync = Cyrotor.Services.DbService.GetAsyncDb();
            if (dbAsync == null)
                {
                Cyrotor.Services.Logger.LogError ("Adding Material to Jr failed- could not aquire SQL connection");
                return AddMaterialResult.AddMaterialOpDenied;
                }


            string dups = "SELECT Count(*) FROM JrIx WHERE StopServiceID = ? AND CatalogItemID = ?";
            int count = 0;

            try
                {
                // If this query throws, the error is logged and count stays 0, so the insert still
                // goes ahead.
                count = await dbAsync.ExecuteScalarAsync<int>( dups, service.StopServiceID, material.CatalogItemID );
                }
            
            catch (Exception ex)
                {
                Cyrotor.Services.Logger.LogError ("Adding Material to Jr failed checking for duplicates - " + ex.Message);
                }

            if (count > 0)
                {
                //Attempts to seed or replace existing Ix are not permitted - Material/Service specific prep/stationary should not be added twice or replace entries
                return AddMaterialResult.AddMaterialOpDenied;
                }


            // JrID stays 0 here; SubmitJobReportAsync fills it with the server's id before
            // sending. QtyUsed 0 equals the field's start value, so Indicator stays false.
            JrIx ix = new JrIx 
                { 
                JrID = 0, 
                CatalogItemID = material.CatalogItemID, 
                ItemDescription = material.ItemDescription, 
                StopServiceID = service.StopServiceID, 
                StopID = service.StopID,    
                SvcVisitID = service.SvcVisitID, 
                BudgetID = service.BudgetID, 
                VisitNo = service.VisitNo, 
                QtyUsed = 0d };


            count = 0;

            try
                {
                count = await dbAsync.InsertAsync (ix);
                }
            
            catch (Exception ex)
                {
                Cyrotor.Services.Logger.LogError ("Adding Material to Jr failed- " + ex.Message);
                return AddMaterialResult.AddMaterialOpFailed;
                }


            // InsertAsync returns the number of rows added, so 1 means success.
            if (count > 0)
                {
                return AddMaterialResult.MaterialAdded;
                }


            return AddMaterialResult.MaterialNotAdded;
            }
    }
    }
