/*
 * Starts the Prism-based app and holds its shared settings. OnInitialized runs a fixed sequence:
 * it loads the XAML, writes screen-dependent font and layout sizes into Resources and
 * ApplicationGlobal, and enables logging. It then loads settings into the static AppSettings
 * instance, sets up REST and the connectivity check, creates local database tables and purges
 * stale data, starts the location service, applies the locale and shows the first NavigationPage.
 * Settings move between persistent storage and the static AS object through AppSettingsInit and
 * AppSettingsPersist, which use the same keys. Persisting reloads afterwards, so AS and the logger
 * identity match what was stored. Lifecycle hooks pause and resume the location service and submit
 * pending logs when the app sleeps.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MELREVIO.Views;
using MELREVIO.Resx;
using Prism.Unity;
using Prism;
using Prism.Ioc;
using Prism.Navigation;
using Cyrotor.Services;
using MELREVIO.Models;
using Cyrotor.Controls;

namespace MELREVIO
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class App : PrismApplication
    {
        /// <summary>
        /// The single settings object shared through the static AS property. AppSettingsInit fills
        /// this same instance in place rather than replacing it, so code holding a reference sees
        /// reloaded values.
        /// </summary>
        private static AppSettings _as = new AppSettings();

        /// <summary>
        /// The platform project can pass an initializer to add its own container registrations;
        /// null means none are added.
        /// </summary>
        public App(IPlatformInitializer initializer = null) : base(initializer)
        {
        }

        protected override void OnInitialized()
        {
            // Loads the XAML-defined resources first, so the sizes AppResourcesInit writes go into
            // the loaded Resources dictionary.
            InitializeComponent();
            
            AppResourcesInit();

            //enable Logger _enableLogSubmit
            Logger._enableLogSubmit = true;
            // Log submission is switched on before the context begins, so the startup messages
            // that follow can be sent.
            Logger.BeginContext(str.Application_Initialization);

            // Settings must load before the next two calls: ApiInit's connectivity check passes
            // AS.CrewID, and DatabaseInit purges using AS.StaleDataCountOfDay.
            AppSettingsInit();
            // ApiInit and DatabaseInit start async work that is not awaited here. The steps below
            // therefore run while the connectivity check, log submit and purges may still be in
            // progress.
            ApiInit();
            DatabaseInit();
            GeoLocationServicesInit();

            //push an iOS or android specific culture from service
            ILocalize localize = DependencyService.Get<ILocalize>();
            // The platform may not register an ILocalize implementation, so the culture is pushed
            // only when one is found.
            if (localize != null)
                localize.SetLocale();


            Logger.LogInfo("Application Startup");

            //Start here
            var mainPage = new MainPage();
            // The first page is set directly inside a NavigationPage whose bar uses the shared
            // base colour with white text.
            MainPage = new NavigationPage(mainPage) {BarBackgroundColor = ApplicationGlobal._baseColor, BarTextColor = Color.White};
        }

        protected override void RegisterTypes(IContainerRegistry container)                                                               
        {
            // Each page is registered for Prism navigation under its type name; a page left out
            // here can't be reached through Prism's navigation service.
            container.RegisterForNavigation<MainPage>();
            container.RegisterForNavigation<RouteListPage>();
            container.RegisterForNavigation<SelectEligibleServicePage>();
            container.RegisterForNavigation<TimeclockPage>();
            container.RegisterForNavigation<SelectPhotoPage>();
            container.RegisterForNavigation<CrewmembersPage>();
            container.RegisterForNavigation<MaintenancePage>();
            container.RegisterForNavigation<SettingsPage>();
            container.RegisterForNavigation<StopServiceListPage>();
            container.RegisterForNavigation<TimeslipPage>();
            container.RegisterForNavigation<TimeslipListPage>();
            container.RegisterForNavigation<JrPxListPage>();
            container.RegisterForNavigation<JrIxPage>();
            container.RegisterForNavigation<JrCePage>();
            container.RegisterForNavigation<SelectMaterialPage>();
            container.RegisterForNavigation<SelectEquipmentPage>();
            container.RegisterForNavigation<JrListPage>();
            container.RegisterForNavigation<RouteStopPage>();
        }



        /// <summary>
        /// Read-only access to the shared settings. Callers change its properties, then call
        /// AppSettingsPersist to store them.
        /// </summary>
        public static AppSettings AS
        {
            get { return _as; }
        }

        /// <summary>
        /// Reads each setting from persistent storage, falling back to the given default when the
        /// key has never been written. For example, PIN becomes "new" and CrewID 0 on a first run.
        /// OverheadJobTypeID and StaleDataCountOfDay are assigned fixed values on every load and
        /// are never stored.
        /// </summary>
        private static void AppSettingsInit()
        {
            AS.PIN =Settings.GetValueOrDefault(str.PIN, "new");
            AS.API =Settings.GetValueOrDefault(str.API, AppSettings.CyrotorAPI);
            AS.AdminPIN = Settings.GetValueOrDefault("AdminPIN", "1234567GR8");
            // TimeSpan.Parse("7:30") gives 7 hours 30 minutes as the default earliest start time.
            AS.EarliestStartTime = Settings.GetValueOrDefault("EarliestStartTime", TimeSpan.Parse("7:30"));
            AS.Crewname = Settings.GetValueOrDefault(str.Crew, "");
            AS.CrewID = Settings.GetValueOrDefault(str.CrewID, 0);
            AS.AutoAdjustCrewmembers = Settings.GetValueOrDefault("AutoAdjustCrewmembers", false);
            AS.AutoNavigate2BuildRoute = Settings.GetValueOrDefault("AutoNavigate2BuildRoute", false);

            AS.TimeclockAutoSendOnLeave = Settings.GetValueOrDefault("TimeclockAutoSendOnLeave", false);
            AS.TimeclockAutoClockinWhenSingleService = Settings.GetValueOrDefault("TimeclockAutoClockinWhenSingleService", false);
            AS.EnableMultiClockInDetection = Settings.GetValueOrDefault("EnableMultiClockInDetection", true);
            AS.MultiClockInSingleWarning = Settings.GetValueOrDefault("MultiClockInSingleWarning", true);

            AS.UsingMobilization = Settings.GetValueOrDefault("UsingMobilization", true);
            AS.MaterialTrackingEnabled = Settings.GetValueOrDefault("MaterialTrackingEnabled", false);
            AS.EquipmentTrackingEnabled = Settings.GetValueOrDefault("EquipmentTrackingEnabled", false);

            AS.CanEditTimeEntries = Settings.GetValueOrDefault("CanEditTimeEntries", false);
            AS.CanAccessStatus = Settings.GetValueOrDefault("CanAccessStatus", false);
            AS.CanAccessSettings = Settings.GetValueOrDefault("CanAccessSettings", false);

            AS.TimeclockRounding15 = Settings.GetValueOrDefault("TimeclockRounding15", false);
            
            AS.OverheadJobTypeID = 99;

            AS.StaleDataCountOfDay = 4;

            
            //Logger app levels are reset...
            Logger._user = AS.Crewname;
            // The logger identity is overwritten on every call, including the reload at the end of
            // AppSettingsPersist, so log entries carry the current crew name and ID.
            Logger._userType = "Crew";
            Logger._userID = AS.CrewID;
            // The app tag and version are joined with no separator.
            Logger._app = AS.AppTag + AS.AppVersion;
        }


        /// <summary>
        /// Writes every stored setting back under the same keys AppSettingsInit reads, so a later
        /// load returns the same values. Commit then flushes the writes.
        /// </summary>
        public static void AppSettingsPersist()
        {
            Settings.AddOrUpdateValue(str.PIN, AS.PIN);
            Settings.AddOrUpdateValue(str.API, AS.API);
            Settings.AddOrUpdateValue("AdminPIN", AS.AdminPIN);
            Settings.AddOrUpdateValue("EarliestStartTime", AS.EarliestStartTime);
            Settings.AddOrUpdateValue(str.Crew, AS.Crewname);
            Settings.AddOrUpdateValue(str.CrewID, AS.CrewID);
            Settings.AddOrUpdateValue("AutoAdjustCrewmembers", AS.AutoAdjustCrewmembers);
            Settings.AddOrUpdateValue("AutoNavigate2BuildRoute", AS.AutoNavigate2BuildRoute);

            Settings.AddOrUpdateValue("TimeclockAutoSendOnLeave", AS.TimeclockAutoSendOnLeave);
            Settings.AddOrUpdateValue("TimeclockAutoClockinWhenSingleService", AS.TimeclockAutoClockinWhenSingleService);
            Settings.AddOrUpdateValue("EnableMultiClockInDetection", AS.EnableMultiClockInDetection);
            Settings.AddOrUpdateValue("MultiClockInSingleWarning", AS.MultiClockInSingleWarning);

            Settings.AddOrUpdateValue("UsingMobilization", AS.UsingMobilization);
            Settings.AddOrUpdateValue("MaterialTrackingEnabled", AS.MaterialTrackingEnabled);
            Settings.AddOrUpdateValue("EquipmentTrackingEnabled", AS.EquipmentTrackingEnabled);

            Settings.AddOrUpdateValue("CanEditTimeEntries", AS.CanEditTimeEntries);
            Settings.AddOrUpdateValue("CanAccessStatus", AS.CanAccessStatus);
            Settings.AddOrUpdateValue("CanAccessSettings", AS.CanAccessSettings);

            Settings.AddOrUpdateValue("TimeclockRounding15", AS.TimeclockRounding15);
            Settings.Commit();

            Logger.LogInfo("Settings were updated");
            // The logger still holds the crew from the previous load here, because AppSettingsInit
            // has not yet run, so this comparison detects a crew change made since then.
            if (Logger._user != _as.Crewname || Logger._userID != _as.CrewID)
            {
                Logger.LogInfo(String.Format("Crew changed from {0} ({1})  to  {2} ({3})", Logger._user, Logger._userID, _as.Crewname, _as.CrewID));
            }

            // Reloads from storage so AS reflects the committed values and the logger switches to
            // the new crew identity.
            AppSettingsInit();
        }


        /// <summary>
        /// Derives font sizes, row heights and phone button positions from the device's named Label
        /// sizes, idiom and platform. Each value is stored in Resources for XAML styles, and
        /// several are also stored in ApplicationGlobal for code.
        /// </summary>
        private void AppResourcesInit()
        {
            var display = DependencyService.Get<IDisplay>();
            double displayHeight = (display.Height / display.Ydpi);
            double displayWidth = (display.Width / display.Xdpi);
            ApplicationGlobal._displayHeightPixels = display.Height;
            ApplicationGlobal._displayWidthPixels = display.Width;
            ApplicationGlobal._displayScale = display.Scale;

            //--------------------------------------------
            //Font specifications
            //--------------------------------------------
            double avgCharWidth = 0;
            
            //default Label sizes
            var larg = Device.GetNamedSize(NamedSize.Large, typeof(Label));
            var med = Device.GetNamedSize(NamedSize.Medium, typeof(Label));
            var sml = Device.GetNamedSize(NamedSize.Small, typeof(Label));
            var mic = Device.GetNamedSize(NamedSize.Micro, typeof(Label));
            var def = Device.GetNamedSize(NamedSize.Default, typeof(Label));

            // Desktop keeps the default Label size, tablet uses the mean of Medium and Small, and
            // phone uses that mean minus one. For example, with Medium 18 and Small 14 a phone
            // gets 15 and avgCharWidth 15 × 0.51 = 7.65.
            double standardFontSizeC = def;   //app standard 'text' font size..
            if (Device.Idiom == TargetIdiom.Desktop)
            {
                standardFontSizeC = def;
                avgCharWidth = standardFontSizeC * 0.51;
            }
            else if (Device.Idiom == TargetIdiom.Tablet)
            {
                standardFontSizeC = (med + sml) / 2;
                avgCharWidth = standardFontSizeC * 0.51;
            }
            else
            {
                standardFontSizeC = ((med + sml) / 2) - 1;
                avgCharWidth = standardFontSizeC * 0.51;
                
                // Only the phone branch sets these. The first two values lie between 0 and 1 and
                // step across the width (0.25/0.5/0.75 for three buttons, 0.2 to 0.8 for four);
                // the last two are a 40 by 40 size matching the round button style below.
                ApplicationGlobal._RBPositionBottomLeft =   new Rectangle(0.25, 0.98f, 40,  40);
                ApplicationGlobal._RBPositionBottomCenter = new Rectangle(0.5, 0.98f,  40,  40);            
                ApplicationGlobal._RBPositionBottomRight =  new Rectangle(0.75, 0.98f, 40,  40);
                ApplicationGlobal._RBPositionBottomL1 =     new Rectangle(0.20f, 0.98f, 40,  40);
                ApplicationGlobal._RBPositionBottomL2 =     new Rectangle(0.40f, 0.98f, 40,  40);
                ApplicationGlobal._RBPositionBottomR1 =     new Rectangle(0.60f, 0.98f, 40,  40);
                ApplicationGlobal._RBPositionBottomR2 =     new Rectangle(0.80f, 0.98f, 40,  40);

                // The radius is half the 40-unit width and height.
                Resources["ButtonImageRoundStyleRadius"] = 20;
                Resources["ButtonImageRoundStyleWidthRequest"] = 40;
                Resources["ButtonImageRoundStyleHeightRequest"] = 40;

                double displayHeightInCharacters = display.Height / display.Scale / standardFontSizeC;
                int displayWidthInCharacters = (int)(display.Width / display.Scale / avgCharWidth);
            }

            // Every named font is a multiple of the standard size; with a standard of 15, xxlFont
            // is 27, largeFont 21 and microFont 10.5.
            Resources["xxlFont"] = standardFontSizeC * 1.8;
            Resources["xlFont"] = standardFontSizeC * 1.6;
            Resources["largeFont"] = standardFontSizeC * 1.4;
            ApplicationGlobal._largeFontSize = standardFontSizeC * 1.4;
            Resources["enhancedFont"] = standardFontSizeC * 1.2;
            ApplicationGlobal._enhancedFontSize = standardFontSizeC * 1.2;
            Resources["standardFont"] = standardFontSizeC;
            ApplicationGlobal._standardFontSize = standardFontSizeC;
            Resources["smallFont"] = standardFontSizeC * 0.8;
            Resources["microFont"] = standardFontSizeC * 0.7;
            //--------------------------------------------
            //End - fonts
            //--------------------------------------------


            //--------------------------------------------
            //Cell Heights
            //--------------------------------------------
            double cellHeight=standardFontSizeC;            //======  app standard =================
            // iOS and Android rows are 1.2 times the standard font size; every other platform gets
            // 1.3.
            switch (Device.RuntimePlatform)
            {
                    case Device.iOS:
                        cellHeight = standardFontSizeC * 1.2;
                        break;
                    case Device.Android:
                        cellHeight = standardFontSizeC * 1.2;
                        break;
                    default:
                        cellHeight = standardFontSizeC * 1.3;
                        break;
            }
            ApplicationGlobal._charHeight = cellHeight;
            ApplicationGlobal._charWidth = avgCharWidth;

            // Each frame height is the line count times the row height plus one extra row, using
            // factors 4.1, 5.1 and 6.1 from four lines up. With a row height of 18, oneLine is 36,
            // twoLine 54 and fourLine 91.8.
            Resources["oneLineFrameHeight"] = cellHeight + cellHeight;
            Resources["twoLineFrameHeight"] = 2 * cellHeight + cellHeight;
            Resources["threeLineFrameHeight"] = 3 * cellHeight + cellHeight;
            Resources["fourLineFrameHeight"] = 4.1 * cellHeight + cellHeight;
            Resources["fiveLineFrameHeight"] = 5.1 * cellHeight + cellHeight;
            Resources["sixLineFrameHeight"] = 6.1 * cellHeight + cellHeight;
            //--------------------------------------------
            //Cell Heights
            //--------------------------------------------

            Resources["inputVerticalSeperation"] = 0.6 * cellHeight;
            ApplicationGlobal._inputVerticalSeperation = 0.6 * cellHeight;
            
            
        }
        
        /// <summary>
        /// The REST prefix is read with the same key and default as AS.API, so both hold the same
        /// address at startup.
        /// </summary>
        private void ApiInit()
        {
            //Handled on a global (static) basis..
            RestService.RoutePrefix = Settings.GetValueOrDefault(str.API, AppSettings.CyrotorAPI);
            RestService.RestServiceTimeout = 30;

            //Resource items for 'ConCheck' object
            ConCheck.MSG_CHECKING_NET = AppResources.MSG_CHECKING_NET;
            ConCheck.MSG_BAD_SERVER_ADDRESS = AppResources.MSG_BAD_SERVER_ADDRESS;
            ConCheck.MSG_NOT_CONNECTED = AppResources.MSG_NOT_CONNECTED;
            ConCheck.MSG_NET_CHECK_OK = AppResources.MSG_NET_CHECK_OK;
            ConCheck.MSG_NET_CHECK_TIMED_OUT = AppResources.MSG_NET_CHECK_TIMED_OUT;

            // The ConCheck messages above are assigned first, so the check reports with the app's
            // resource text.
            PerformConCheck();
        }

        private async void PerformConCheck()
        {
            // The log submit starts only after the connectivity check finishes.
            await ConCheck.DoFullConnectivityCheckAsync(AS.CrewID);
            await Logger.DoLogSubmit();
        }

        
        private async void DatabaseInit()
        {
            // The file name must be set before GetDb opens the database.
            DbService._dbFilename = "MELREVIO.db3";

            // dbInitStatus becomes 1 and is stored only when every CreateTable call succeeds. On
            // any exception the error is logged and the stored value is left unchanged.
            int dbInitStatus = Settings.GetValueOrDefault(str.Db, 0);
            try
            {
                using (var db = DbService.GetDb())
                {
                    db.CreateTable<RouteStop>();
                    db.CreateTable<StopService>();
                    db.CreateTable<Jr>();
                    db.CreateTable<JrPx>();
                    db.CreateTable<JrIx>();
                    db.CreateTable<JrCe>();

                    db.CreateTable<OnClock>();
                    db.CreateTable<EligibleService>();
                    db.CreateTable<Crewmember>();
                    db.CreateTable<Employee>();
                    
                    db.CreateTable<Material>();
                    db.CreateTable<Equipment>();

                    db.CreateTable<JrTimeslip>();
                    db.CreateTable<Crew>();
                }

                dbInitStatus = 1;
                Settings.AddOrUpdateValue(str.Db, dbInitStatus, true);
            }
            catch(Exception ex) {Logger.LogError(ex);
            }

            // Both purges run whether or not table creation succeeded, each given
            // AS.StaleDataCountOfDay.
            await JrRepository.PurgeExpiredJrAsync(AS.StaleDataCountOfDay);
            await RouteStopRepository.PurgeExpiredStopsAsync(AS.StaleDataCountOfDay);
        }
        
        
        private void GeoLocationServicesInit()
        {
            // Started during initialization; OnSleep pauses it and OnResume resumes it.
            GeoService.Initialize();
        }


        protected override void OnStart()
        {
            // Handle when your app starts
        }

        /// <summary>
        /// When the app goes to the background, location updates pause and pending log entries,
        /// including the dismissal message, are submitted.
        /// </summary>
        protected override async void OnSleep()
        {
            GeoService.Pause();
            Logger.LogInfo("App Dismissed");
            await Logger.SubmitLogEnties();
        }

        protected override void OnResume()
        {
            GeoService.Resume();
            // Handle when your app resumes
        }
    }
}
