using Cyrotor.ViewModels;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using Newtonsoft.Json;
using Plugin.Geolocator.Abstractions;

namespace Cyrotor.Services
{
    /// <summary>
    /// Log and LogExceptions including geolocation to help pin down reasons for logged exceptions
    /// </summary>
    public static class Logger
    {
        public static string _app ="";
        public static string _user = "";
        public static string _userType = "";
        public static int _userID = 0;
        public static bool _enableLogSubmit = false;

        // Ongoing context (typically denoting typical "complete" method app type operation (ie get all parcels or all hubs))
        public static string _context = "";

        // Th context of interest - like a get or GetAll 
        public static List<CIS_LogEntry> _logContextList = new List<CIS_LogEntry>();
        
        public static void BeginContext(string context)
        {
            lock (locker)
            {
                _context = context;
            }
        }
        public static bool IsActiveContext(string context)
        {
            // Read without the lock; a single reference read is all it needs.
            return _context == context;
        }
        /// <summary>
        /// Drops the entries recorded for the context and closes it if it is the active one
        /// </summary>
        /// <param name="context"></param>
        public static void EndContext(string context)
        {
            lock (locker)
            {
                // Closing a context removes its entries, so AnyErrorsInContext must be checked
                // before EndContext is called.
                _logContextList.RemoveAll(entry => entry.Context == context);
                if (context == _context)
                   _context = "";
            }
        }
        /// <summary>
        /// Can be called from IntializerListAsync, for one it's the sole reason for Begin/EndContext()
        /// to ensure no fail responses have been recordeed while the context was open - used to display a warning
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        public static bool AnyErrorsInContext(string context)
        {
            lock (locker)
            {
                foreach (var entry in _logContextList)
                   if ((context == entry.Context) && (entry.EntryCode == (int)LogEntryType.Error))
                        return true;
            }
            return false;
        }
        /// <summary>
        /// Called from OnCompleteList, which is again mostly called by IntializerListAsync to alert the user that there were problems starting up
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        public static string FormatContextMessages(string context)
        {
            string contextMessages = "";

            lock (locker)
            {
                // Nothing is returned once the active context has been cleared, even if the named
                // context still has entries.
                if (!string.IsNullOrEmpty(_context))
                {
                     foreach (var entry in _logContextList)
                        if (context == entry.Context)
                          contextMessages += "\r\n" + entry.EntryText;
                }
            }
            return contextMessages;
        }

        public static void LogInfo(string msg)
        {
            AddLogEntry(LogEntryType.Info, msg);
        }

        public static void LogError(string msg)
        {
            AddLogEntry(LogEntryType.Error, msg);
        }

        public static void LogError(Exception ex)
        {
            AddLogEntry(LogEntryType.Error, ex.Message);
        }

        private static string _lastErrorMessage = "";
        /// <summary>
        /// Returns the message of the last logged error and clears it
        /// </summary>
        /// <returns></returns>
        public static string GetLastErrorMsg()
        {
            string errMsg = _lastErrorMessage;
            _lastErrorMessage = ""; // Clear it once gotten
            return errMsg;
        }

      
        public static void LogOperating(string msg)
        {
            AddLogEntry(LogEntryType.Operating, msg);
        }

        private static object locker = new object();
        public static List<CIS_LogEntry> _logEntries = new List<CIS_LogEntry>();
        public static bool _addingEntry = false;
        public static void AddLogEntry(LogEntryType code, string msg)
        {
            lock (locker)
            {
                CIS_LogEntry entry = new CIS_LogEntry();
                entry.App = _app;
                entry.UserName = _user;
                entry.UserType = _userType;
                entry.ID = _userID;
                entry.EntryCode = (int)code;
                entry.Context = _context;
                entry.EntryText = msg;
                entry.EntryTime = DateTime.Now;

                entry.GpsLongitude = "";
                entry.GpsLattitude = "";
                entry.GpsAddress = "";
                // Uses the latest fix held by GeoService; until one arrives the GPS fields stay
                // empty strings.
                if (GeoService.CurrentPosition != null)
                {
                    entry.GpsLongitude = GeoService.CurrentPosition.Longitude.ToString();
                    entry.GpsLattitude = GeoService.CurrentPosition.Latitude.ToString();
                }
                entry.Submitted = false;
                // DoLogSubmit reads this flag to avoid submitting while an entry is being added.
                _addingEntry = true;
                _logEntries.Add(entry);
                // An entry joins the context list only while a context is open.
                if (!string.IsNullOrEmpty(_context))
                    _logContextList.Add(entry);
                _addingEntry = false;

                if (code == LogEntryType.Error)
                {
                    _lastErrorMessage = msg; // Kept as _lastErrorMessage
                    // This change stays local to the method, so the stored entry text keeps the
                    // original message.
                    msg = "ERROR *** " + msg;
                }
            }
        }

        public static async Task DoLogSubmit()
        {
            // Keeps running until _enableLogSubmit is cleared, checking every 3 minutes.
            while (_enableLogSubmit)
            {
                if (_addingEntry == false)
                {
                    if (_logEntries.Count > 0)
                       await SubmitLogEnties();
                }

                if (_enableLogSubmit)
                    await Task.Delay(TimeSpan.FromMinutes(3)); // repeat - no alert since it continues
            }
        }
        public static async Task<bool> SubmitLogEnties()
        {
            bool bOk = false;
            List<CIS_LogEntry> listEntries = new List<CIS_LogEntry>();
            lock (locker)
            {
                // Delete any previously submitted logentries
                _logEntries.RemoveAll(s => s.Submitted == true);

                // The entries are copied under the lock so the post can run outside it while new
                // entries are still being added.
                foreach (CIS_LogEntry entry in _logEntries)
                    listEntries.Add(entry);
            }

            if (listEntries.Count == 0)
                return true;

            try
            {
                await RestService.PostByRouteREST("CIS_Sys/Log", listEntries);
                bOk = true;
                foreach (CIS_LogEntry entry in listEntries)
                    entry.Submitted = true;
            }
            catch (Exception ex)
            {
                // A failed post logs an error entry of its own, which is then sent along with the
                // retry.
                LogError("Posting Log entries to API failed - " + ex.Message);
                bOk = false;
            }
            return bOk;
        }
    }

}
