/*
 * Checks the route list that crew 11's stops build from the stub server: listing, merging on
 * refresh, return visits, removal, skipping and the auto-navigate start. TestPhone.OnRoute gives a
 * phone already on RouteListPage. Tests act through the screen, then check both the shared
 * GlobalRSL.Instance.RouteStopList and the RouteStop, StopService and Jr tables. Rows read "index:
 * stop number  name | status".
 */
using System.IO;
using System.Linq;
using MELREVIO.Models;
using SQLite;
using Xunit;

namespace MELREVIO.Tests
{
    public class RouteTests
    {
        [Fact]
        public void RouteListsTheCrewsScheduledStopsFromTheServerAndKeepsThemAfterARestart()
        {
            using var t = TestPhone.OnRoute();
            Assert.Equal("RouteListPage", t.PageName);
            Assert.Contains("0: 1  Maple Court HOA | Pending", t.Screen);
            Assert.Contains("1: 2  Riverside Office Park | Pending", t.Screen);

            // A row is selected first, because the page's buttons act on the selected stop.
            t.Row("Riverside");
            t.Tap("F05A> Stop");
            Assert.Equal("RouteStopPage", t.PageName);
            foreach (var text in new[] { "2  Riverside Office Park", "Second entrance on River Rd", "Park in visitor spaces" })
                Assert.Contains(text, t.Screen);
            // Tapping the address opens a maps query for it, which the test phone reports as "!
            // opened".
            Assert.Contains("! opened https://maps.google.com/maps?q=400 River Rd", t.Tap("400 River Rd"));

            // After a restart and a new login, both stops are still listed with their statuses.
            t.Restart();
            t.LoginAsAdmin();
            t.Row("| Route |");
            Assert.Contains("0: 1  Maple Court HOA | Pending", t.Screen);
            Assert.Contains("1: 2  Riverside Office Park | Pending", t.Screen);
            Assert.Empty(t.Phone.Errors);
        }

        [Fact]
        public void RefreshMergesTheServersStopsWithoutDuplicates()
        {
            using var t = TestPhone.OnRoute();
            // A stop already worked on stays as it is; the untouched one is replaced.
            var maple = GlobalRSL.Instance.RouteStopList.Single(s => s.StopNo == 1);
            // Sets the status through the repository, bypassing the screen, so the stop counts as
            // worked on.
            RouteStopRepository.SetStopStatusAsync(maple.StopID, StopJrStatus.inprocess).Wait();
            t.Tap("Refresh");
            // The second Refresh checks that merging twice adds nothing.
            t.Tap("Refresh");
            Assert.Contains("0: 1  Maple Court HOA | In-Process", t.Screen);
            Assert.Contains("1: 2  Riverside Office Park | Pending", t.Screen);
            Assert.Contains("list (2 rows)", t.Screen);
            using var db = t.Db();
            Assert.Equal(2, db.ExecuteScalar<int>("SELECT count(*) FROM RouteStop"));
            // Maple keeps its original StopID and exactly two services, so the stop already in
            // process was kept rather than replaced.
            Assert.Equal(2, db.ExecuteScalar<int>("SELECT count(*) FROM StopService WHERE StopID = ?", maple.StopID));
            // Four services in all, two per stop, with none duplicated by the refreshes.
            Assert.Equal(4, db.ExecuteScalar<int>("SELECT count(*) FROM StopService"));
        }

