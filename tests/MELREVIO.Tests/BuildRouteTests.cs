/*
 * Drives the add-stop flow through the phone's UI and then reads the SQLite database to check what
 * was stored. A typical test starts on the route page and first removes a scheduled stop, so that
 * adding it back creates a fresh stop. It then opens the eligible-service list with Add and checks
 * the resulting RouteStop, StopService, JrIx and JrCe rows. Other tests cover the search box and
 * the all-items switch, replacing stored services by a refresh, and the page's behaviour once the
 * server is stopped.
 */
using System;
using System.IO;
using System.Linq;
using MELREVIO.Models;
using SQLite;
using Xunit;

namespace MELREVIO.Tests
{
    /// <summary>
    /// The "Add stop to route" page: crew 11's eligible services on the server stand-in are
    /// Maple Court HOA (contract 2001: Mowing, Edging), Riverside Office Park (2002: Mulch beds,
    /// Fertilize turf), Elm Street Library (2003) and the overhead Shop / yard time; 2001 and 2002
    /// are on the day's schedule.
    /// </summary>
    public class BuildRouteTests
    {
        /// <summary>
        /// The stop is removed first so that its contract is free and the later add creates a new
        /// stop; the removal asks for confirmation, which is accepted.
        /// </summary>
        static void RemoveFromRoute(TestPhone t, string stop)
        {
            t.Row(stop);
            t.Tap("Remove");
            t.Do("alert accept");
        }

        /// <summary>Taps the stop, its Add, toggles the service's switch and taps the button.</summary>
        static void AddServices(TestPhone t, string stop, string button, params string[] services)
        {
            t.Row(stop);
            t.Tap("Add");
            foreach (var service in services)
                t.Do("tap " + (t.Number(service) + 1));
            t.Tap(button);
        }

        /// <summary>
        /// Collects the tasks of every stop of the contract, sorted so comparisons ignore storage
        /// order; with one stop holding Mowing and Edging it returns Edging, Mowing.
        /// </summary>
        static string[] Tasks(SQLiteConnection db, int contractID) =>
            db.Table<RouteStop>().Where(s => s.ContractID == contractID).ToList()
              .SelectMany(s => db.Table<StopService>().Where(ss => ss.StopID == s.StopID).ToList())
              .Select(ss => ss.Task).OrderBy(x => x).ToArray();

        [Fact]
        public void CheckedServicesOfAStopPutItOnTodaysRouteWithThem()
        {
            using var t = TestPhone.OnRoute("MaterialTrackingEnabled=True");
            RemoveFromRoute(t, "Riverside Office Park");
            t.Tap("Add");
            // Add on the route page opens the eligible-service picker.
            Assert.Equal("SelectEligibleServicePage", t.PageName);

            AddServices(t, "Riverside Office Park", "[OK]", "Mulch beds", "Fertilize turf");
            // Going back returns to the route, where the re-added stop shows as Pending.
            t.Do("back");
            Assert.Contains("Riverside Office Park | Pending", t.Screen);
            using (var db = t.Db())
            {
                var stop = db.Table<RouteStop>().Single(s => s.ContractID == 2002);
                Assert.Equal(StopJrStatus.pending, stop.Status);
                Assert.Equal(DateTime.Today, stop.WorkDate);
                Assert.Equal(new[] { "Fertilize turf", "Mulch beds" }, Tasks(db, 2002));
                // Material tracking on: the server's default lines, by budget; equipment tracking off.
                Assert.Equal(new[] { 401, 402 }, db.Table<JrIx>().Where(x => x.StopID == stop.StopID).ToList()
                    .Select(x => x.CatalogItemID).OrderBy(x => x).ToArray());
                Assert.Empty(db.Table<JrCe>().Where(x => x.StopID == stop.StopID).ToList());
            }
            Assert.Empty(t.Phone.Errors);
        }

