/*
 * Gathers the program's shared strings into one static table. Some fields take their value from
 * nameof, so the string always equals the identifier's own name. Others are fixed English
 * literals, and the rest are read from the MELREVIO.Resx.AppResources resources. The fields are
 * static but neither const nor readonly, so any code can reassign them. The resource-backed values
 * are read once, when str's static fields are first initialized; a culture change after that does
 * not update them.
 */
namespace MELREVIO
{
    /// <summary>
    /// Static class, so the string table is never instantiated; every value is reached as str.Name.
    /// </summary>
    public static class str
    {

        /// <summary>
        /// nameof(Settings) here refers to this field itself and yields "Settings". A rename of the
        /// field changes the value with it.
        /// </summary>
        public static string Settings = nameof(Settings);
        public static string SettingsPage = nameof(SettingsPage);
        /// <summary>
        /// Literal text rather than a resource lookup, so it stays in English whatever the resource
        /// culture.
        /// </summary>
        public static string Settings_Details = "Your settings and preferences";

        public static string Refreshed = nameof(Refreshed);
        public static string Db = nameof(Db);
        public static string API = nameof(API);
        public static string ApiTimeout = nameof(ApiTimeout);

        public static string UserID = nameof(UserID);
        public static string User = nameof(User);
        public static string PIN = nameof(PIN);

        public static string MaintenancePage = nameof(MaintenancePage);

        public static string System_Maintenance = "System Maintenance";
        public static string Refresh_System_Information = "Refresh system information";
        public static string Cleanup = nameof(Cleanup);
        public static string Clear_Job_Reports = "Clear Job Reports";
        public static string Clear_RouteStops_Services = "Clear Route Stops and Services";
        public static string Application_Initialization = "Application Initialization";

        public static string Clients = nameof(Clients);

        public static string About = nameof(About);

        /// <summary>
        /// First resource-backed field; AppResources.ARRIVE is read at type initialization and the
        /// result is kept for the life of the process.
        /// </summary>
        public static string Arrive = MELREVIO.Resx.AppResources.ARRIVE; 

        public static string MsgLeaveAutoClockOutAndSend = MELREVIO.Resx.AppResources.MSG_LEAVE_AUTOCLOCKOUT_AND_SEND;
        /// <summary>
        /// Literal English, while neighbouring messages come from resources, so only this one is
        /// never translated.
        /// </summary>
        public static string MsgLeaveEarlierThanArrive= "Leave Time CANNOT be earlier than Arrive Time!";
        
        public static string TodaysStops = MELREVIO.Resx.AppResources.MSG_TODAYS_STOPS_AND_JOB_REPORTING;
        public static string CrewMemberAndStatus = MELREVIO.Resx.AppResources.CURRENT_CREWMEMBERS;
        /// <summary>
        /// Uses the same resource entry as TimeclockAndJobReporting below, so both fields hold
        /// identical text.
        /// </summary>
        public static string TimesheetsAndJobReporting = MELREVIO.Resx.AppResources.MSG_TIMESHEETS_AND_JOBREPORTS;

        public static string MainPage = nameof(MainPage);
        public static string TimeclockPage = nameof(TimeclockPage);
        

        public static string TimeclockAndJobReporting = MELREVIO.Resx.AppResources.MSG_TIMESHEETS_AND_JOBREPORTS;

        public static string MsgOveheadJob= MELREVIO.Resx.AppResources.MSG_OVERHEAD_JOB;
        public static string MsgMobilizationPending  = MELREVIO.Resx.AppResources.MSG_MOBILIZATION_PENDING;
        public static string MsgMobilizeinProcess  = MELREVIO.Resx.AppResources.MSG_MOBILIZE_IN_PROCESS;
        public static string MsgOnSite  = MELREVIO.Resx.AppResources.MSG_ON_SITE;
        public static string MsgSelectServiceAndClockIn  = MELREVIO.Resx.AppResources.MSG_SELECT_SERVICE_AND_CLOCKIN;
        public static string MsgMarkServiceComplete = MELREVIO.Resx.AppResources.MSG_MARK_SERVICE_COMPLETE;
        /// <summary>
        /// Literal message that sits alongside the AppSettings.TimeclockRounding15 switch but is
        /// independent of its value.
        /// </summary>
        public static string MsgTimeclockRounding15 = "Clock times are rounded to the nearest 15 minutes";

        public static string MsgChangeCrew = "Change Crew";
        public static string MsgChangeCrewResults = "Changing the crew will remove all routes stops and timesheets";


        public static string Probems_were_encountered = "Probems were encountered" ;
        public static string Save_changes = "Save the changes you have made?" ;
        public static string Yes_Save = "Yes, save";
        public static string No_Do_Not_Save = "No, do not save";
        /// <summary>
        /// Ends with a space so that appending a name reads naturally, for example "New item for "
        /// + "Pump" gives "New item for Pump".
        /// </summary>
        public static string New_item_for_ = "New item for ";

        /// <summary>
        /// The space in nameof (Select) is legal and still yields "Select".
        /// </summary>
        public static string Select=nameof (Select);

        public static string More_Options="More Options";

