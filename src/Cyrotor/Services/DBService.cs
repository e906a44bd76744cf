using System;
using System.Threading.Tasks;
using SQLite;

using Xamarin.Forms;

namespace Cyrotor.Services
{
    /// <summary>
    /// Database service
    /// </summary>
    public static class DbService 
    {
        /// <summary>
        /// Overwritten at startup before the database is used; every connection opens this file
        /// name.
        /// </summary>
        public static string _dbFilename = "z.db3";  //reset in TableDataService.Initialize()

        ///// <summary>
        ///// SQLiteAsyncConnection speeds up repeatd calls by avoiding creation every time - pass  extant connection to method if available
        ///// </summary>
        ///// <param name="dbAsync"></param>
        ///// <returns></returns>
        public static async Task<bool> DoesTableExistsAsync<T>(SQLiteAsyncConnection dbAsync)
        {
            // Compares against null only, so any table of that name is found; the name match in
            // SQLite is case sensitive.
            return await dbAsync.ExecuteScalarAsync<string>("SELECT name FROM sqlite_master WHERE type='table' AND name = ?", typeof(T).Name) != null;
        }

        public static bool DoesTableExists<T>(SQLiteConnection db)
        {
            string tableName = typeof(T).Name;
            var cmd = db.CreateCommand("SELECT name FROM sqlite_master WHERE type='table' AND name=?", tableName);
            string name = cmd.ExecuteScalar<string>();

            // An exact match is needed here; a missing table gives null and so false.
            return name == tableName;
        }

        ///// <summary>
        ///// SQLiteConnection for sync operations - most operations are async but some may
        ///// not be avoidable, like building dictionaries and the like at startup
        ///// </summary>
        ///// <returns></returns>
        public static SQLiteConnection GetDb()
        {
            return DependencyService.Get<ISQLite>().GetConnection(_dbFilename);
        }

        /// <summary>
        /// Database handle of type SQLiteAsyncConnection for background and async API
        /// </summary>
        /// <returns></returns>
        public static SQLiteAsyncConnection GetAsyncDb()
        {
            return DependencyService.Get<ISQLite>().GetAsyncConnection(_dbFilename);
        }

        /// <summary>
        /// Get a handel to the database
        /// </summary>
        /// <param name="dbAsync"> May be passed if already open and in use - the method will open the DB and return it if null</param>
        /// <returns></returns>
        public static SQLiteAsyncConnection GetAsyncConnection(SQLiteAsyncConnection dbAsync = null)
        {
            // A connection passed in is returned as it is, without being opened again.
            if (dbAsync == null)
            {
                string excepDetail = "";
                try
                {
                    dbAsync = DependencyService.Get<ISQLite>().GetAsyncConnection(_dbFilename);
                }
                catch (Exception ex)
                {
                    excepDetail = ex.Message;
                }
                // A null from the platform and a thrown exception both end here, logged and thrown
                // as a single exception.
                if (dbAsync == null)
                {
                    Exception exAsyncConn = new Exception("SQLiteAsyncConnection GetAsyncDb() failed: " + excepDetail);
                    Logger.LogError(exAsyncConn);
                    throw exAsyncConn;
                }
            }
            return dbAsync;
        }

        /// <summary>
        /// Test if the database file exists in our data folder
        /// </summary>
        /// <returns></returns>
        public static bool TestDbFileExists()
        {
            return DependencyService.Get<ISQLite>().TestFileExists("", _dbFilename);
        }
    }
}
