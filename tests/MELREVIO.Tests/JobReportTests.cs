/*
 * Tests the Submit page, where a day's job reports are listed, highlighted, opened in the time
 * clock and sent to the server. WithRoute logs in, loads the crew and today's two stops, and
 * returns to the menu. Report then gives a stop a job report by calling the app's repositories on
 * the UI thread, and Send drives the page and returns the resulting alert. Posts, read from the
 * server store, show which routes were posted and in what order, while Stored reads back the JrID
 * and stop status kept on the phone.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using CisStub;
using Cyrotor.Converters;
using MELREVIO.Models;
using Microsoft.Extensions.DependencyInjection;
using SQLite;
using Xamarin.Forms;
using Xunit;

namespace MELREVIO.Tests
{
    public class JobReportTests
    {
        /// <summary>
        /// Logged in with crew 11 (crew page opened, so the crew is loaded), today's two stops
        /// fetched by the Route page, back on the menu.
        /// </summary>
        static TestPhone WithRoute(params string[] settings)
        {
            // Every test here runs with crew 11 and an earliest start time of 00:00, followed by
            // any settings it passes.
            var t = new TestPhone(true, new[] { "CrewID=11", "EarliestStartTime=00:00" }.Concat(settings).ToArray());
            t.LoginAsAdmin();
            t.Row("| Crew |");
            t.Do("back");
            // The route page fills GlobalRSL, which Stop reads; without this visit Stop finds no
            // stop.
            t.Row("| Route |");
            t.Do("back");
            return t;
        }

        /// <summary>Runs the app's own code on the phone's UI thread, where the app runs it.</summary>
        static T OnUi<T>(Func<Task<T>> work) => Device.InvokeOnMainThreadAsync(work).GetAwaiter().GetResult();

        /// <summary>
        /// Single throws unless exactly one stop in memory has that number.
        /// </summary>
        static RouteStop Stop(int stopNo) => GlobalRSL.Instance.RouteStopList.Single(s => s.StopNo == stopNo);

        /// <summary>Gives today's stop stopNo a job report in status, as the time clock does.</summary>
        static RouteStop Report(int stopNo, string status)
        {
            var stop = Stop(stopNo);
            // Crew 11 is passed explicitly to match the crew WithRoute logs in with.
            OnUi(() => JrRepository.CreateJobReportFromStopAsync(11, stop, status));
            return stop;
        }

        /// <summary>Opens the Submit page, picks a day if given, taps the report's row and Send; returns the alert.</summary>
        static string Send(TestPhone t, string stopDescription, int day = 0)
        {
            t.Row("| Submit |");
            if (day > 0)
                t.Do("pick " + t.Number("picker") + " " + day);
            t.Row(stopDescription);
            // Single requires exactly one alert line on the screen after Send.
            var alert = t.Tap("Send]").Split('\n').Single(l => l.StartsWith("ALERT "));
            // The alert is closed before returning so the next step sees the page itself.
            t.Do("alert cancel");
            return alert;
        }

        static List<(string Route, System.Text.Json.Nodes.JsonNode Body)> Posts(TestPhone t) =>
            t.Store.Posts.Where(p => p.Route != "CIS_Sys/Log").ToList();

        static (int JrID, string Status) Stored(TestPhone t, int stopID)
        {
            using var db = t.Db();
            return (db.ExecuteScalar<int>("SELECT JrID FROM Jr WHERE StopID = ?", stopID),
                    db.ExecuteScalar<string>("SELECT Status FROM RouteStop WHERE StopID = ?", stopID));
        }

        /// <summary>The text colours of the rows' header and status labels, as the list shows them.</summary>
        static (Color Header, Color Status)[] RowColours(TestPhone t) => OnUi(() =>
        {
            // The list is looked up by name on the top page, so this works only while the Submit
            // page is showing.
            var list = (ListView)t.Phone.TopPage.FindByName("_jobReportLV");
            var labels = Enumerable.Range(0, list.TemplatedItems.Count)
                .Select(i => ((Grid)((ViewCell)list.TemplatedItems[i]).View).Children.OfType<Label>().ToArray());
            // The work is already synchronous, so its result is wrapped in a completed task for
            // OnUi.
            return Task.FromResult(labels.Select(l => (l[0].TextColor, l[1].TextColor)).ToArray());
        });

        [Fact]
        public void TheListShowsTheReportsOfThePickedDayWithTheirStatusColour()
        {
            using var t = WithRoute();
            Report(1, StopJrStatus.complete);
            var riverside = Report(2, StopJrStatus.skipped);
            // Moving the report to yesterday and saving it takes it off today's list.
            riverside.WorkDate = DateTime.Today.AddDays(-1);
            OnUi(() => RouteStopRepository.SaveStopAsync(riverside));

            t.Row("| Submit |");
            Assert.Contains("Job Reports for Today", t.Screen);
            Assert.Contains("list (1 row)", t.Screen);
            Assert.Contains($"0: Maple Court HOA - {DateTime.Today:ddd MMM d} | Completed", t.Screen);
            // The status label must use the colour the converter gives for a complete report.
            Assert.Equal(StatusToColorConverter.ConvertStatusText2Color(StopJrStatus.complete), RowColours(t)[0].Status);

            t.Do("pick " + t.Number("picker") + " 1");
            Assert.Contains("Job Reports for Yesterday", t.Screen);
            Assert.Contains($"0: Riverside Office Park - {DateTime.Today.AddDays(-1):ddd MMM d} | Skipped", t.Screen);
            Assert.Contains("list (1 row)", t.Screen);

            t.Do("pick " + t.Number("picker") + " 2");
            // There are no reports two days back, so the list is empty.
            Assert.Contains("list (0 rows)", t.Screen);
            Assert.Empty(t.Phone.Errors);
        }

        [Fact]
        public void ATappedReportIsHighlightedAndViewOpensItsTimeclock()
        {
            using var t = WithRoute();
            Report(1, StopJrStatus.complete);
            Report(2, StopJrStatus.pending);
            t.Row("| Submit |");
            // View appears only once a report is tapped.
            Assert.DoesNotContain("View]", t.Screen);

            t.Row("Maple Court");
            // The tapped row's header turns blue and the other row stays black.
            Assert.Equal(new[] { Color.Blue, Color.Black }, RowColours(t).Select(c => c.Header));
            Assert.Contains("[<F022> View]", t.Screen);
            Assert.Contains("[<F0EE> Send]", t.Screen);

            t.Row("Riverside");
            // Tapping another row moves the highlight, so only one row is blue at a time.
            Assert.Equal(new[] { Color.Black, Color.Blue }, RowColours(t).Select(c => c.Header));
            t.Tap("View]");
            Assert.Equal("TimeclockPage", t.PageName);
            Assert.Contains("Riverside Office Park", t.Screen);
            Assert.Empty(t.Phone.Errors);
        }

        [Fact]
        public void SendPostsACompletedReportInOrderAndStoresTheServersJrIDAndStatus()
        {
            using var t = WithRoute();
            // The ID is read before the time clock is used, because Stored later looks the stop up
            // by it.
            int stopID = Stop(1).StopID;
            // The report is completed in the time clock: arrive, one crew member in and out, leave.
            t.Row("| Route |");
            t.Row("Maple Court");
            t.Tap("Time Entry]");
            t.Tap("[Arrive]");
            t.Tap("[Clock In]");
            t.Tap("[Clock Out]");
            t.Tap("[Leave]");
            // Leaving asks twice, and both questions are accepted before Done closes the time
            // clock.
            t.Do("alert accept");
            t.Do("alert accept");
            t.Tap("[Done]");
            t.Do("back");

            Assert.Equal("ALERT Submit Job Report: Completed OK. The status is now Accepted  [cancel: Close]", Send(t, "Maple Court"));
            // The report header is posted first and the detail posts follow in this order;
            // Timeslip appears because the time clock recorded a crew member's times, unlike
            // reports made with Report.
            Assert.Equal(new[] { "CIS_Jr", "CIS_Jr/Timesheet", "CIS_Jr/Timeslip", "CIS_Jr/Service" }, Posts(t).Select(p => p.Route));
            Assert.Equal("Completed", (string)Posts(t)[0].Body["Status"]);
            int jrID = t.Store.JobReports.Keys.Single();
            // Every row of each detail post carries the JrID the server gave the header.
            Assert.All(Posts(t).Skip(1), p => Assert.All(p.Body.AsArray(), row => Assert.Equal(jrID, (int)row["JrID"])));
            // The phone keeps the server's JrID and stores Accepted as the stop status.
            Assert.Equal((jrID, StopJrStatus.accepted), Stored(t, stopID));
            Assert.Contains("0: Maple Court HOA - " + DateTime.Today.ToString("ddd MMM d") + " | Accepted", t.Screen);
            Assert.Empty(t.Phone.Errors);
        }

        [Fact]
        public void OnlyCompletedAcceptedOrSkippedReportsAreSentButAnOverheadJobInAnyStatus()
        {
            using var t = WithRoute();
            var maple = Report(1, StopJrStatus.pending);
            var riverside = Stop(2);
            // Setting JobTypeID to 99 on the stop in memory gives the overhead case, whose
            // in-process report is still sent.
            riverside.JobTypeID = 99;
            Report(2, StopJrStatus.inprocess);

            Assert.Equal("ALERT Submit Job Report: There was a problem submitting the job report: Cannot submit Job Report per status Pending  [cancel: Close]",
                         Send(t, "Maple Court"));
            // A report in a refused status posts nothing.
            Assert.Empty(Posts(t));

            // Send opens the Submit page from the menu, so each later send first goes back.
            t.Do("back");
            // The overhead job keeps its own status; the server's is not taken.
            Assert.Contains("The status is now In-Process", Send(t, "Riverside"));
            // One header post is made, and the stop keeps In-Process.
            Assert.Equal((1, StopJrStatus.inprocess), (Posts(t).Count(p => p.Route == "CIS_Jr"), Stored(t, riverside.StopID).Status));

            // Once the status is Skipped the report may be sent, and the server then answers
            // Accepted.
            OnUi(async () => { await RouteStopRepository.SetStopStatusAsync(maple.StopID, StopJrStatus.skipped); return 0; });
            t.Do("back");
            Assert.Contains("The status is now Accepted", Send(t, "Maple Court"));
            Assert.Equal(StopJrStatus.accepted, Stored(t, maple.StopID).Status);
            Assert.Empty(t.Phone.Errors);
        }

        [Fact]
        public void ASkippedStopsReportOutlivesARestartAndIsSent()
        {
            using var t = WithRoute();
            t.Row("| Route |");
            t.Row("Riverside");
            // Skip gives the stop its report through the route page, and the restart shows the
            // report is kept in the database.
            t.Tap("Skip");
            t.Restart();
            // After the restart only the login is needed: the report is listed without visiting
            // the crew or route pages.
            t.LoginAsAdmin();
            Assert.Contains("The status is now Accepted", Send(t, "Riverside"));
        }

        [Fact]
        public void MaterialAndEquipmentArePostedOnlyWithTheirTrackingSettingOn()
        {
            using var t = WithRoute("MaterialTrackingEnabled=True", "EquipmentTrackingEnabled=True");
            var maple = Report(1, StopJrStatus.complete);
            OnUi(async () =>
            {
                // The rows are added straight to the report, giving one material and one equipment
                // item to post.
                await JrRepository.AddToJrIxAsync(new List<JrIx> { new JrIx { StopID = maple.StopID, CatalogItemID = 402, ItemDescription = "Fertilizer" } });
                await JrRepository.AddToJrCeAsync(new List<JrCe> { new JrCe { StopID = maple.StopID, CeID = 302, ItemDescription = "Mower" } });
                return 0;
            });

            Assert.Contains("Completed OK", Send(t, "Maple Court"));
            Assert.Equal(new[] { "CIS_Jr", "CIS_Jr/Timesheet", "CIS_Jr/Material", "CIS_Jr/Equipment", "CIS_Jr/Service" }, Posts(t).Select(p => p.Route));
            // The material and equipment bodies are arrays, and their first rows carry the added
            // IDs.
            Assert.Equal(402, (int)Posts(t)[2].Body[0]["CatalogItemID"]);
            Assert.Equal(302, (int)Posts(t)[3].Body[0]["CeID"]);

            // Clearing the recorded posts lets the second send be checked on its own.
            t.Store.Posts.Clear();
            // Turning both tracking flags off on App.AS drops both detail posts even though the
            // rows stay stored.
            App.AS.MaterialTrackingEnabled = false;
            App.AS.EquipmentTrackingEnabled = false;
            t.Do("back");
            // The same report is sent a second time.
            Assert.Contains("Completed OK", Send(t, "Maple Court"));
            Assert.Equal(new[] { "CIS_Jr", "CIS_Jr/Timesheet", "CIS_Jr/Service" }, Posts(t).Select(p => p.Route));
        }

        [Fact]
        public void AReportTheServerRefusesOrThatCannotReachItIsLeftAsItWas()
        {
            using var t = WithRoute();
            int mapleID = Report(1, StopJrStatus.complete).StopID;
            int riversideID = Report(2, StopJrStatus.complete).StopID;
            // The server stand-in refuses (JrID 0) a report without a stop.
            using (var db = t.Db())
            {
                // Both tables are changed so the report and its stop still match on StopID 0.
                db.Execute("UPDATE RouteStop SET StopID = 0 WHERE StopID = ?", mapleID);
                db.Execute("UPDATE Jr SET StopID = 0 WHERE StopID = ?", mapleID);
            }

            Assert.Equal("ALERT Submit Job Report: There was a problem submitting the job report: Server reported a problem handling Submitted Job Report Refused: the job report has no StopID  [cancel: Close]",
                         Send(t, "Maple Court"));
            // Only the header was posted, and no details follow the refusal.
            Assert.Equal(new[] { "CIS_Jr" }, Posts(t).Select(p => p.Route));
            // The report keeps JrID 0 and the stop stays Completed.
            Assert.Equal((0, StopJrStatus.complete), Stored(t, 0));

            t.Server.StopAsync().GetAwaiter().GetResult();
            t.Do("back");
            Assert.Equal("ALERT Submit Job Report: There was a problem submitting the job report: Not connected to the network.  [cancel: Close]",
                         Send(t, "Riverside"));
            // Without a connection the second report is left unchanged as well, and the list still
            // shows Completed.
            Assert.Equal((0, StopJrStatus.complete), Stored(t, riversideID));
            Assert.Contains("| Completed", t.Screen);
            Assert.Empty(t.Phone.Errors);
        }

        [Fact]
        public void AReportOfYesterdayIsSentWithoutItsStopInTodaysRoute()
        {
            using var t = WithRoute();
            var maple = Report(1, StopJrStatus.complete);
            // The stop is moved to yesterday and saved, so it is listed only after picking day 1.
            maple.WorkDate = DateTime.Today.AddDays(-1);
            OnUi(async () =>
            {
                await RouteStopRepository.SaveStopAsync(maple);
                // As after a restart: the new process has no route list in memory.
                GlobalRSL.Instance.RouteStopList.Clear();
                return 0;
            });

            // The send succeeds with no stop in memory, so the report and its stop are read from
            // the database.
            Assert.Equal("ALERT Submit Job Report: Completed OK. The status is now Accepted  [cancel: Close]", Send(t, "Maple Court", day: 1));
            Assert.Equal(StopJrStatus.accepted, Stored(t, maple.StopID).Status);
            Assert.Empty(t.Phone.Errors);
        }
    }
}
