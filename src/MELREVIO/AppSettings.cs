/*
 * Holds the app's identification values and its user preferences and feature switches in one
 * bindable object. Most settable values go through Prism's SetProperty, which stores the value and
 * raises PropertyChanged so bound views refresh. A few plain auto-properties (CrewID, AdminPIN,
 * Crewname) store values without any notification. Two static endpoint strings sit beside the
 * instance API property and are read through the type rather than an instance.
 */
using Prism.Mvvm;
using System;


namespace MELREVIO
{
    /// <summary>
    /// Derives from BindableBase so that every property whose setter calls SetProperty notifies
    /// listeners when its value changes.
    /// </summary>
    public class AppSettings : BindableBase
    {
        #region App Identification 
        /// <summary>
        /// The identification values are getters that return constants with no backing field, so
        /// they can't be changed at runtime and never raise change notification.
        /// </summary>
        public string AppTitle { get { return "Job Time Entry "; } }
        public string AppTag { get { return "MELREVIO"; } }
        public string AppVersion { get { return "v2.05"; } }
        
        bool _AppInitialSetupStep2;
        public bool AppInitialSetupStep2 
        { 
            get { return this._AppInitialSetupStep2; } 
            // SetProperty compares the new value with the current one and only assigns and raises
            // PropertyChanged when they differ; setting false on a flag that is already false
            // notifies nothing.
            set { this.SetProperty(ref this._AppInitialSetupStep2 , value); } 
        } 

        /// <summary>
        /// CyrotorAPI and CyrotorFilesUri are static and fixed. They are separate from the instance
        /// API property, which can be changed at runtime.
        /// </summary>
        public static string CyrotorAPI { get { return "http://203.0.113.27:2859/api/"; } }
        public static string CyrotorFilesUri { get { return "http://www.filehost.example/files/"; } }

        /// <summary>
        /// Plain auto-property: assigning CrewID raises no PropertyChanged, so a bound control
        /// keeps showing the old value until it reads the property again. The same holds for
        /// AdminPIN and Crewname.
        /// </summary>
        public int CrewID { get; set; }


        string _PIN;
        public string PIN 
        { 
            get { return this._PIN; } 
            // PIN notifies on change while AdminPIN below does not; both are kept as plain strings
            // in memory.
            set { this.SetProperty(ref this._PIN , value); } 
        }

        public string AdminPIN { get; set; } 


        /// <summary>
        /// Defaults to TimeSpan.Zero, which is midnight, until assigned; there is no range check,
        /// so negative values or values over 24 hours are stored as given.
        /// </summary>
        TimeSpan _EarliestStartTime;
        public TimeSpan EarliestStartTime 
        { 
            get { return this._EarliestStartTime; } 
            set { this.SetProperty(ref this._EarliestStartTime , value); } 
        } 

        /// <summary>
        /// Starts as null; nothing in this class copies CyrotorAPI into it, so it stays null until
        /// something assigns it.
        /// </summary>
        string _API;
        public string API 
        { 
            get { return this._API; } 
            set { this.SetProperty(ref this._API , value); } 
        }

        public string Crewname { get; set; } 
        /// <summary>
        /// Every bool flag from here on starts false, so each of these features is off until it is
        /// set.
        /// </summary>
        bool _AutoAdjustCrewmembers;
        public bool AutoAdjustCrewmembers 
        { 
            get { return this._AutoAdjustCrewmembers; } 
            set { this.SetProperty(ref this._AutoAdjustCrewmembers , value); } 
        }

        bool _AutoNavigate2BuildRoute;
        public bool AutoNavigate2BuildRoute 
        { 
            get { return this._AutoNavigate2BuildRoute; } 
            set { this.SetProperty(ref this._AutoNavigate2BuildRoute , value); } 
        } 

        bool _TimeclockAutoClockinWhenSingleService;
        public bool TimeclockAutoClockinWhenSingleService 
        { 
            get { return this._TimeclockAutoClockinWhenSingleService; } 
            set { this.SetProperty(ref this._TimeclockAutoClockinWhenSingleService , value); } 
        } 

        //MIS CLOCK IN ALERTS
        bool _EnableMultiClockInDetection;
        public bool EnableMultiClockInDetection 
        { 
            get { return this._EnableMultiClockInDetection; } 
            set { this.SetProperty(ref this._EnableMultiClockInDetection , value); } 
        } 

        bool _MultiClockInSingleWarning;
        public bool MultiClockInSingleWarning 
        { 
            get { return this._MultiClockInSingleWarning; } 
            set { this.SetProperty(ref this._MultiClockInSingleWarning , value); } 
        } 

        /// <summary>
        /// Only the on/off switch is stored here; this class does no rounding of clock times
        /// itself.
        /// </summary>
        bool _TimeclockRounding15;
        public bool TimeclockRounding15 
        { 
            get { return this._TimeclockRounding15; } 
            set { this.SetProperty(ref this._TimeclockRounding15 , value); } 
        } 

        bool _UsingMobilization;
        public bool UsingMobilization 
        { 
            get { return this._UsingMobilization; } 
            set { this.SetProperty(ref this._UsingMobilization , value); } 
        } 

        bool _TimeclockAutoSendOnLeave;
        public bool TimeclockAutoSendOnLeave 
        { 
            get { return this._TimeclockAutoSendOnLeave; } 
            set { this.SetProperty(ref this._TimeclockAutoSendOnLeave , value); } 
        } 

        bool _MaterialTrackingEnabled;
        public bool MaterialTrackingEnabled 
        { 
            get { return this._MaterialTrackingEnabled; } 
            set { this.SetProperty(ref this._MaterialTrackingEnabled , value); } 
        }

        bool _EquipmentTrackingEnabled;
        public bool EquipmentTrackingEnabled 
        { 
            get { return this._EquipmentTrackingEnabled; } 
            set { this.SetProperty(ref this._EquipmentTrackingEnabled , value); } 
        }

        bool _CanEditTimeEntries;
        public bool CanEditTimeEntries 
        { 
            get { return this._CanEditTimeEntries; } 
            set { this.SetProperty(ref this._CanEditTimeEntries , value); } 
        } 

        bool _CanAccessStatus;
        public bool CanAccessStatus 
        { 
            get { return this._CanAccessStatus; } 
            set { this.SetProperty(ref this._CanAccessStatus , value); } 
        } 

        bool _CanAccessSettings;
        public bool CanAccessSettings 
        { 
            get { return this._CanAccessSettings; } 
            set { this.SetProperty(ref this._CanAccessSettings , value); } 
        }

        /// <summary>
        /// Defaults to 0 until assigned.
        /// </summary>
        int _OverheadJobTypeID;
        public int OverheadJobTypeID 
        { 
            get { return this._OverheadJobTypeID; } 
            set { this.SetProperty(ref this._OverheadJobTypeID , value); } 
        } 

        /// <summary>
        /// Not validated: zero and negative counts are stored as given.
        /// </summary>
        int _StaleDataCountOfDay;
        public int StaleDataCountOfDay 
        { 
            get { return this._StaleDataCountOfDay; } 
            set { this.SetProperty(ref this._StaleDataCountOfDay , value); } 
        }
        #endregion
    }//EOC
}
