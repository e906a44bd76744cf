/*
 * Defines the job-report rows kept in the local SQLite database, the REST calls that post them,
 * and the data-access methods that read and write them. JrTimeslip and JrCe are bindable table
 * rows. A timeslip derives its display text and elapsed time from its clock-in and clock-out
 * values, and an equipment row raises an Indicator flag when a meter or quantity changes. JrAPI
 * checks the reply to the header post and returns the JrID, Status and StopID it holds; the
 * service, timesheet, timeslip, material and equipment lists are posted without reading a reply.
 * JrDB gets its connection from DbService for each call and filters mostly by StopID or
 * StopServiceID, and OnClock rows for past work dates can be purged.
 */
using Newtonsoft.Json;
using Prism.Mvvm;
using Cyrotor.Helpers;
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
    /// Timeslip row for one crewmember on one stop service. Clock times are time-of-day spans, and
    /// the members marked [Ignore] are computed from them and not stored.
    /// </summary>
    public class JrTimeslip : BindableBase
    {
        /// <summary>
        /// Assigned by SQLite on insert. The timeslip delete in JrDB matches on StopServiceID and
        /// CrewmemberPxID, not on this key.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int LocalStorageUniqueID { get; set; }

        private int _StopID;
        public int StopID
        {
            get { return _StopID; }
            set { SetProperty(ref _StopID, value); }
        }

        private int _StopServiceID;
        public int StopServiceID
        {
            get { return _StopServiceID; }
            set { SetProperty(ref _StopServiceID, value); }
        }

        // Jr number that this record is associated with
        public int JrID { get; set; }

        // Date timeslip is being reported for
        public DateTime WorkDate { get; set; }

        // service being done, maps to budget.
        private string _Task;
        public string Task
        {
            get { return _Task; }
            set { SetProperty(ref _Task, value); }
        }

        public int SvcVisitID { get; set; }

        public int BudgetID { get; set; }

        public int VisitNo { get; set; }

        private int _CrewmemberPxID;
        public int CrewmemberPxID
        {
            get { return _CrewmemberPxID; }
            set { SetProperty(ref _CrewmemberPxID, value); }
        }

        private string _EmployeeID;
        public string EmployeeID
        {
            get { return _EmployeeID; }
            set { SetProperty(ref _EmployeeID, value); }
        }

        private string _Crewmember;
        public string Crewmember
        {
            get { return _Crewmember; }
            set { SetProperty(ref _Crewmember, value); }
        }

        private TimeSpan _ClockIn;
        public TimeSpan ClockIn
        {
            get { return _ClockIn; }

            set
            {
                // SetProperty returns true only when the value actually changed, so setting the
                // same time again skips the text rebuild and the HoursMinText notice.
                if (SetProperty(ref _ClockIn, value))
                {
                    SetClockInOutText();
                    RaisePropertyChanged("HoursMinText");
                }
            }
        }

        private TimeSpan _ClockOut;
        public TimeSpan ClockOut
        {
            get { return _ClockOut; }

            set
            {
                // HoursMinText has no setter, so bindings see its new value only through this
                // explicit change notice.
                if (SetProperty(ref _ClockOut, value))
                {
                    SetClockInOutText();
                    RaisePropertyChanged("HoursMinText");
                }
            }
        }

        /// <summary>
        /// Called from both clock setters, so the text always pairs the time just set with the
        /// other one's current value.
        /// </summary>
        private void SetClockInOutText()
        {
            // Only hours and minutes are checked. A ClockOut of zero, or one holding only seconds,
            // is shown as still open: the in-time and the separator with nothing after it.
            if (ClockOut.Hours > 0 || ClockOut.Minutes > 0)
                ClockInOutText = DateTimeUtils.TimeSpanToTimeString(ClockIn) + "  -  " + DateTimeUtils.TimeSpanToTimeString(ClockOut);
            else
                ClockInOutText = DateTimeUtils.TimeSpanToTimeString(ClockIn) + "  -  ";
        }

        /// <summary>
        /// Not marked [Ignore], so the formatted range is stored with the row. It is set by
        /// SetClockInOutText whenever a clock time changes.
        /// </summary>
        private string _ClockInOutText;
        public string ClockInOutText
        {
            get { return _ClockInOutText; }
            set { SetProperty(ref _ClockInOutText, value); }
        }

        [Ignore]
        public bool IsActive
        {
            get
            {
                // Active means tied to a service, clocked in and not yet clocked out. A ClockIn of
                // exactly 00:00 counts as not clocked in.
                return (StopServiceID > 0 && ClockIn > TimeSpan.Zero && ClockOut == TimeSpan.Zero);
            }
        }

        [Ignore]
        public int Hours
        {
            get
            {
                int hour = 0;

                // A zero ClockOut means not clocked out yet, so Hours stays 0. A clock-out at
                // exactly midnight is read the same way.
                if (ClockOut != TimeSpan.Zero)
                {
                    // When ClockOut is earlier than ClockIn the shift is taken to cross midnight.
                    // Example: in 22:30, out 01:15 gives 01:15 + 24:00 - 22:30 = 2:45, so 2.
                    if (ClockOut >= ClockIn)
                        hour = (ClockOut - ClockIn).Hours;
                    else
                        hour = (ClockOut + TimeSpan.FromDays(1) - ClockIn).Hours;
                }

                return hour;
            }
        }

        [Ignore]
        public string HoursMinText
        {
            // Example: 2 hours 5 minutes gives "2 Hrs. 05 Min.". The "D2" format pads minutes to
            // two digits, but hours are not padded.
            get { return Hours.ToString() + " Hrs. " + Minutes.ToString("D2") + " Min."; }
        }

        [Ignore]
        public int Minutes
        {
            get
            {
                // Wrapped at midnight the way Hours is: in 22:30 and out 01:15 gives 45.
                if (ClockOut == TimeSpan.Zero)
                    return 0;
                else
                    return (ClockOut + TimeSpan.FromDays(ClockOut < ClockIn ? 1 : 0) - ClockIn).Minutes;
            }
        }

        /// <summary>
        /// Value does not represent total minutes, but instead represent decimal time value made
        /// popular by Timesheet classic.   ie.  3:15 hours is 3.25 hours.
        /// </summary>
        [Ignore]
        public double DecimalHours
        {
            get
            {
                // Decimal hours example: 08:00 to 11:15 gives 3.25. The value is rounded to 4
                // places. A shift past midnight wraps as Hours does: 22:30 to 01:15 gives 2.75.
                if (ClockOut == TimeSpan.Zero)
                    return 0.0;
                else
                    return Math.Round((ClockOut + TimeSpan.FromDays(ClockOut < ClockIn ? 1 : 0) - ClockIn).TotalHours, 4);
            }
        }


    }

    /// <summary>
    /// Equipment usage row for a stop service. Changes to the meter readings and the quantity used
    /// set Indicator, and SetPropertyValue lets callers set those three by name.
    /// </summary>
    public class JrCe : BindableBase, ISetPropertyValue
    {
        /// <summary>
        /// Assigned by SQLite on insert. UpdateJrCeAsync finds rows by StopServiceID and
        /// CeCostCodeID instead of this key.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int LocalStorageUniqueID { get; set; }

        public int CeID { get; set; }

        public int CeCostCodeID { get; set; }

        public string ItemDescription { get; set; }

        public int StopServiceID { get; set; }

        public int StopID { get; set; }

        public int JrID { get; set; }

        public int SvcVisitID { get; set; }

        public int BudgetID { get; set; }

        public int VisitNo { get; set; }

        private double _meterStart;
        public double MeterStart
        {
            get { return _meterStart; }
            set
            {
                // The comparison runs before the value is stored, so Indicator turns on only for a
                // real change. No code in this class sets it back to false.
                if (value != _meterStart)
                    Indicator = true;

                SetProperty(ref _meterStart, value);
            }
        }

        private double _meterEnd;
        public double MeterEnd
        {
            get { return _meterEnd; }
            set
            {
                // Same change marking as MeterStart.
                if (value != _meterEnd)
                    Indicator = true;

                SetProperty(ref _meterEnd, value);
            }
        }

        private double _qtyUsed;
        public double QtyUsed
        {
            get { return _qtyUsed; }
            set
            {
                // Same change marking as MeterStart. The quantity is the one value UpdateJrCeAsync
                // writes back.
                if (value != _qtyUsed)
                    Indicator = true;

                SetProperty(ref _qtyUsed, value);
            }
        }


        /// <summary>
        /// The name must match exactly, and any other name is ignored. The value must be a boxed
        /// double, because the unboxing cast throws InvalidCastException for any other type,
        /// including a boxed int.
        /// </summary>
        public void SetPropertyValue(string propertyName, Object value)
        {
            if (propertyName == "QtyUsed")
                QtyUsed = (double)value;
            else if (propertyName == "MeterStart")
                MeterStart = (double)value;
            else if (propertyName == "MeterEnd")
                MeterEnd = (double)value;
        }

        /// <summary>
        /// IsSelected and Indicator are marked [Ignore], so they live only in memory and start as
        /// false on every row read from the database.
        /// </summary>
        private bool _isSelected;
        [Ignore]
        public bool IsSelected
        {
            get { return _isSelected; }
            set { SetProperty(ref _isSelected, value); }
        }

        private bool _indicator;
        [Ignore]
        public bool Indicator
        {
            get { return _indicator; }
            set { SetProperty(ref _indicator, value); }
        }

    }
    #endregion


    #region ==============================  JR API  --  REST Service Calls  ================================
    /// <summary>
    /// The service's reply to a header submit, deserialized from JSON by property name.
    /// </summary>
    public class JrSubmitResonse
    {
        public int JrID { get; set; }
        public string Status { get; set; }
        public int StopID { get; set; }
    }

    /// <summary>
    /// Static wrappers over RestService posts, with one route for each kind of job-report record.
    /// </summary>
    public class JrAPI
    {
        /// <summary>
        /// Submit Job Report header record to user service, return the service's response
        /// </summary>
        public static async Task<JrSubmitResonse> SubmitJrAsync(JrView jrView)
        {
            string jrRspText = await RestService.PostByRouteREST("CIS_Jr", jrView);
            // A null or empty reply counts as failure and is raised as an exception to the caller.
            if (string.IsNullOrEmpty(jrRspText))
                throw new Exception("Submit Job Report did not receive expected response!!");

            // The raw reply text is logged before parsing, so the log still shows it when the JSON
            // cannot be read.
            Logger.LogInfo("Submited Job Report Result - " + jrRspText);

            JrSubmitResonse jrRsp = JsonConvert.DeserializeObject<JrSubmitResonse>(jrRspText);

            // A reply whose JSON is the literal null deserializes to null, and that case is turned
            // into an exception here.
            if (jrRsp == null)
                throw new Exception("Could not understand Submit Job Report response!!  jrRsp is NULL");

            return jrRsp;
        }


        /// <summary>
        /// The whole list goes in one request. An empty list is still posted, because nothing here
        /// checks the count.
        /// </summary>
        public static async Task SubmitJrServiceAsync(List<JrService> listJrService)
        {
            Logger.LogInfo("Performing SubmitJrServiceAsync");

            await RestService.PostByRouteREST("CIS_Jr/Service", listJrService);

            // No Result interrogation
        }

        public static async Task SubmitJrPxAsync(List<JrPx> listJrPx)
        {
            Logger.LogInfo("Performing SubmitJrPxAsync (Posting timesheets)");

            await RestService.PostByRouteREST("CIS_Jr/Timesheet", listJrPx);

            // No Result interrogation

        }

        public static async Task SubmitJrTimeslipAsync(List<JrTimeslip> listJrTimeslip)
        {
            Logger.LogInfo("Performing SubmitJrTimeslipAsync (Posting timeslips)");

            await RestService.PostByRouteREST("CIS_Jr/Timeslip", listJrTimeslip);

            // No Result interrogation
        }

        public static async Task SubmitJrIxAsync(List<JrIx> listJrIx)
        {
            Logger.LogInfo("Performing SubmitJrIxAsync (Posting material)");

            await RestService.PostByRouteREST("CIS_Jr/Material", listJrIx);

            // No Result interrogation
        }

        public static async Task SubmitJrCeAsync(List<JrCe> listJrCe)
        {
            Logger.LogInfo("Performing SubmitJrCeAsync (Posting equipment)");

            await RestService.PostByRouteREST("CIS_Jr/Equipment", listJrCe);

            // No Result interrogation
        }
    }
    #endregion


    #region ==============================  JR DB  - SQLite LOCAL Database ================================

    /// <summary>
    /// Local data access for job reports and their timesheet, timeslip, on-clock, material and
    /// equipment rows. Each method gets its connection from DbService.GetAsyncConnection and
    /// returns either rows or the count of rows affected.
    /// </summary>
    public static class JrDB
    {
        /// <summary>
        /// Inner join, so only stops that have a Jr row appear. QueryAsync maps result columns onto
        /// JrView members by name, so these column names must match its properties.
        /// </summary>
        static string _selectJrViewSql = "SELECT RouteStop.StopID, Jr.JrID, Jr.CrewID, Jr.LeaveFor, Jr.Arrive, Jr.Depart, Jr.BreakTimeMinutes, Jr.ReturnTimeMinutes, \r\n" +
                                         "Jr.GpsLongitude, Jr.GpsLattitude, Jr.Notes, RouteStop.StopNo, RouteStop.StopDescription, RouteStop.WorkDate, RouteStop.Status, RouteStop.WoID, RouteStop.ContractID, \r\n" +
                                         "RouteStop.JobTypeID, RouteStop.JobType, RouteStop.ServiceFor, RouteStop.Reference, RouteStop.Instructions\r\n" +
                                         "FROM RouteStop INNER JOIN Jr \r\n" +
                                         "ON RouteStop.StopID = Jr.StopID ";


        /// <summary>
        /// Joins each JrPx row to its stop and its stop service, and drops the row if either is
        /// missing. Callers append a WHERE clause that starts with a space.
        /// </summary>
        static string _selectJrPxView = "SELECT JrPx.EmployeeID, JrPx.HoursWorked, JrPx.Name, JrPx.Status, StopService.Task, RouteStop.StopDescription, RouteStop.WorkDate, RouteStop.ServiceFor \r\n" +
                                        "            FROM JrPx INNER JOIN RouteStop ON JrPx.StopID = RouteStop.StopID INNER JOIN StopService ON JrPx.StopServiceID = StopService.StopServiceID";


        /// <summary>
        /// Select JrView for given Stop's  work date
        /// </summary>
        public static async Task<JrView> SelectJrForStopOnDateAsync(int stopID, DateTime workDate)
        {
            string sqlWhere = _selectJrViewSql +
                            " WHERE RouteStop.StopID = ? AND RouteStop.WorkDate = ?";

            JrView rv = null;

            Logger.LogInfo("Performing SelectJrForStopOnDateAsync()");

            SQLiteAsyncConnection cnn = DbService.GetAsyncConnection();

            // Just to make sure!!  drop any time portion
            workDate = DateTimeUtils.DateFromDateTime(workDate);

            // WorkDate is compared for equality, so both the stored value and the parameter must
            // be bare dates. A parameter carrying 14:30 would match nothing without the truncation
            // above.
            List<JrView> rs = await cnn.QueryAsync<JrView>(sqlWhere, stopID, workDate);

            // Only the first match is returned. With no match the result stays null.
            if (rs != null && rs.Count > 0)
                rv = rs[0];
                
            return rv;
        }

        public static async Task<List<JrView>> SelectJrInDateRangeAsync(DateTime startDate, DateTime endDate)
        {
            // Both bounds are inclusive and are passed as given, without their time part removed.
            // Rows come back ordered by date, then by stop number.
            string sqlWhere = _selectJrViewSql +
                            " WHERE RouteStop.WorkDate >= ? AND RouteStop.WorkDate <= ? ORDER BY RouteStop.WorkDate, RouteStop.StopNo";

            Logger.LogInfo("Performing SelectJrInDateRangeAsync()");

            SQLiteAsyncConnection cnn = DbService.GetAsyncConnection();

            return await cnn.QueryAsync<JrView>(sqlWhere, startDate, endDate);
        }


        public static async Task<List<JrView>> SelectAllJrViewAsync()
        {
            Logger.LogInfo("Performing SelectAllJrViewAsync()");

            SQLiteAsyncConnection cnn = DbService.GetAsyncConnection();

            // No WHERE clause, so every stop that has a Jr row is returned.
            return await cnn.QueryAsync<JrView>(_selectJrViewSql);
        }


        public static async Task<List<JrView>> SelectJrViewByDateAsync(DateTime workDate)
        {
            Logger.LogInfo("Performing SelectJrViewByDateAsync()");

            SQLiteAsyncConnection cnn = DbService.GetAsyncConnection();

            string sql = _selectJrViewSql +
                        " WHERE RouteStop.WorkDate = ?";

            // Just to make sure!!  drop any time portion
            workDate = DateTimeUtils.DateFromDateTime(workDate);

            // Returns every report on that date, unlike SelectJrForStopOnDateAsync, which keeps
            // only the first match.
            return await cnn.QueryAsync<JrView>(sql, workDate);
        }


        public static async Task<int> AddJrAsync(Jr jr)
        {
            Logger.LogInfo("Performing AddJrAsync()");

            SQLiteAsyncConnection cnn = DbService.GetAsyncConnection();
            // sqlite-net's InsertAsync returns the number of rows added.
            return await cnn.InsertAsync(jr);
        }


        public static async Task<Jr> SelectJrForStopAsync(int stopID)
        {
            Logger.LogInfo("Performing SelectJrForStopAsync()");

            SQLiteAsyncConnection cnn = DbService.GetAsyncConnection();
            // GetAsync looks the row up by the Jr table's primary key, so stopID is used as that
            // key value. sqlite-net's GetAsync throws when no row matches instead of returning
            // null.
            return await cnn.GetAsync<Jr>(stopID);
        }


        public static async Task<int> UpdateJrStopIDAsync(int jrID, int stopID)
        {
            Logger.LogInfo("Performing UpdateJrStopIDAsync()");

            SQLiteAsyncConnection cnn = DbService.GetAsyncConnection();
            // Writes jrID into the JrID column of the Jr row for this stop. The new value is a
            // bound parameter, while the stop ID is formatted into the SQL text. Returns the rows
            // changed, which is 0 if the stop has no Jr row.
            string sql = string.Format("UPDATE Jr SET JrID = ?  WHERE StopID = {0}", stopID);
            return await cnn.ExecuteAsync(sql, jrID);
     }

        public static async Task<int> UpdateJrGeoLocationAsync(JrView jr)
        {
            Logger.LogInfo("Performing UpdateJrGeoLocationAsync()");

            SQLiteAsyncConnection cnn = DbService.GetAsyncConnection();
            // Both coordinates are written together from the same view object.
            string sql = string.Format("UPDATE Jr SET GpsLongitude = ?, GpsLattitude = ? WHERE StopID = {0}", jr.StopID);
            return await cnn.ExecuteAsync(sql, jr.GpsLongitude, jr.GpsLattitude);
        }


        /// <summary>
        /// The single-column updates from here to UpdateJrNotesAsync share one pattern: the stop ID
        /// picks the Jr row, the value is taken from the JrView, and the result is the count of
        /// rows changed.
        /// </summary>
        public static async Task<int> UpdateJrMobilizeTimeAsync(JrView jr)
        {
            Logger.LogInfo("Performing UpdateJrMobilizeTimeAsync()");

            SQLiteAsyncConnection cnn = DbService.GetAsyncConnection();
            string sql = string.Format("UPDATE Jr SET LeaveFor = ?  WHERE StopID = {0}", jr.StopID);
            return await cnn.ExecuteAsync(sql, jr.LeaveFor);
        }


        public static async Task<int> UpdateJrArriveTimeAsync(JrView jr)
        {
            Logger.LogInfo("Performing UpdateJrArriveTimeAsync()");

            SQLiteAsyncConnection cnn = DbService.GetAsyncConnection();
            string sql = string.Format("UPDATE Jr SET Arrive = ?  WHERE StopID = {0}", jr.StopID);
            return await cnn.ExecuteAsync(sql, jr.Arrive);
        }

        public static async Task<int> UpdateJrDepartTimeAsync(JrView jr)
        {
            Logger.LogInfo("Performing UpdateJrDepartTimeAsync()");

            SQLiteAsyncConnection cnn = DbService.GetAsyncConnection();
            string sql = string.Format("UPDATE Jr SET Depart = ?  WHERE StopID = {0}", jr.StopID);
            return await cnn.ExecuteAsync(sql, jr.Depart);
        }

        public static async Task<int> UpdateJrNotesAsync(JrView jr)
        {
            Logger.LogInfo("Performing UpdateJrNotesAsync()");

            SQLiteAsyncConnection cnn = DbService.GetAsyncConnection();
            string sql = string.Format("UPDATE Jr SET Notes = ?  WHERE StopID = {0}", jr.StopID);
            return await cnn.ExecuteAsync(sql, jr.Notes);
        }


        public static async Task<int> UpdateJrAsync(Jr jr)
        {
            Logger.LogInfo("Performing UpdateJrAsync()");

            SQLiteAsyncConnection cnn = DbService.GetAsyncConnection();
            // UpdateAsync finds the row by the object's primary key and writes every mapped
            // column.
            return await cnn.UpdateAsync(jr);
        }


        #region ==============================  JR Timesheet / JRPX DAL Methods  ================================

        public static async Task<List<JrPxView>> SelectJrPxViewAsync(JrView jr)
        {
            // Limits the joined rows to the given report's stop. The leading space lets the clause
            // follow the join text directly.
            string whereClause = " WHERE JrPx.StopID = " + jr.StopID.ToString();
            return await SelectJrPxViewAsync(whereClause);
        }
            
        /// <summary>
        /// With the default empty string, every joined JrPx row is returned.
        /// </summary>
        public static async Task<List<JrPxView>> SelectJrPxViewAsync(string sqlWhere = "")
        {
            Logger.LogInfo("Performing SelectJrPxViewAsync()");

            SQLiteAsyncConnection cnn = DbService.GetAsyncConnection();

            return await cnn.QueryAsync<JrPxView>(_selectJrPxView + sqlWhere);
        }


        public static async Task<List<JrPx>> SelectJrPxForStopServiceAsync(StopService service)
        {
            Logger.LogInfo("Performing SelectJrPxForStopServiceAsync()");

            SQLiteAsyncConnection cnn = DbService.GetAsyncConnection();

            // One service's timesheet rows, ordered by EmployeeID.
            string select = string.Format("SELECT * FROM  JrPx WHERE StopServiceID = {0} ORDER BY EmployeeID", service.StopServiceID);

            return await cnn.QueryAsync<JrPx>(select);
        }

        public static async Task<List<JrPx>> SelectJrPxForJrAsync(JrView jr)
        {
            Logger.LogInfo("Performing SelectJrPxForJrAsync()");

            SQLiteAsyncConnection cnn = DbService.GetAsyncConnection();

            string select = string.Format("SELECT * FROM  JrPx WHERE StopID = {0}", jr.StopID);

            return await cnn.QueryAsync<JrPx>(select);
        }

        public static async Task<int> InsertJrPxAsync(JrPx jrPx)
        {
            Logger.LogInfo("Performing InsertJrPxAsync()");

            SQLiteAsyncConnection cnn = DbService.GetAsyncConnection();
            return await cnn.InsertAsync(jrPx);
        }


        public static async Task<int> UpdateJrPxAsync(JrPx jrPx)
        {
            Logger.LogInfo("Performing UpdateJrPxAsync()");

            SQLiteAsyncConnection cnn = DbService.GetAsyncConnection();
            return await cnn.UpdateAsync(jrPx);
        }


        /// <summary>
        /// Deletes by StopServiceID and PxID, so every JrPx row with that pair is removed, not only
        /// the object passed in.
        /// </summary>
        public static async Task<int> DeleteJrPxAsync(JrPx jrPx)
        {
            Logger.LogInfo("Performing DeleteJrPxAsync()");

            SQLiteAsyncConnection cnn = DbService.GetAsyncConnection();
            string del = string.Format("DELETE FROM JrPx WHERE StopServiceID = {0} AND PxID = {1}", jrPx.StopServiceID, jrPx.PxID);

            return await cnn.ExecuteAsync(del);
        }

        #endregion


        #region ==============================  Timeslip DAL Methods  ================================

        public static async Task<List<JrTimeslip>> SelectTimeslipsForStopServiceAsync(StopService service)
        {
            Logger.LogInfo("Performing SelectTimeslipsForStopServiceAsync()");

            SQLiteAsyncConnection cnn = DbService.GetAsyncConnection();

            // Ordered by CrewmemberPxID, so each crewmember's slips come back next to each other.
            string select = string.Format("SELECT * FROM JrTimeslip WHERE StopServiceID = {0} ORDER BY CrewmemberPxID", service.StopServiceID);
            return await cnn.QueryAsync<JrTimeslip>(select);
        }


        public static async Task<List<JrTimeslip>> SelectTimeslipsForJrAsync(JrView jr)
        {
            Logger.LogInfo("Performing SelectTimeslipsForJrAsync()");

            SQLiteAsyncConnection cnn = DbService.GetAsyncConnection();

            string select = string.Format("SELECT * FROM  JrTimeslip WHERE StopID = {0}", jr.StopID);

            return await cnn.QueryAsync<JrTimeslip>(select);
        }



        /// <summary>
        /// sqlite-net writes the new auto-increment key back into LocalStorageUniqueID on the
        /// object passed in.
        /// </summary>
        public static async Task<int> InsertTimeslipAsync(JrTimeslip timeslip)
        {
            Logger.LogInfo("Performing InsertTimeslipAsync()");

            SQLiteAsyncConnection cnn = DbService.GetAsyncConnection();
            return await cnn.InsertAsync(timeslip);
        }

        /// <summary>
        /// UpdateAsync matches on LocalStorageUniqueID, so the slip must come from an insert or a
        /// read to carry a valid key.
        /// </summary>
        public static async Task<int> UpdateTimeslipAsync(JrTimeslip timeslip)
        {
            Logger.LogInfo("Performing UpdateTimeslipAsync()");

            SQLiteAsyncConnection cnn = DbService.GetAsyncConnection();
            return await cnn.UpdateAsync(timeslip);
        }


        public static async Task<int> DeleteTimeslipAsync(JrTimeslip timeslip)
        {
            Logger.LogInfo("Performing DeleteTimeslipAsync()");

            SQLiteAsyncConnection cnn = DbService.GetAsyncConnection();
            // The local key is not used, so this removes every slip of that crewmember on that
            // service, not just the one given.
            string del = string.Format("DELETE FROM JrTimeslip WHERE StopServiceID = {0} AND CrewmemberPxID = {1}", timeslip.StopServiceID, timeslip.CrewmemberPxID);

            return await cnn.ExecuteAsync(del);
        }

        public static async Task<OnClock> SelectOnClockAsync(int crewmemberPxID)
        {
            // Returns the first OnClock row for the crewmember, or null when there is none. The
            // query sets no order, so if several rows exist, which one comes first is not fixed.
            List<OnClock> onClock = await DbService.GetAsyncConnection().QueryAsync<OnClock>(string.Format("SELECT * FROM  OnClock WHERE CrewmemberPxID = {0}", crewmemberPxID));
            if (onClock.Count > 0)
                return onClock[0];
            else
                return null;
        }

        public static async Task<int> InsertOnClockAsync(OnClock onclock)
        {
            SQLiteAsyncConnection cnn = DbService.GetAsyncConnection();
            return await cnn.InsertAsync(onclock);
        }

        public static async Task<int> DeleteOnClockAsync(int stopServiceID, int crewmemberPxID)
        {
            SQLiteAsyncConnection cnn = DbService.GetAsyncConnection();
            // Removes the on-clock rows for one crewmember on one service only. Rows for the same
            // crewmember on other services stay.
            string del = string.Format("DELETE FROM OnClock " +
                                       "WHERE StopServiceID = {0} AND CrewmemberPxID = {1}", stopServiceID, crewmemberPxID);

            return await cnn.ExecuteAsync(del);
        }

        public static async Task<int> PurgeExpiredOnClockEntriesAsync(DateTime workDate)
        {
            SQLiteAsyncConnection cnn = DbService.GetAsyncConnection();

            // The date is cut to midnight and the comparison is strict, so rows dated on workDate
            // itself stay and only earlier days are deleted.
            DateTime expDate = DateTimeUtils.DateFromDateTime(workDate);
            return await cnn.ExecuteAsync("DELETE FROM OnClock WHERE WorkDate < ? ", expDate);
        }

        #endregion


        #region ==============================  Ix DAL Methods  ================================
        
        public static async Task<List<JrIx>> SelectJrIxForStopAsync(int stopID)
        {
            Logger.LogInfo("Performing SelectJrIxForStopAsync()");

            SQLiteAsyncConnection cnn = DbService.GetAsyncConnection();

            // Material rows for a whole stop, ordered so each service's items come together.
            string select = string.Format("SELECT * FROM JrIx WHERE StopID = {0} ORDER BY StopServiceID", stopID);
            return await cnn.QueryAsync<JrIx>(select);
        }


        public static async Task<List<JrIx>> SelectJrIxForStopServiceAsync(StopService service)
        {
            Logger.LogInfo("Performing SelectJrIxForStopServiceAsync()");

            SQLiteAsyncConnection cnn = DbService.GetAsyncConnection();

            string select = string.Format("SELECT * FROM  JrIx WHERE StopServiceID = {0} ORDER BY ItemDescription", service.StopServiceID);
            return await cnn.QueryAsync<JrIx>(select);
        }

                    
        public static async Task<int> InsertJrIxAsync(JrIx jrIx)
        {
            Logger.LogInfo("Performing InsertJrIxAsync()");

            SQLiteAsyncConnection cnn = DbService.GetAsyncConnection();

            return await cnn.InsertAsync(jrIx);
        }


        public static async Task<int> UpdateJrIxAsync(JrIx jrIx)
        {
            Logger.LogInfo("Performing UpdateJrIxAsync()");

            SQLiteAsyncConnection cnn = DbService.GetAsyncConnection();
            // Only QtyUsed is written. Rows are found by service and catalog item, so every row
            // with that pair gets the same quantity.
            string upd = string.Format("UPDATE JrIx SET QtyUsed = ?  WHERE StopServiceID = {0} AND CatalogItemID = {1}", 
                                        jrIx.StopServiceID, jrIx.CatalogItemID);
            return await cnn.ExecuteAsync(upd, jrIx.QtyUsed);
        }


        /// <summary>
        /// Deletes the material rows for one budget line of a service. The overload below deletes
        /// by service visit instead.
        /// </summary>
        public static async Task<int> DeleteJrIxAsync(int stopServiceID, int budgetID)
        {
            Logger.LogInfo("Performing DeleteJrIxAsync()");

            SQLiteAsyncConnection cnn = DbService.GetAsyncConnection();
            string del = string.Format("DELETE FROM JrIx WHERE  StopServiceID = {0} AND BudgetID = {1}", stopServiceID, budgetID);
            return await cnn.ExecuteAsync(del);
        }

        public static async Task<int> DeleteJrIxAsync(int svcVisitID)
        {
            Logger.LogInfo("Performing DeleteJrIxAsync()");

            SQLiteAsyncConnection cnn = DbService.GetAsyncConnection();
            // Removes every material row recorded for the visit, across all of its services.
            string del = string.Format("DELETE FROM JrIx WHERE SvcVisitID = {0}", svcVisitID);

            return await cnn.ExecuteAsync(del);
        }

        #endregion


        #region ==============================  Ce DAL Methods  ================================

        public static async Task<List<JrCe>> SelectJrCeForStopAsync(int stopID)
        {
            Logger.LogInfo("Performing SelectJrCeForStopAsync()");

            SQLiteAsyncConnection cnn = DbService.GetAsyncConnection();

            // Equipment rows for a whole stop, ordered so each service's rows come together.
            string select = string.Format("SELECT * FROM JrCe WHERE StopID = {0} ORDER BY StopServiceID", stopID);
            return await cnn.QueryAsync<JrCe>(select);
        }


        public static async Task<List<JrCe>> SelectJrCeForStopServiceAsync(StopService service)
        {
            Logger.LogInfo("Performing SelectJrCeForStopServiceAsync()");

            SQLiteAsyncConnection cnn = DbService.GetAsyncConnection();

            string select = string.Format("SELECT * FROM  JrCe WHERE StopServiceID = {0} ORDER BY ItemDescription", service.StopServiceID);
            return await cnn.QueryAsync<JrCe>(select);
        }


        public static async Task<int> InsertJrCeAsync(JrCe jrCe)
        {
            Logger.LogInfo("Performing InsertJrCeAsync()");

            SQLiteAsyncConnection cnn = DbService.GetAsyncConnection();

            return await cnn.InsertAsync(jrCe);
        }


        public static async Task<int> UpdateJrCeAsync(JrCe jrCe)
        {
            Logger.LogInfo("Performing UpdateJrIxAsync()");

            SQLiteAsyncConnection cnn = DbService.GetAsyncConnection();
            // Only QtyUsed is written. The meter readings stay as stored, and Indicator is never
            // saved because it is marked [Ignore].
            string upd = string.Format("UPDATE JrCe SET QtyUsed = ?  WHERE StopServiceID = {0} AND CeCostCodeID = {1}",
                                        jrCe.StopServiceID, jrCe.CeCostCodeID);
            return await cnn.ExecuteAsync(upd, jrCe.QtyUsed);
        }

        public static async Task<int> DeleteJrCeAsync(int svcVisitID)
        {
            Logger.LogInfo("Performing DeleteJrCeAsync()");

            SQLiteAsyncConnection cnn = DbService.GetAsyncConnection();
            // Removes every equipment row recorded for the visit.
            string del = string.Format("DELETE FROM JrCe WHERE SvcVisitID = {0}", svcVisitID);

            return await cnn.ExecuteAsync(del);
        }

        public static async Task<int> DeleteJrCeAsync(int stopServiceID, int budgetID)
        {
            Logger.LogInfo("Performing DeleteJrCeAsync()");

            SQLiteAsyncConnection cnn = DbService.GetAsyncConnection();
            // Deletes the equipment rows for one budget line of a service.
            string del = string.Format("DELETE FROM JrCe WHERE  StopServiceID = {0} AND BudgetID = {1}", stopServiceID, budgetID);
            return await cnn.ExecuteAsync(del);
        }

        #endregion

    }
    #endregion

}