        public static string Add = MELREVIO.Resx.AppResources.ADD;
        public static string Close = MELREVIO.Resx.AppResources.CLOSE;
        public static string Send = MELREVIO.Resx.AppResources.SEND;
        public static string Done = MELREVIO.Resx.AppResources.DONE;
        public static string Cancel = MELREVIO.Resx.AppResources.CANCEL;
        public static string View = MELREVIO.Resx.AppResources.VIEW;
        public static string Refresh = MELREVIO.Resx.AppResources.REFRESH;
        /// <summary>
        /// Adjust, Yes, No, Enabled and Pending come from nameof, so they are English identifier
        /// text, unlike OK, Cancel and the other resource-backed button labels around them.
        /// </summary>
        public static string Adjust = nameof(Adjust);
        public static string OK = MELREVIO.Resx.AppResources.OK;
        public static string Yes = nameof(Yes);
        public static string No = nameof(No);
        public static string Enabled = nameof(Enabled);
        public static string Pending = nameof(Pending);

        public static string Verfiy_Connectivity = MELREVIO.Resx.AppResources.VERIFY_CONNECTIVITY;
        public static string Net_Not_Active = MELREVIO.Resx.AppResources.MSG_NET_NOT_ACTIVE;

        public static string Today = nameof(Today);
        public static string Yesterday = nameof(Yesterday);
        /// <summary>
        /// Unlike Today and Yesterday, whose values equal their field names, this is a literal with
        /// spaces: "Two Days Ago".
        /// </summary>
        public static string TwoDaysAgo = "Two Days Ago";
        public static string SelectJrDatetoShow = "Select which Job Reports to show";

        public static string Photo = nameof(Photo);
        public static string SelectPhotoPage = nameof(SelectPhotoPage);
        public static string Take_or_select_a_photo_first = "Take or select a photo first";
        public static string Photo_uploaded = "The photo was uploaded";

        public static string Submit = MELREVIO.Resx.AppResources.SUBMIT;

        public static string Crew = MELREVIO.Resx.AppResources.CREW;
        /// <summary>
        /// Crew is localized display text, while CrewID is the fixed string "CrewID", which is also
        /// the name of the AppSettings.CrewID property, just as str.PIN and str.API equal the names
        /// of those settings.
        /// </summary>
        public static string CrewID=nameof(CrewID);

        /// <summary>
        /// Reads the singular MATERIAL resource entry even though the field is named Materials.
        /// </summary>
        public static string Materials = MELREVIO.Resx.AppResources.MATERIAL;
        public static string Equipment = MELREVIO.Resx.AppResources.EQUIPMENT;
        public static string Status = MELREVIO.Resx.AppResources.STATUS;
        public static string Time_Entry = MELREVIO.Resx.AppResources.TIME_ENTRY;
        public static string Return_Visit = MELREVIO.Resx.AppResources.RETURN_VISIT;
        public static string Remove = MELREVIO.Resx.AppResources.REMOVE;
        public static string Skip = MELREVIO.Resx.AppResources.SKIP;
        public static string Set_Status = MELREVIO.Resx.AppResources.SET_STATUS;
        
        public static string Route = MELREVIO.Resx.AppResources.ROUTE;
        public static string Stop = MELREVIO.Resx.AppResources.STOP;
        /// <summary>
        /// The page-name fields from here on each hold their own identifier, for example
        /// RouteListPage holds "RouteListPage".
        /// </summary>
        public static string RouteStop = nameof(RouteStop);
        public static string RouteStopPage = nameof(RouteStopPage);
        public static string RouteListPage = nameof(RouteListPage);
        public static string SelectEligibleServicePage = nameof (SelectEligibleServicePage);
        public static string SelectMaterialPage = nameof (SelectMaterialPage);
        public static string SelectEquipmentPage = nameof (SelectEquipmentPage);

        public static string StopService = nameof(StopService);

        public static string ServiceReport = nameof(ServiceReport);

        public static string StopsSevicesList = nameof(StopsSevicesList);
        public static string StopServiceListPage = nameof(StopServiceListPage);

        public static string JrPxListPage = nameof(JrPxListPage);
        public static string JrListPage = nameof(JrListPage);
        public static string JrIxPage = nameof(JrIxPage);
        public static string JrCePage = nameof(JrCePage);

        public static string CrewmembersPage = nameof(CrewmembersPage);
        public static string EligibleServices = nameof(EligibleServices);

        
        public static string EligibleMaterials = nameof(EligibleMaterials);
        public static string EligibleEmployees = nameof(EligibleEmployees);
        public static string JobReport = nameof(JobReport);

        public static string JrHeader = nameof(JrHeader);

        public static string JrResources = nameof(JrResources);
        public static string ActiveJrResource = nameof(ActiveJrResource);

        public static string Hours = nameof(Hours);

        public static string Timeslip = nameof(Timeslip);
        public static string TimeslipPage = nameof(TimeslipPage);
        public static string TimeslipListPage = nameof(TimeslipListPage);
        /// <summary>
        /// InitComplete holds "InitComplete", the same text as its field name.
        /// </summary>
        public static string InitComplete = nameof(InitComplete);
    }
}
