/*
 * Drives the main page's PIN login and menu. DoLogin checks the entered PIN against App.AS's admin
 * PIN and user PIN. An admin match also grants edit, status and settings rights on App.AS. During
 * initial setup, the PIN is passed to the settings page instead. Once logged in,
 * InitializeApplication builds the menu and, unless it already succeeded today, loads today's
 * route stops and runs a crew adjustment for the first stop's work order. Menu taps navigate by
 * each item's NavigationKey, and are held back before the earliest start time unless the target is
 * the crew page or the login was admin.
 */
using MELREVIO.Models;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;
using Cyrotor.Interfaces;
using Cyrotor.Services;
using Cyrotor.ViewModels;
using System;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace MELREVIO.ViewModels
{
    public class MainPageViewModel : ViewModelBase
    {
        public ObservableCollection<MenuItem> AppMenuItems
        {
            get { return _appMenuItems; }
            set { SetProperty(ref _appMenuItems, value); }
        }
        /// <summary>
        /// AddMenuItems replaces this whole collection rather than editing it in place, so bindings
        /// see a single property change.
        /// </summary>
        private ObservableCollection<MenuItem> _appMenuItems = new ObservableCollection<MenuItem>();

        public string Title
        {
            get { return _title; }
            set { SetProperty(ref _title, value); }
        }
        /// <summary>
        /// The constructor overwrites this default with App.AS.AppTitle.
        /// </summary>
        private string _title = "Job Time Tracking   v2.0";

        public bool IsloggedIn
        {
            get { return _isloggedIn; }
            set { SetProperty(ref _isloggedIn, value); }
        }
        private bool _isloggedIn = false;

        public bool LoginRequired
        {
            get { return _loginRequired; }
            set { SetProperty(ref _loginRequired, value); }
        }
        /// <summary>
        /// Starts true and is cleared together with IsloggedIn on a successful login.
        /// </summary>
        private bool _loginRequired = true;

        public string PIN
        {
            get { return _pin; }
            set { SetProperty(ref _pin, value); }
        }
        private string _pin = "";

        public string Continue
        {
            get { return _continue; }
            set { SetProperty(ref _continue, value); }
        }
        /// <summary>
        /// A fixed glyph character is placed ahead of the localized CONTINUE text.
        /// </summary>
        private string _continue = "\uF00C " + Resx.AppResources.CONTINUE;

        public bool InitialSetup
        {
            get { return _InitialSetup; }
            set { SetProperty(ref _InitialSetup, value); }
        }
        /// <summary>
        /// This is true only while App.AS.PIN holds the literal "new". It is cleared once the first
        /// PIN has been handed to SettingsPage.
        /// </summary>
        private bool _InitialSetup = false;

        public bool InitialSetupStep2
        {
            get { return _InitialSetupStep2; }
            set { SetProperty(ref _InitialSetupStep2, value); }
        }
        private bool _InitialSetupStep2 = false;

        public string StartTimeMsg
        {
            get { return _StartTimeMsg; }
            set { SetProperty(ref _StartTimeMsg, value); }
        }
        private string _StartTimeMsg = "";

        public string AppVersion
        {
            get { return _AppVersion; }
            set { SetProperty(ref _AppVersion, value); }
        }
        private string _AppVersion = "";

        /// <summary>
        /// Only an admin PIN match sets this, and it lets MenuItemSelected skip the
        /// earliest-start-time gate.
        /// </summary>
        private bool LoginAsAdmin = false;

        public MainPageViewModel(INavigationService navigationService, IPageDialogService pageDialogService)
        {
            _navigationService = navigationService;
            _pageDialogService = pageDialogService;

            InitialSetup = App.AS.PIN == "new";

            LoginCommand = new DelegateCommand(DoLogin);
            // The lambda forwards the typed MenuItem to MenuItemSelected, which takes object and
            // casts it back.
            MenuItemSelectedCommand = new DelegateCommand<MenuItem>((mi) => MenuItemSelected(mi));

            //Set Title
            Title = App.AS.AppTitle;

            AppVersion = App.AS.AppTitle + "  " + App.AS.AppVersion;

            InitialSetupStep2 = App.AS.AppInitialSetupStep2;
        }

        /// <summary>
        /// Builds a new list with the route, crew and submit items every time, plus maintenance and
        /// settings when App.AS grants those rights or initial setup is pending. It is only called
        /// from InitializeApplication, so the menu stays empty until login.
        /// </summary>
        private void AddMenuItems()
        {
            ObservableCollection<MenuItem> menuItems = new ObservableCollection<MenuItem>();

            menuItems.Add(new MenuItem { Title = str.Route, FontImage = "\uF041", Details = str.TodaysStops, NavigationKey = "RouteListPage" });
            menuItems.Add(new MenuItem { Title = str.Crew, FontImage = "\uF0C0", Details = str.CrewMemberAndStatus, NavigationKey = "CrewmembersPage" });
            menuItems.Add(new MenuItem { Title = str.Submit, FontImage = "\uF0EE", Details = str.TimesheetsAndJobReporting, NavigationKey = "JrListPage" });

            if (App.AS.CanAccessStatus || InitialSetup)
            {
                menuItems.Add(new MenuItem { Title = Resx.AppResources.System_Maintenance, FontImage = "\uF0ED", Details = Resx.AppResources.Refresh_System_Information, NavigationKey = "MaintenancePage" });
            }

            if (App.AS.CanAccessSettings || InitialSetup)
            {
                menuItems.Add(new MenuItem { Title = Resx.AppResources.Settings, FontImage = "\uF013", Details = Resx.AppResources.Settings_Details, NavigationKey = "SettingsPage" });
            }

            AppMenuItems = menuItems;
        }

        public DelegateCommand LoginCommand { get; set; }

        /// <summary>
        /// An empty PIN does nothing. The admin PIN is tested first, so it wins even during initial
        /// setup. Otherwise, initial setup diverts to SettingsPage before any comparison, and only
        /// then is the user PIN matched. A wrong PIN only clears InitialSetupStep2.
        /// </summary>
        private async void DoLogin()
        {
            if (string.IsNullOrEmpty(this.PIN)) { return; }

            if (!string.IsNullOrEmpty(App.AS.AdminPIN) && (this.PIN == App.AS.AdminPIN))
            {
                //Login As Admin - full rights
                this.LoginAsAdmin = true;
                this.IsloggedIn = true;
                this.LoginRequired = false;
                this.InitialSetupStep2 = false;
                // These rights are written to the shared App.AS, so AddMenuItems then includes the
                // maintenance and settings entries.
                App.AS.CanEditTimeEntries = true;
                App.AS.CanAccessStatus = true;
                App.AS.CanAccessSettings = true; //   - both status and settings
            }
            else
            {
                //if we are doing the initial setup with a new pin,
                //then send the user to the settings page
                if (InitialSetup)
                {
                    IsBusy = true;
                    NavigationParameters _params = new NavigationParameters();
                    // The entered PIN travels to SettingsPage as a navigation parameter named
                    // "PIN".
                    _params.Add("PIN", this.PIN);
                    IsBusy = false;
                    await _navigationService.NavigateAsync("SettingsPage", _params);
                    // Clearing InitialSetup after navigating sends the next login through the
                    // normal PIN comparison.
                    PIN = "";
                    InitialSetup = false;
                    return;
                }

                InitialSetupStep2 = false;
                if (this.PIN == App.AS.PIN)
                {
                    this.IsloggedIn = true;
                    this.LoginRequired = false;
                }
            }

            //Now InitializeApplication
            if (IsloggedIn)
            {
                // Reached after either an admin login or a user PIN match.
                await InitializeApplication();
            }

        }

        /// <summary>
        /// Builds the menu first. If auto adjustment is on, it then does the daily crew check
        /// inside a "MainPage" logging context, so a failure can be shown as that context's
        /// formatted messages.
        /// </summary>
        private async Task InitializeApplication()
        {
            AddMenuItems();

            if (App.AS.AutoAdjustCrewmembers)
            {
                IsBusy = true;
                Logger.BeginContext("MainPage");
                try
                {
                    bool shouldCheck = false;

                    //Check for CrewCheck Setting (potentially not there)
                    DateTime _lastCrewCheck = Settings.GetDateValue("CrewCheck");
                    // MinValue is treated as never checked. Example: a last check yesterday at
                    // 17:00 has an earlier date than today, so the check runs; a check at 06:00
                    // today does not trigger it.
                    if (( _lastCrewCheck == DateTime.MinValue) || (_lastCrewCheck.Date < DateTime.Now.Date))
                    {
                        //this hasn't been done today yet..
                        shouldCheck = true;
                    }

                    if (shouldCheck)
                    {
                        //Make sure GlobalRSL is loaded..
                        await RouteStopRepository.GetStopsByWorkDateAsync(DateTime.Now);

                        int WoID = 0;
                        // With no stops loaded for today, WoID stays 0 and that 0 is still passed
                        // to the adjustment.
                        if (GlobalRSL.Instance.RouteStopList.Count > 0) { WoID = GlobalRSL.Instance.RouteStopList[0].WoID; }
                        await CrewRepository.PerformCrewmemberAdjustmentAsync(WoID);

                        // The timestamp is saved only after the adjustment completes, so a thrown
                        // exception keeps the old date and the check repeats on the next login.
                        Settings.AddOrUpdateValue<DateTime>("CrewCheck", DateTime.Now);
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogError(ex);
                    await _pageDialogService.DisplayAlertAsync(str.Probems_were_encountered, Logger.FormatContextMessages("MainPage"), str.Close);
                }
                // Placed after the catch so the context ends whether or not the check failed.
                Logger.EndContext("MainPage");
                IsBusy = false;
            }  //end of AutoAdjustCrewmembers block
        }

        //Menu Item Tapped
        public DelegateCommand<MenuItem> MenuItemSelectedCommand { get; set; }

        private async void MenuItemSelected(object parm)
        {
            IsBusy = true;
            // The cast is unchecked, so the command parameter has to be a MenuItem.
            MenuItem mi = (MenuItem)parm;

            //Make sure it is time to do Navigation.  Earliest Time is only checked for non-CrewMembers, non-Admin 
            if ((mi.NavigationKey != "CrewmembersPage") && (!this.LoginAsAdmin))
            {
                DateTime _now = DateTime.Now;
                // Example: with EarliestStartTime 07:00 and a tap at 06:30, the time of day is
                // earlier, so navigation is refused and the message shows the threshold.
                if (_now.TimeOfDay < App.AS.EarliestStartTime)
                {
                    string _msg = "???";
                    try
                    {
                        _now = DateTime.Today; //sets time to 00:00:00
                        // Adding the TimeSpan to midnight turns it into a clock time for 12-hour
                        // formatting with an AM/PM designator. If this throws, the exception text
                        // is shown in place of the time.
                        _msg = _now.Add(App.AS.EarliestStartTime).ToString("hh:mm tt");
                    }
                    catch(Exception ex)
                    {
                        _msg = ex.Message;
                    }
                    StartTimeMsg = "Earliest Start Time has not yet been reached - " + _msg;

                    IsBusy = false;
                    return;
                }
                // Clears any earlier warning once the gate is passed.
                StartTimeMsg = "";
            }

            await _navigationService.NavigateAsync(mi.NavigationKey);
            IsBusy = false;
        }

        //IViewAppearing
        public override void ViewIsAppearing(string page = "")
        {
            //We want to display a message box with all pertinant errors
            if (Logger.AnyErrorsInContext(str.Application_Initialization))
            {
                string msg = Logger.FormatContextMessages(str.Application_Initialization);
                // The alert waits two seconds and is marshalled onto the main thread. Returning
                // false stops the timer after that single run.
                Device.StartTimer(TimeSpan.FromSeconds(2), () =>
                {
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        if (msg.Length > 0) { await _pageDialogService.DisplayAlertAsync(str.Probems_were_encountered, msg, str.Close); }
                    });

                    return false;
                });

            }
            // Ended on every appearance, after any messages have already been copied into msg.
            Logger.EndContext(str.Application_Initialization);
        }
    }
}