        [Fact]
        public void AReturnVisitTakesTheNextStopNumberAndServicesOfItsOwn()
        {
            using var t = TestPhone.OnRoute();
            t.Row("Maple Court");
            t.Tap("Return Visit");
            // The copy takes the next free stop number, 3, and starts as Open.
            Assert.Contains("2: 3  Maple Court HOA | Open", t.Screen);

            var original = GlobalRSL.Instance.RouteStopList.Single(s => s.StopNo == 1);
            var copy = GlobalRSL.Instance.RouteStopList.Single(s => s.StopNo == 3);
            // The services the time clock works on, as it fetches them.
            var copyServices = StopServiceRepository.SetupStopServicesForStopAsync(copy).Result;
            var originalServices = StopServiceRepository.SetupStopServicesForStopAsync(original).Result;
            Assert.Equal(new[] { "Mowing", "Edging" }, copyServices.Select(s => s.Task));
            // No StopServiceID is shared, so the copy's services are rows of their own.
            Assert.Empty(copyServices.Select(s => s.StopServiceID).Intersect(originalServices.Select(s => s.StopServiceID)));

            // The copy's service marked complete leaves the original's as it was.
            copyServices[1].Status = StopServiceJrStatus.complete;
            StopServiceDB.UpdateStopServiceStatusAsync(copyServices[1]).Wait();
            using var db = t.Db();
            // The original's Edging keeps its skipped status while the copy's becomes complete.
            Assert.Equal(StopServiceJrStatus.skipped, db.ExecuteScalar<string>("SELECT Status FROM StopService WHERE StopID = ? AND Task = 'Edging'", original.StopID));
            Assert.Equal(StopServiceJrStatus.complete, db.ExecuteScalar<string>("SELECT Status FROM StopService WHERE StopID = ? AND Task = 'Edging'", copy.StopID));
        }

        [Fact]
        public void RemoveAsksFirstThenTakesTheStopAndItsServicesOff()
        {
            using var t = TestPhone.OnRoute();
            t.Row("Riverside");
            // Remove first asks, naming the stop; cancelling leaves it listed.
            Assert.Contains("ALERT Remove: 2  Riverside Office Park", t.Tap("Remove"));
            Assert.Contains("Riverside Office Park", t.Do("alert cancel"));

            int stopID = GlobalRSL.Instance.RouteStopList.Single(s => s.StopNo == 2).StopID;
            t.Row("Riverside");
            t.Tap("Remove");
            Assert.DoesNotContain("Riverside", t.Do("alert accept"));
            using var db = t.Db();
            Assert.Equal(0, db.ExecuteScalar<int>("SELECT count(*) FROM RouteStop WHERE StopID = ?", stopID));
            // The stop's services are deleted along with the stop.
            Assert.Equal(0, db.ExecuteScalar<int>("SELECT count(*) FROM StopService WHERE StopID = ?", stopID));
        }

        [Fact]
        public void SkipGivesTheStopASkippedJobReportWhetherOrNotTimeEntryMadeOneFirst()
        {
            using var t = TestPhone.OnRoute();
            t.Row("Maple Court");
            t.Tap("Skip");
            Assert.Contains("0: 1  Maple Court HOA | Skipped", t.Screen);
            // Skip also clears the row's selection.
            Assert.False(GlobalRSL.Instance.RouteStopList[0].IsSelected);

            // Time Entry makes the Riverside stop's report (Pending) before it is skipped.
            t.Row("Riverside");
            t.Tap("Time Entry");
            Assert.Equal("TimeclockPage", t.PageName);
            t.Do("back");
            t.Row("Riverside");
            t.Tap("Skip");
            Assert.Contains("1: 2  Riverside Office Park | Skipped", t.Screen);

            using var db = t.Db();
            // Two reports, one per stop: Skip reused the report Time Entry made for Riverside
            // instead of adding a second.
            Assert.Equal(2, db.ExecuteScalar<int>("SELECT count(*) FROM Jr"));
            // Both of today's reports are skipped.
            Assert.Equal(2, JrRepository.GetJobReportsInDateRangeAsync(System.DateTime.Today, System.DateTime.Today).Result.Count(jr => jr.Status == StopJrStatus.skipped));
            Assert.Empty(t.Phone.Errors);
        }

        [Fact]
        public void WithAutoNavigateAnEmptyDayGoesOnToBuildTheRouteOnlyOnArrival()
        {
            // Crew 13 is given with AutoNavigate2BuildRoute on, and the test expects Route to go
            // straight to building a route.
            using var t = new TestPhone(true, "CrewID=13", "EarliestStartTime=00:00", "AutoNavigate2BuildRoute=True");
            t.LoginAsAdmin();
            t.Row("| Route |");
            Assert.Equal("SelectEligibleServicePage", t.PageName);
            // Back lands on the route list instead of navigating onward again.
            t.Do("back");
            Assert.Equal("RouteListPage", t.PageName);
        }
    }
}