        [Fact]
        public void AServiceAddedLaterJoinsItsStopAndCancelAddsNothing()
        {
            using var t = TestPhone.OnRoute("EquipmentTrackingEnabled=True");
            RemoveFromRoute(t, "Maple Court HOA");
            t.Tap("Add");
            AddServices(t, "Maple Court HOA", "[OK]", "Mowing");
            // Cancel discards the toggled Edging, so after this step only Mowing is stored.
            AddServices(t, "Maple Court HOA", "[Cancel]", "Edging");
            using (var db = t.Db())
                Assert.Equal(new[] { "Mowing" }, Tasks(db, 2001));

            // The checklist opens with nothing checked, so only Edging is added.
            AddServices(t, "Maple Court HOA", "[OK]", "Edging");
            // Adding to a stop that already exists raises no alert and, as the next assertions
            // show, reuses the stop instead of creating a second one.
            Assert.DoesNotContain("ALERT", t.Screen);
            using (var db = t.Db())
            {
                Assert.Single(db.Table<RouteStop>().Where(s => s.ContractID == 2001).ToList());
                Assert.Equal(new[] { "Edging", "Mowing" }, Tasks(db, 2001));
                // Equipment tracking on: each service's own visit equipment (Edging has none);
                // material off.
                Assert.Equal(new[] { 8001 }, db.Table<JrCe>().Where(x => x.CeID == 302).ToList()
                    .Select(x => x.BudgetID).OrderBy(x => x).ToArray());
                Assert.Empty(db.Table<JrIx>().ToList());
            }
        }

        [Fact]
        public void SearchTextAndTheAllServicesToggleFilterTheStops()
        {
            using var t = TestPhone.OnRoute();
            t.Tap("Add");
            // Opening and leaving the page once stores the server's services, so the row inserted
            // next sits beside them.
            t.Do("back");
            // A service of another crew, stored beside the server's.
            using (var db = t.Db())
                db.Insert(new EligibleService { CrewID = 12, ContractID = 2103, StopDescription = "Oak Park", StopDetails = "Oak Ave", Task = "Curb repair" });
            t.Tap("Add");
            // While the switch shows assigned items only crew 11's four rows are listed and the
            // crew 12 row is hidden.
            Assert.Contains("list (4 rows)", t.Screen);
            Assert.Contains("Showing assigned items", t.Screen);

            // Search also matches the stop details and ignores case, so only contract 2002
            // matches.
            t.Type("search", "RIVER RD");
            Assert.Contains("list (1 row)", t.Screen);
            Assert.Contains("Riverside Office Park", t.Screen);

            // Only the other crew's row matches, and the assigned filter hides it until the switch
            // shows all items.
            t.Type("search", "oak");
            Assert.Contains("list (0 rows)", t.Screen);
            t.Tap("switch");
            Assert.Contains("Showing all eligible items", t.Screen);
            Assert.Contains("0: Oak Park", t.Screen);

            // With the switch on and the search cleared, all five rows are listed: four of crew 11
            // and one of crew 12.
            t.Type("search", "");
            Assert.Contains("list (5 rows)", t.Screen);
        }

        [Fact]
        public void RefreshReplacesTheStoredServicesWithTheServers()
        {
            using var t = TestPhone.OnRoute();
            using (var db = t.Db())
                db.Insert(new EligibleService { CrewID = 11, ContractID = 9, StopDescription = "Old Depot", Task = "Sweep" });
            t.Tap("Add");
            // Stored services are used as they are.
            Assert.Contains("list (1 row)", t.Screen);
            Assert.Contains("Old Depot", t.Screen);

            t.Tap("Refresh");
            Assert.Contains("list (4 rows)", t.Screen);
            Assert.DoesNotContain("Old Depot", t.Screen);
            using (var db = t.Db())
                Assert.Equal(6, db.Table<EligibleService>().Count());
        }

        [Fact]
        public async System.Threading.Tasks.Task NotConnectedThePageSaysSoInsteadOfLoading()
        {
            using var t = TestPhone.OnRoute();
            await t.Server.StopAsync();
            t.Tap("Add");
            // With the server stopped, opening the page reports the lost connection instead of
            // loading.
            Assert.Contains("ALERT Verify Connectivity: The network is not active.", t.Screen);

            t.Do("alert cancel");
            Assert.DoesNotContain("ALERT", t.Screen);
            // Dismissing the alert leaves an empty list and records no errors.
            Assert.Contains("list (0 rows)", t.Screen);
            Assert.Empty(t.Phone.Errors);
        }
    }
}
