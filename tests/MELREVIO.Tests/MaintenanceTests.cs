/*
 * Exercises the System Maintenance page: the connectivity check, each refresh of crew data from
 * the server, the lists of stored stops and timesheets, and the clears that purge old data. Server
 * data is read through t.Store, and local data through SQL on the phone's database. Refresh work
 * runs in the background, so tests poll the screen with Until instead of reading it once. Tests
 * without the server seed stops, services, job reports and timesheets straight into the tables.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CisStub;
using Microsoft.Extensions.DependencyInjection;
using SQLite;
using Xunit;

namespace MELREVIO.Tests
{
    public class MaintenanceTests
    {
        static TestPhone OpenMaintenance(bool withServer, params string[] settings)
        {
            // The server can be left out for tests that only read seeded data.
            var t = new TestPhone(withServer, new[] { "CrewID=11", "EarliestStartTime=00:00" }.Concat(settings).ToArray());
            t.LoginAsAdmin();
            t.Row("| System Maintenance |");
            Assert.Equal("MaintenancePage", t.PageName);
            return t;
        }

        /// <summary>
        /// The screen once it holds text (or without "(busy)" when text is null): on a loaded
        /// machine the phone stand-in can report idle between a refresh's steps.
        /// </summary>
        static string Until(TestPhone t, string text)
        {
            string screen = t.Screen;
            // Polls every 100 ms for at most 100 tries, about 10 s, then returns the last screen
            // either way, so the caller's assertion is what fails.
            for (int i = 0; i < 100 && (text == null ? screen.Contains("(busy)") : !screen.Contains(text)); i++)
            {
                Thread.Sleep(100);
                screen = t.Screen;
            }
            return screen;
        }

        static int[] Ids(TestPhone t, string sql)
        {
            using var db = t.Db();
            // Sorted so the result compares with the server's IDs regardless of table order.
            return db.QueryScalars<int>(sql).OrderBy(i => i).ToArray();
        }

        static int[] ServerIds(TestPhone t, string key, string idField) =>
            t.Store.CrewList(11, key, false)
                .Select(n => (int)n[idField]).OrderBy(i => i).ToArray();

        /// <summary>Taps a refresh, expects its completed alert and closes it.</summary>
        static void Refresh(TestPhone t, string button)
        {
            t.Tap(button);
            string screen = Until(t, "ALERT");
            // The alert title repeats the button text, so each refresh checks its own alert.
            Assert.Contains("ALERT " + button + ": Completed", screen);
            // The page stays busy until the refresh has ended.
            Assert.EndsWith("(disabled)", screen.Split('\n').First(l => l.Contains("[") && l.Contains(button)));
            t.Do("alert cancel");
        }

        /// <summary>A stop of crew 11 worked daysAgo days ago, with one service and its job report.</summary>
        static void SeedStop(SQLiteConnection db, int stopID, int daysAgo, string task)
        {
            // WorkDate is stored as the ticks of local midnight daysAgo days back, and StopNo,
            // ServiceFor and the description reuse stopID, so stop 2 is named Site 2.
            db.Execute("INSERT INTO RouteStop (StopID, WorkDate, CrewID, StopNo, ServiceFor, StopDescription, Status) VALUES (?, ?, 11, ?, ?, ?, 'Completed')",
                stopID, DateTime.Today.AddDays(-daysAgo).Ticks, stopID, "Site " + stopID, "Site " + stopID);
            // StopServiceID equals stopID, giving each stop exactly one service.
            db.Execute("INSERT INTO StopService (StopServiceID, StopID, Task, StopServiceDescription, Status) VALUES (?, ?, ?, ?, 'Completed')",
                stopID, stopID, task, task + " service");
            // LeaveFor is now minus daysAgo and keeps the time of day, unlike the stop's midnight
            // date.
            db.Execute("INSERT INTO Jr (StopID, CrewID, LeaveFor) VALUES (?, 11, ?)", stopID, DateTime.Now.AddDays(-daysAgo).Ticks);
        }

        /// <summary>
        /// StopServiceID is set to stopID here too, so each timesheet attaches to the stop's single
        /// seeded service.
        /// </summary>
        static void SeedTimesheet(SQLiteConnection db, int stopID, string employeeID, string name, double hours) =>
            db.Execute("INSERT INTO JrPx (StopServiceID, StopID, CrewID, EmployeeID, Name, HoursWorked) VALUES (?, ?, 11, ?, ?, ?)",
                stopID, stopID, employeeID, name, hours);

        [Fact]
        public void ConnectivityCheckAndEachRefreshStoreTheServersData()
        {
            using var t = OpenMaintenance(true);
            t.Tap("Check connectivity");
            Assert.Contains("Network check OK", Until(t, "ALERT"));
            t.Do("alert cancel");

            Refresh(t, "Refresh Standard Crew Members");
            Refresh(t, "Refresh Crew Eligible Employees");
            Refresh(t, "Refresh Crew Eligible Materials");
            Refresh(t, "Refresh Today's Route Stops");
            Refresh(t, "Refresh Eligible Stops and Services");

            var store = t.Store;
            // Each local table must hold exactly the server's IDs for crew 11's members,
            // employees, materials, today's scheduled services and eligible services.
            Assert.Equal(store.Crewmembers(11, 0).Select(n => (int)n["CrewMemberPxID"]).OrderBy(i => i), Ids(t, "SELECT CrewMemberPxID FROM Crewmember"));
            Assert.Equal(ServerIds(t, "Employees", "EmployeePxID"), Ids(t, "SELECT EmployeePxID FROM Employee"));
            Assert.Equal(ServerIds(t, "Materials", "CatalogItemID"), Ids(t, "SELECT CatalogItemID FROM Material"));
            Assert.Equal(store.ScheduledServices(11, DateTime.Today).Select(n => (int)n["BudgetID"]).OrderBy(i => i), Ids(t, "SELECT BudgetID FROM StopService"));
            Assert.Equal(store.EligibleServices(11).Select(n => (int)n["BudgetID"]).OrderBy(i => i), Ids(t, "SELECT BudgetID FROM EligibleService"));
            Assert.Empty(t.Phone.Errors);
        }

        [Fact]
        public async Task MaterialsRefreshReplacesTheStoredListKeepsItOnAnEmptyListAndNeedsTheServer()
        {
            // Crew 13 has no materials on the server: the stored list stays.
            using var t = OpenMaintenance(true, "CrewID=13");
            using (var db = t.Db())
                db.Execute("INSERT INTO Material (CatalogItemID, ItemDescription) VALUES (999, 'Old stock')");
            // The refresh still reports Completed when the server's list is empty.
            Refresh(t, "Refresh Crew Eligible Materials");
            Assert.Equal(new[] { 999 }, Ids(t, "SELECT CatalogItemID FROM Material"));
            // So does a null answer.
            t.Answers["CIS_Materials/CrewEligible/13"] = "null";
            Refresh(t, "Refresh Crew Eligible Materials");
            Assert.Equal(new[] { 999 }, Ids(t, "SELECT CatalogItemID FROM Material"));

            // Crew 11 has materials, so after the restart the refresh replaces the stored list and
            // 999 is dropped.
            t.Restart("CrewID=11");
            t.LoginAsAdmin();
            t.Row("| System Maintenance |");
            Refresh(t, "Refresh Crew Eligible Materials");
            Assert.Equal(ServerIds(t, "Materials", "CatalogItemID"), Ids(t, "SELECT CatalogItemID FROM Material"));

            // Without the server the connectivity check fails and nothing is fetched.
            await t.Server.StopAsync();
            using (var db = t.Db())
                db.Execute("DELETE FROM Material WHERE CatalogItemID <> 401");
            t.Tap("Refresh Crew Eligible Materials");
            var screen = Until(t, "ALERT");
            Assert.Contains("ALERT Verify Connectivity", screen);
            // The failed check stops the refresh before it runs, so no Completed alert appears.
            Assert.DoesNotContain("Completed", screen);
            Assert.Equal(new[] { 401 }, Ids(t, "SELECT CatalogItemID FROM Material"));
        }

        [Fact]
        public void StopsAndServicesListShowsEveryStoredStopWithItsServices()
        {
            using var t = OpenMaintenance(true);
            Refresh(t, "Refresh Today's Route Stops");
            t.Tap("Show All Route Stops and Services");
            Assert.Equal("StopServiceListPage", t.PageName);

            var services = t.Store.ScheduledServices(11, DateTime.Today);
            // The list loads in the background, so the screen is polled for the row count.
            string screen = Until(t, $"list ({services.Count} rows)");
            Assert.Contains($"list ({services.Count} rows)", screen);
            foreach (var s in services)
                Assert.Contains($"{DateTime.Today:ddd MMM dd} | {s["StopNo"]}  {s["ServiceFor"]} | Pending | {s["ServiceDescription"]} | Skipped", screen);
        }

        [Fact]
        public void TimesheetsGroupByStopOpenAndCloseOnTapAndRefreshDoesNotDuplicate()
        {
            using var t = OpenMaintenance(false);
            using (var db = t.Db())
            {
                SeedStop(db, 1, 0, "Mowing");
                SeedStop(db, 2, 0, "Mulch beds");
                SeedTimesheet(db, 1, "E101", "Alan Brooks", 1.5);
                SeedTimesheet(db, 1, "E102", "Maria Chen", 2.25);
                SeedTimesheet(db, 2, "E101", "Alan Brooks", 0.5);
            }
            t.Tap("Show All Job Report Timesheets");
            Assert.Equal("JrPxListPage", t.PageName);

            string day = DateTime.Today.ToString("ddd MMM d");
            // Refreshing twice must still show each stop header only once.
            for (int refresh = 0; refresh < 2; refresh++)
            {
                string screen = t.Tap("Refresh");
                // Exactly two header lines appear, one per seeded stop, and the timesheets stay
                // closed, so the inner list is empty.
                Assert.Equal(2, screen.Split('\n').Count(l => l.Contains("(tap) Mowing   for  Site 1 - " + day) || l.Contains("(tap) Mulch beds   for  Site 2 - " + day)));
                Assert.Contains("list (0 rows)", screen);
            }

            string open = t.Tap("(tap) Mowing");
            Assert.Contains("list (2 rows)", open);
            // Hours are shown as hours and minutes: 1.5 becomes 1 hrs. 30 mins. and 2.25 becomes 2
            // hrs. 15 mins.
            Assert.Contains("E101   Alan Brooks | 1 hrs. 30 mins.", open);
            Assert.Contains("E102   Maria Chen | 2 hrs. 15 mins.", open);
            // A second tap on the same header closes it again.
            Assert.Contains("list (0 rows)", t.Tap("(tap) Mowing"));
        }

        [Fact]
        public void ClearsAskFirstThenPurgeOnlyWhatIsOlderThanThreeDays()
        {
            using var t = OpenMaintenance(false, "MaterialTrackingEnabled=True");
            using (var db = t.Db())
            {
                SeedStop(db, 1, 5, "Mowing");
                SeedStop(db, 2, 2, "Edging");
                SeedTimesheet(db, 1, "E101", "Alan Brooks", 1);
                SeedTimesheet(db, 2, "E101", "Alan Brooks", 1);
            }
            var tables = new[] { "RouteStop", "StopService", "Jr", "JrPx" };
            // Lists the StopIDs table by table in this order, each sorted, so a purged stop shows
            // as a missing 1.
            int[] Stops() => tables.SelectMany(table => Ids(t, $"SELECT StopID FROM {table}")).ToArray();

            // Cancelling each clear's question leaves all data in place.
            foreach (var button in new[] { "Clear Route Stops and Services", "Clear Job Reports" })
            {
                t.Tap(button);
                Assert.Contains("ALERT Cleanup: " + button, Until(t, "ALERT"));
                t.Do("alert cancel");
            }
            // All four tables still hold both stops.
            Assert.Equal(new[] { 1, 2, 1, 2, 1, 2, 1, 2 }, Stops());

            t.Tap("Clear Route Stops and Services");
            t.Do("alert accept");
            // Waits until the page is no longer busy before reading the tables.
            Until(t, null);
            // Clearing stops removes stop 1, five days old, from RouteStop and StopService, while
            // Jr and JrPx keep it; stop 2, two days old, stays everywhere.
            Assert.Equal(new[] { 2, 2, 1, 2, 1, 2 }, Stops());

            t.Tap("Clear Job Reports");
            t.Do("alert accept");
            Until(t, null);
            // Clearing job reports then removes stop 1 from Jr and JrPx, leaving only stop 2.
            Assert.Equal(new[] { 2, 2, 2, 2 }, Stops());
            Assert.Empty(t.Phone.Errors);
        }
    }
}
