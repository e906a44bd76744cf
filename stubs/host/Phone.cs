// Stand-in for the phone's platform: starts the app on a UI thread, shows its top page as text and takes taps and typing.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using Cyrotor.Services;
using SQLite;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace MELREVIO.Host
{
    /// <summary>
    /// The phone: Xamarin.Forms platform, the platform head's services, and a text screen. One
    /// runs at a time (Xamarin.Forms keeps static state); Dispose it before starting another.
    /// </summary>
    public sealed class Phone : IDisposable
    {
        static Phone _running;
        static bool _logging;

        readonly string _dataDir;
        readonly List<Exception> _errors = new List<Exception>();
        readonly List<string> _notices = new List<string>();
        readonly List<object> _dialogs = new List<object>();
        readonly List<Page> _shown = new List<Page>();
        UiThread _ui;
        TextScreen _last;

        /// <summary>How long nothing must happen for the phone to count as idle.</summary>
        public TimeSpan Quiet = TimeSpan.FromMilliseconds(150);
        /// <summary>The longest a command waits for the phone to become idle.</summary>
        public TimeSpan IdleCap = TimeSpan.FromSeconds(20);

        Phone(string dataDir)
        {
            _dataDir = Path.GetFullPath(dataDir);
        }

        public Application App { get; private set; }

        /// <summary>Exceptions thrown by the app's code on the UI thread (a crash on a phone).</summary>
        public IReadOnlyList<Exception> Errors
        {
            get { lock (_errors) return _errors.ToList(); }
        }

        /// <summary>The page the user sees: the top modal page, else the main page, down to the current page of its containers.</summary>
        public Page TopPage => _ui.Invoke(() => Leaf(Root()));

        /// <summary>
        /// Starts the platform in dataDir (SQLite files and the properties store), stores the
        /// KEY=VALUE settings, creates the App on the UI thread and runs until idle.
        /// </summary>
        public static Phone Start(string dataDir, params string[] keyValueSettings)
        {
            if (_running != null)
                throw new InvalidOperationException("A phone is running already: dispose it first.");
            var settings = keyValueSettings.Select(ParseSetting).ToList();
            var phone = new Phone(dataDir);
            _running = phone;
            try
            {
                phone.Boot(settings);
            }
            catch
            {
                phone.Dispose();
                throw;
            }
            return phone;
        }

        static KeyValuePair<string, string> ParseSetting(string keyValue)
        {
            int eq = keyValue.IndexOf('=');
            if (eq <= 0)
                throw new ArgumentException("Not a KEY=VALUE setting: " + keyValue);
            return new KeyValuePair<string, string>(keyValue.Substring(0, eq), keyValue.Substring(eq + 1));
        }

        void Boot(List<KeyValuePair<string, string>> settings)
        {
            int poolBaseline = PoolBusy();
            Directory.CreateDirectory(_dataDir);
            var store = new PropertiesStore(_dataDir);
            store.Store(settings);
            HttpWatch.Start();
            CultureInfo.DefaultThreadCurrentCulture = HostLocalize.PhoneCulture;
            CultureInfo.DefaultThreadCurrentUICulture = HostLocalize.PhoneCulture;
            if (!_logging)
            {
                _logging = true;
                Log.Listeners.Add(new DelegateLogListener((category, message) => Console.Error.WriteLine("[" + category + "] " + message)));
            }
            _ui = new UiThread(HostLocalize.PhoneCulture) { AfterWork = SyncPages, Unhandled = Crash };
            _ui.Invoke(() =>
            {
                Device.PlatformServices = new PlatformServices(_ui, _dataDir, Notice);
                Device.Info = new HostDeviceInfo();
                Device.SetIdiom(TargetIdiom.Phone);
                Device.SetFlags(new List<string>());
                Ticker.SetDefault(null);
                DependencyService.RegisterSingleton<ISystemResourcesProvider>(new SystemResources());
                DependencyService.RegisterSingleton<IDeserializer>(store);
                DependencyService.RegisterSingleton<ISQLite>(new HostSQLite(_dataDir));
                DependencyService.RegisterSingleton<IDisplay>(new HostDisplay());
                DependencyService.RegisterSingleton<ILocalize>(new HostLocalize());
                MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (page, alert) => OnUi(() => _dialogs.Add(alert)));
                MessagingCenter.Subscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName, (page, sheet) => OnUi(() => _dialogs.Add(sheet)));
                App = new global::MELREVIO.App();
                SyncPages();
                _ui.Post(App.SendStart);
                return 0;
            });
            WaitIdle(poolBaseline);
        }

        /// <summary>The user leaves the app: the phone sends it to sleep (App.OnSleep) and runs until idle.</summary>
        public void Sleep()
        {
            int poolBaseline = PoolBusy();
            _ui.Invoke(() => { App.SendSleep(); return 0; });
            WaitIdle(poolBaseline);
        }

        /// <summary>The screen's lines: the page title, then one numbered line per visible element.</summary>
        public IReadOnlyList<string> Screen()
        {
            return _ui.Invoke(() =>
            {
                var root = Root();
                var trailer = new List<string>();
                foreach (var dialog in _dialogs.Take(1))
                    trailer.Add(DialogLine(dialog));
                lock (_notices)
                {
                    trailer.AddRange(_notices.Select(n => "! " + n));
                    _notices.Clear();
                }
                _last = TextScreen.Render(Leaf(root), root != null && root != App.MainPage, trailer);
                return _last.Lines;
            });
        }

        /// <summary>The number of the first screen line that contains text (0 when none).</summary>
        public int Find(string text)
        {
            var lines = _last == null ? Screen() : _last.Lines;
            foreach (var line in lines)
            {
                var head = line.TrimStart().Split(' ')[0];
                if (line.Contains(text) && int.TryParse(head, out int number))
                    return number;
            }
            return 0;
        }

        /// <summary>
        /// Runs one command on the UI thread (tap N, type N TEXT, pick N I, row N I, back,
        /// alert accept|cancel|I), waits until idle and returns the screen.
        /// </summary>
        public string Do(string command)
        {
            if (_last == null)
                Screen();
            int poolBaseline = PoolBusy();
            string message;
            try
            {
                message = _ui.Invoke(() => Execute(command.Trim()));
            }
            catch (Exception ex) when (!(ex is ObjectDisposedException))
            {
                Crash(ex);
                message = null;
            }
            WaitIdle(poolBaseline);
            var lines = Screen();
            return (message == null ? "" : message + "\n") + string.Join("\n", lines);
        }

        string Execute(string command)
        {
            string[] words = command.Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
                return null;
            switch (words[0])
            {
                case "back":
                    return Back();
                case "alert":
                    return words.Length == 2 ? Answer(words[1]) : "? alert accept|cancel|I";
            }
            if (words.Length < 2 || !int.TryParse(words[1], out int n))
                return "? commands: tap N, type N TEXT, pick N I, row N I, back, alert accept|cancel, quit";
            if (_dialogs.Count > 0)
                return "? an alert is open: alert accept|cancel";
            if (!_last.Elements.TryGetValue(n, out Element element))
                return "? no element " + n;
            if (!TextScreen.Enabled(element))
                return "? element " + n + " is disabled";
            switch (words[0])
            {
                case "tap":
                    return Tap(element);
                case "type":
                    return Type(element, words.Length > 2 ? words[2] : "");
                case "pick":
                    if (!(element is Picker picker))
                        return "? element " + n + " is not a picker";
                    if (words.Length < 3 || !int.TryParse(words[2], out int index) || index < -1 || index >= picker.Items.Count)
                        return "? pick N I, with I from 0 to " + (picker.Items.Count - 1);
                    ((IElementController)picker).SetValueFromRenderer(Picker.SelectedIndexProperty, index);
                    return null;
                case "row":
                    if (!_last.Rows.TryGetValue(n, out List<ListRow> rows))
                        return "? element " + n + " is not a list";
                    if (words.Length < 3 || !int.TryParse(words[2], out int r) || r < 0 || r >= rows.Count)
                        return "? row N I, with I from 0 to " + (rows.Count - 1);
                    ((ListView)element).NotifyRowTapped(rows[r].Group, rows[r].Index, rows[r].Cell);
                    return null;
            }
            return "? unknown command " + words[0];
        }

        static string Tap(Element element)
        {
            switch (element)
            {
                case Button button:
                    ((IButtonController)button).SendClicked();
                    return null;
                case Switch toggle:
                    ((IElementController)toggle).SetValueFromRenderer(Switch.IsToggledProperty, !toggle.IsToggled);
                    return null;
                case CheckBox check:
                    ((IElementController)check).SetValueFromRenderer(CheckBox.IsCheckedProperty, !check.IsChecked);
                    return null;
                case ListView _:
                    return "? tap a row of a list with: row N I";
                case View view when TextScreen.IsTappable(view):
                    TextScreen.Tap(view);
                    return null;
            }
            return "? element cannot be tapped (type or pick it)";
        }

        static string Type(Element element, string text)
        {
            switch (element)
            {
                case Entry entry:
                    ((IElementController)entry).SetValueFromRenderer(Entry.TextProperty, text);
                    ((IEntryController)entry).SendCompleted();
                    return null;
                case Editor editor:
                    ((IElementController)editor).SetValueFromRenderer(Editor.TextProperty, text);
                    return null;
                case SearchBar search:
                    ((IElementController)search).SetValueFromRenderer(SearchBar.TextProperty, text);
                    ((ISearchBarController)search).OnSearchButtonPressed();
                    return null;
                case TimePicker time:
                    if (!TimeSpan.TryParse(text, CultureInfo.InvariantCulture, out TimeSpan t))
                        return "? type N HH:MM";
                    ((IElementController)time).SetValueFromRenderer(TimePicker.TimeProperty, t);
                    return null;
                case DatePicker date:
                    if (!DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime d))
                        return "? type N YYYY-MM-DD";
                    ((IElementController)date).SetValueFromRenderer(DatePicker.DateProperty, d.Date);
                    return null;
            }
            return "? element cannot take text";
        }

        /// <summary>The phone's back button: an open alert is cancelled, else the top page handles it.</summary>
        string Back()
        {
            if (_dialogs.Count > 0)
                return Answer("cancel");
            var root = Root();
            if (root == null || root.SendBackButtonPressed())
                return null;
            var modals = App.MainPage.Navigation.ModalStack;
            if (modals.Count > 0)
            {
                App.MainPage.Navigation.PopModalAsync();
                return null;
            }
            if (App.MainPage is NavigationPage nav && nav.Navigation.NavigationStack.Count > 1)
            {
                nav.PopAsync();
                return null;
            }
            return "? nothing to go back to (a phone would leave the app)";
        }

        string Answer(string answer)
        {
            if (_dialogs.Count == 0)
                return "? no alert is open";
            var dialog = _dialogs[0];
            if (dialog is AlertArguments alert)
            {
                if (answer != "accept" && answer != "cancel")
                    return "? alert accept|cancel";
                if (answer == "accept" && alert.Accept == null)
                    return "? this alert has only: cancel";
                _dialogs.RemoveAt(0);
                alert.SetResult(answer == "accept");
                return null;
            }
            var sheet = (ActionSheetArguments)dialog;
            var buttons = sheet.Buttons?.ToList() ?? new List<string>();
            string result;
            if (answer == "cancel")
                result = sheet.Cancel;
            else if (int.TryParse(answer, out int i) && i >= 0 && i < buttons.Count)
                result = buttons[i];
            else
                return "? alert cancel, or alert I with I from 0 to " + (buttons.Count - 1);
            _dialogs.RemoveAt(0);
            sheet.SetResult(result);
            return null;
        }

        static string DialogLine(object dialog)
        {
            if (dialog is AlertArguments alert)
                return "ALERT " + TextScreen.OneLine(alert.Title) + ": " + TextScreen.OneLine(alert.Message)
                    + (alert.Accept != null ? "  [accept: " + alert.Accept + "]" : "") + "  [cancel: " + alert.Cancel + "]";
            var sheet = (ActionSheetArguments)dialog;
            var buttons = sheet.Buttons?.ToList() ?? new List<string>();
            return "ACTION SHEET " + TextScreen.OneLine(sheet.Title) + ": " + string.Join(", ", buttons.Select((b, i) => i + " " + b))
                + (sheet.Cancel != null ? "  [cancel: " + sheet.Cancel + "]" : "");
        }

        Page Root()
        {
            if (App?.MainPage == null)
                return null;
            return App.MainPage.Navigation.ModalStack.LastOrDefault() ?? App.MainPage;
        }

        static Page Leaf(Page page)
        {
            while (page is IPageContainer<Page> container && container.CurrentPage != null)
                page = container.CurrentPage;
            return page;
        }

        /// <summary>
        /// The renderer's part after every piece of UI work: pages that came on screen get the
        /// platform and Appearing, pages that left it get Disappearing.
        /// </summary>
        void SyncPages()
        {
            var now = new List<Page>();
            for (var page = Root(); page != null; page = (page as IPageContainer<Page>)?.CurrentPage)
                now.Add(page);
            foreach (var page in _shown.AsEnumerable().Reverse().Where(p => !now.Contains(p)).ToList())
                page.SendDisappearing();
            foreach (var page in now)
                page.IsPlatformEnabled = true;
            foreach (var page in now.Where(p => !_shown.Contains(p)))
                page.SendAppearing();
            _shown.Clear();
            _shown.AddRange(now);
        }

        void OnUi(Action action)
        {
            if (_ui.IsUiThread)
                action();
            else
                _ui.Post(action);
        }

        void Notice(string text)
        {
            lock (_notices)
                _notices.Add(text);
        }

        void Crash(Exception ex)
        {
            lock (_errors)
                _errors.Add(ex);
            Notice("exception: " + ex.GetType().Name + ": " + ex.Message);
            Console.Error.WriteLine("Unhandled exception on the UI thread: " + ex);
        }

        /// <summary>
        /// Waits until the UI thread is idle and nothing runs outside it either: no HTTP request in
        /// flight, no more thread-pool work (database calls) than before the command.
        /// </summary>
        void WaitIdle(int poolBaseline)
        {
            _ui.WaitIdle(Quiet, IdleCap, () => HttpWatch.InFlight > 0 || ThreadPool.PendingWorkItemCount > 0 || PoolBusy() > poolBaseline);
        }

        static int PoolBusy()
        {
            ThreadPool.GetMaxThreads(out int max, out int _);
            ThreadPool.GetAvailableThreads(out int available, out int _);
            return max - available - (Thread.CurrentThread.IsThreadPoolThread ? 1 : 0);
        }

        public void Dispose()
        {
            if (_running == this)
                _running = null;
            if (_ui == null)
                return;
            MessagingCenter.Unsubscribe<Page, AlertArguments>(this, Page.AlertSignalName);
            MessagingCenter.Unsubscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName);
            _ui.Dispose();
            _ui = null;
            if (App != null && Application.Current == App)
                Application.Current = null;
            SQLiteAsyncConnection.ResetPool();
        }
    }
}
