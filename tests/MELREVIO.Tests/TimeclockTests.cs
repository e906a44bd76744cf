/*
 * Drives the crew 11 app through its Timeclock page in end-to-end tests and checks the screen, the
 * phone's SQLite tables and the posts that reach the CIS stub store. Each test builds a phone from
 * the shared crew settings, logs in, opens a stop's Time Entry, and then drives the screen by text
 * through the Punch, Status and Enabled helpers. Status values move through Open, In-Process,
 * Completed and Accepted as the crew arrives, punches, leaves and sends. One test starts its own
 * stub server on edited data, and two tests restore state that they change in finally blocks.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using CisStub;
using MELREVIO.Models;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using SQLite;
using Xamarin.Forms;
using Xunit;

namespace MELREVIO.Tests
{
    /// <summary>
    /// The Timeclock page reached from a route stop's Time Entry: arrive, clock the crew in and
    /// out, leave, the time slips and their editor, and send. Crew 11's Maple Court stop has one
    /// on-site service (Mowing) and no mobilization service; Tom Diaz is absent on its work order.
    /// </summary>
    public class TimeclockTests
    {
        /// <summary>
        /// Every phone starts with these settings; Start appends its extra settings after them, and
        /// the overhead test adds its API setting the same way.
        /// </summary>
        static readonly string[] Crew = { "CrewID=11", "EarliestStartTime=00:00", "AutoAdjustCrewmembers=True" };

        /// <summary>Logs in as admin with crew 11 and opens the route list.</summary>
        static TestPhone Start(params string[] settings)
        {
            // Start is used by every test except the overhead one, which builds its own phone
            // against its own server.
            var t = new TestPhone(true, Crew.Concat(settings).ToArray());
            t.LoginAsAdmin();
            t.Row("| Route |");
            return t;
        }

        /// <summary>
        /// Expects the stop's row to open Time Entry straight onto the Timeclock page, so a wrong
        /// page fails here instead of in a later tap.
        /// </summary>
        static void OpenTimeEntry(TestPhone t, string stop)
        {
            t.Row(stop);
            t.Tap("Time Entry");
            Assert.Equal("TimeclockPage", t.PageName);
        }

        /// <summary>Taps a button (such as [Clock In]) of the punch row that holds the name.</summary>
        static string Punch(TestPhone t, string name, string button)
        {
            // Screen lines such as "  7: Alan Brooks" have no bracket and open a punch row;
            // bracketed lines after them belong to that row until the next such header.
            bool inRow = false;
            foreach (var line in t.Phone.Screen())
            {
                // A header without the name resets inRow, so a button is tapped only if it follows
                // this crewmember's header, never another's.
                if (Regex.IsMatch(line, @"^\s+\d+: ") && !line.Contains("["))
                    inRow = line.Contains(name);
                else if (inRow && line.Contains(button))
                    return t.Do("tap " + line.Trim().Split(' ')[0]);
            }
            // Includes the whole screen in the failure message, because a missing button usually
            // means the crewmember is already in the other punch state.
            throw new Xunit.Sdk.XunitException($"No {button} for {name}:\n" + t.Screen);
        }

        /// <summary>The report's status, shown on the line below "Status".</summary>
        static string Status(TestPhone t)
        {
            var lines = t.Phone.Screen().ToList();
            // The line below "Status" looks like "  12: Pending"; splitting once on a space drops
            // the "12:" tap number and leaves "Pending".
            return lines[lines.FindIndex(l => l.EndsWith("  Status")) + 1].Trim().Split(new[] { ' ' }, 2)[1].Trim();
        }

        /// <summary>
        /// First throws if no line holds the text, so asking about a control that is not shown
        /// fails the test.
        /// </summary>
        static bool Enabled(TestPhone t, string text) =>
            !t.Screen.Split('\n').First(l => l.Contains(text)).Contains("(disabled)");

        static CisStore Store(WebApplication server) => server.Services.GetRequiredService<CisStore>();

        /// <summary>The colour of the active service's status text (the label spanning four columns).</summary>
        static Color ServiceStatusColor(TestPhone t)
        {
            // Keeps the last four-column label found in tree order, and it stays null if there is
            // none, so reading TextColor then fails.
            Label found = null;
            void Walk(Element e)
            {
                if (e is Label l && Grid.GetColumnSpan(l) == 4)
                    found = l;
                foreach (var child in ((IElementController)e).LogicalChildren)
                    Walk(child);
            }
            Walk(t.Phone.TopPage);
            return found.TextColor;
        }

        /// <summary>
        /// Covers the whole stop: arrive, two clock-ins, leave with its two confirmations, then a
        /// restart and a send.
        /// </summary>
        [Fact]
        public void TimeEntryArriveClockInAndOutLeaveAndSend()
        {
            // The position is read on arrival and checked as jr.GpsLattitude below; the finally
            // block clears it so other tests see no position.
            Environment.SetEnvironmentVariable("GEOLOCATOR_POSITION", "40.5,-74.25");
            try
            {
                using var t = Start();
                OpenTimeEntry(t, "Maple Court HOA");
                Assert.Equal("Pending", Status(t));
                Assert.Contains("Grace Evans", t.Screen);
                Assert.DoesNotContain("Tom Diaz", t.Screen);

                t.Tap("[Arrive]");
                Assert.Contains("On site", t.Screen);
                Punch(t, "Alan Brooks", "[Clock In]");
                Punch(t, "Maria Chen", "[Clock In]");
                Punch(t, "Alan Brooks", "[Clock Out]");
                // One crewmember is still on the clock here, and the status is already In-Process.
                Assert.Equal("In-Process", Status(t));

                // Leave asks first to confirm leaving and then whether Mowing is complete;
                // accepting both gives Completed and disables clocking in.
                t.Tap("[Leave]");
                Assert.Contains("ALERT Leave Maple Court HOA", t.Screen);
                t.Do("alert accept");
                Assert.Contains("ALERT Mowing: Mark Mowing as complete?", t.Screen);
                t.Do("alert accept");
                Assert.Equal("Completed", Status(t));
                Assert.False(Enabled(t, "[Clock In]"));

                using (var db = t.Db())
                {
                    var slips = db.Table<JrTimeslip>().ToList();
                    Assert.Equal(new[] { "Alan Brooks", "Maria Chen" }, slips.Select(s => s.Crewmember).OrderBy(n => n));
                    // Leaving clocks out Maria Chen as well, since both of her slips need a
                    // clock-out.
                    Assert.All(slips, s => Assert.True(s.ClockOut != TimeSpan.Zero && s.Task == "Mowing"));
                    foreach (var slip in slips)
                    {
                        var px = db.Table<JrPx>().Single(p => p.PxID == slip.CrewmemberPxID && p.StopServiceID == slip.StopServiceID);
                        // Each slip's hours and minutes must match the JrPx row for the same
                        // crewmember and stop service.
                        Assert.Equal((slip.Hours, slip.Minutes), (px.Hours, px.Minutes));
                    }
                    var jr = db.Table<Jr>().Single();
                    Assert.NotEqual(DateTime.MinValue, jr.Depart);
                    Assert.Equal("40.5", jr.GpsLattitude);
                    // After leaving, no OnClock rows remain for anyone.
                    Assert.Empty(db.Table<OnClock>().ToList());
                    Assert.Equal("Completed", db.Table<RouteStop>().Single(s => s.StopID == jr.StopID).Status);
                }

                // Shown again from the route after a restart, the report is as it was left.
                t.Restart();
                t.LoginAsAdmin();
                t.Row("| Route |");
                OpenTimeEntry(t, "Maple Court HOA");
                Assert.Equal("Completed", Status(t));
                t.Tap("Send");
                // Send posts the report, its two timeslips as one array, and a timesheet to the
                // stub store.
                Assert.Contains("The status is now Accepted", t.Screen);
                var posts = Store(t.Server).Posts;
                Assert.Contains(posts, p => p.Route == "CIS_Jr" && (int)p.Body["StopID"] > 0);
                Assert.Equal(2, posts.Single(p => p.Route == "CIS_Jr/Timeslip").Body.AsArray().Count);
                Assert.Contains(posts, p => p.Route == "CIS_Jr/Timesheet");
                Assert.Empty(t.Phone.Errors);
            }
            finally
            {
                Environment.SetEnvironmentVariable("GEOLOCATOR_POSITION", null);
            }
        }

        /// <summary>
        /// Setting the arrive time to 23:59 makes the current time earlier than arrival, so Leave
        /// must be refused.
        /// </summary>
        [Fact]
        public void LeaveBeforeTheArriveTimeIsRefused()
        {
            using var t = Start();
            OpenTimeEntry(t, "Maple Court HOA");
            t.Tap("[Arrive]");
            // The arrive time shows as a tappable line ending in "(tap)"; its leading token is the
            // tap number.
            var arriveTime = t.Screen.Split('\n').First(l => Regex.IsMatch(l, @"\d:\d\d [AP]M  \(tap\)"));
            t.Do("tap " + arriveTime.Trim().Split(' ')[0]);
            t.Type("time ", "23:59");

            t.Tap("[Leave]");
            // Accepting the leave prompt brings up the error alert checked next.
            t.Do("alert accept");
            Assert.Contains("ALERT Maple Court HOA: Leave Time CANNOT be earlier than Arrive Time!", t.Screen);
            t.Do("alert cancel");
            // Only an arrival has been recorded, so the status stays Open and Depart keeps its
            // unset DateTime.MinValue.
            Assert.Equal("Open", Status(t));
            using var db = t.Db();
            Assert.Equal(DateTime.MinValue, db.Table<Jr>().Single().Depart);
        }

        [Fact]
        public void ClockingInSomeoneOnTheClockElsewhereWarnsOnce()
        {
            using var t = Start();
            OpenTimeEntry(t, "Maple Court HOA");
            t.Tap("[Arrive]");
            Punch(t, "Alan Brooks", "[Clock In]");
            // Done leaves Alan Brooks clocked in at Maple Court while the next stop is opened.
            t.Tap("[Done]");

            OpenTimeEntry(t, "Riverside Office Park");
            t.Tap("[Arrive]");
            Punch(t, "Alan Brooks", "[Clock In]");
            Assert.Contains("ALERT CLOCK-IN: Alan Brooks is already CLOCKED-IN to Mowing for Maple Court HOA", t.Screen);
            // Cancelling the warning still leaves him clocked in here, since the next Punch needs
            // a Clock Out button in his row.
            t.Do("alert cancel");

            // With the single warning (the default) the earlier clock-in is forgotten after it.
            Punch(t, "Alan Brooks", "[Clock Out]");
            Punch(t, "Alan Brooks", "[Clock In]");
            Assert.DoesNotContain("ALERT", t.Screen);
        }

        [Fact]
        public void ClockTimesAndEditedSlipsAreRoundedToQuarterHours()
        {
            // CanEditTimeEntries opens the slip editor; TimeclockRounding15 rounds times typed
            // there.
            using var t = Start("TimeclockRounding15=True", "CanEditTimeEntries=True");
            OpenTimeEntry(t, "Maple Court HOA");
            t.Tap("[Arrive]");
            Punch(t, "Alan Brooks", "[Clock In]");
            Punch(t, "Alan Brooks", "[Clock Out]");
            t.Tap("[Timeslips]");
            Assert.Contains("Clock times are rounded to the nearest 15 minutes", t.Screen);

            t.Row("Alan Brooks");
            t.Type("time ", "10:07");
            // Type fills the first time field, the clock-in; this line finds the last one, the
            // clock-out, and types into it by its number.
            t.Do("type " + t.Phone.Screen().Last(l => l.Contains("time ")).Trim().Split(' ')[0] + " 12:08");
            t.Do("back");
            // 10:07 is 7 minutes from 10:00 and 8 from 10:15, so it rounds down; 12:08 is 7
            // minutes from 12:15 and 8 from 12:00, so it rounds up, giving 2 Hrs. 15 Min.
            Assert.Contains("10:00 AM  -  12:15 PM | 2 Hrs. 15 Min.", t.Screen);
            using var db = t.Db();
            var slip = db.Table<JrTimeslip>().Single();
            Assert.Equal((new TimeSpan(10, 0, 0), new TimeSpan(12, 15, 0)), (slip.ClockIn, slip.ClockOut));
        }

        [Fact]
        public void EditingASlipSavesItOnBackAndRetotalsTheHours()
        {
            using var t = Start("CanEditTimeEntries=True");
            OpenTimeEntry(t, "Maple Court HOA");
            t.Tap("[Arrive]");
            Punch(t, "Alan Brooks", "[Clock In]");
            Punch(t, "Maria Chen", "[Clock In]");
            Punch(t, "Alan Brooks", "[Clock Out]");
            t.Tap("[Timeslips]");

            // A slip still on the clock offers no clock-out to edit.
            t.Row("Maria Chen");
            Assert.Equal("TimeslipPage", t.PageName);
            // Maria Chen is still clocked in, so her editor has no Clock-Out field.
            Assert.DoesNotContain("Clock-Out", t.Screen);
            t.Do("back");

            t.Row("Alan Brooks");
            t.Type("time ", "08:00");
            t.Do("type " + t.Phone.Screen().Last(l => l.Contains("time ")).Trim().Split(' ')[0] + " 10:45");
            // The editor shows the new total before leaving, 10:45 minus 08:00 being 2 Hrs. 45
            // Min.
            Assert.Contains("2 Hrs. 45 Min.", t.Screen);
            // Back saves the slip and returns to the list; both the slip and its JrPx row show the
            // new times.
            t.Do("back");
            Assert.Equal("TimeslipListPage", t.PageName);
            Assert.Contains("8:00 AM  -  10:45 AM | 2 Hrs. 45 Min.", t.Screen);

            using var db = t.Db();
            var slip = db.Table<JrTimeslip>().Single(s => s.Crewmember == "Alan Brooks");
            Assert.Equal((new TimeSpan(8, 0, 0), new TimeSpan(10, 45, 0)), (slip.ClockIn, slip.ClockOut));
            var px = db.Table<JrPx>().Single(p => p.PxID == slip.CrewmemberPxID && p.StopServiceID == slip.StopServiceID);
            Assert.Equal((2, 45), (px.Hours, px.Minutes));

            // A clock-out earlier than the clock-in is on the next day.
            t.Row("Alan Brooks");
            t.Type("time ", "22:30");
            t.Do("type " + t.Phone.Screen().Last(l => l.Contains("time ")).Trim().Split(' ')[0] + " 01:15");
            t.Do("back");
            // 22:30 to midnight is 1 Hr. 30 Min., and 1 Hr. 15 Min. more past midnight gives 2
            // Hrs. 45 Min., not a negative span.
            Assert.Contains("10:30 PM  -  1:15 AM | 2 Hrs. 45 Min.", t.Screen);
            // The JrPx row is read again on the open connection, so the assert sees what the
            // second edit saved.
            px = db.Table<JrPx>().Single(p => p.PxID == slip.CrewmemberPxID && p.StopServiceID == slip.StopServiceID);
            Assert.Equal((2, 45), (px.Hours, px.Minutes));
        }

        [Fact]
        public void AnOverheadJobStartsInProcessOnItsOwnService()
        {
            // The crew's overhead job (JobTypeID 99) is put on today's route.
            var data = Path.Combine(Path.GetTempPath(), "melrevio-tests", Guid.NewGuid().ToString("N") + ".json");
            // Each run writes its own GUID-named copy of cisdata.json, marking the OH contract
            // Scheduled so the overhead job is on today's route.
            Directory.CreateDirectory(Path.GetDirectoryName(data));
            File.WriteAllText(data, File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "cisdata.json"))
                .Replace("\"ContractID\": 1, \"ContractCode\": \"OH\"", "\"Scheduled\": true, \"ContractID\": 1, \"ContractCode\": \"OH\""));
            int port = TestPhone.FreePort();
            // This server reads the edited copy and listens on a free local port; the phone's API
            // setting points at it.
            var server = CisServer.Build(new[] { "--urls", $"http://127.0.0.1:{port}" }, data);
            server.StartAsync().GetAwaiter().GetResult();
            try
            {
                using var t = new TestPhone(false, Crew.Concat(new[] { $"API=http://127.0.0.1:{port}/api/" }).ToArray());
                t.LoginAsAdmin();
                t.Row("| Route |");
                OpenTimeEntry(t, "Shop / yard time");
                // The overhead job opens In-Process with an Overhead picker and no Arrive button.
                Assert.Equal("In-Process", Status(t));
                Assert.Contains("Overhead job", t.Screen);
                Assert.Contains("picker Overhead", t.Screen);
                Assert.DoesNotContain("[Arrive]", t.Screen);

                Punch(t, "Alan Brooks", "[Clock In]");
                using (var db = t.Db())
                {
                    var slip = db.Table<JrTimeslip>().Single();
                    Assert.Equal("Shop time", slip.Task);
                    // The clock-in goes to the overhead job's own "Shop time" stop service.
                    Assert.Equal(db.Table<StopService>().Single(s => s.Task == "Shop time").StopServiceID, slip.StopServiceID);
                }

                // Send is offered while in process, but refused while anyone is on the clock.
                t.Tap("Send");
                Assert.Contains("ALERT Submit Job Report: Please ensure ALL crewmembers have been clocked-out", t.Screen);
                t.Do("alert cancel");
                // The refused send posts nothing to CIS_Jr.
                Assert.DoesNotContain(Store(server).Posts, p => p.Route == "CIS_Jr");
                Punch(t, "Alan Brooks", "[Clock Out]");
                t.Tap("Send");
                Assert.Contains(Store(server).Posts, p => p.Route == "CIS_Jr/Timeslip");
            }
            finally
            {
                // The server is stopped and its data file deleted even if an assert failed.
                server.StopAsync().GetAwaiter().GetResult();
                File.Delete(data);
            }
        }

        [Fact]
        public void AnAcceptedReportOpensReadOnlyAndRollsBackToCompleted()
        {
            using var t = Start("CanEditTimeEntries=True");
            OpenTimeEntry(t, "Maple Court HOA");
            t.Tap("[Arrive]");
            Punch(t, "Alan Brooks", "[Clock In]");
            Punch(t, "Alan Brooks", "[Clock Out]");
            t.Tap("[Leave]");
            // Accepting the leave and cancelling the Mowing prompt completes the stop; the cancel
            // after Send closes its result alert.
            t.Do("alert accept");
            t.Do("alert cancel");
            t.Tap("Send");
            t.Do("alert cancel");
            t.Tap("[Done]");

            OpenTimeEntry(t, "Maple Court HOA");
            // Reopened, the accepted report is read-only: clocking in is disabled, tapping a slip
            // stays on the list, and the notes editor is disabled.
            Assert.Equal("Accepted", Status(t));
            Assert.False(Enabled(t, "[Clock In]"));
            t.Tap("[Timeslips]");
            t.Row("Alan Brooks");
            Assert.Equal("TimeslipListPage", t.PageName);
            t.Do("back");
            t.Tap("[Notes]");
            Assert.False(Enabled(t, "editor"));

            // Rollback returns the report to Completed, turns the editor back on, and disables
            // Rollback.
            t.Tap("[Rollback]");
            Assert.Equal("Completed", Status(t));
            Assert.True(Enabled(t, "editor"));
            Assert.False(Enabled(t, "[Rollback]"));
        }

        [Fact]
        public void BackFromTheSubPagesKeepsThePage()
        {
            // These settings show the Material and Equipment buttons used in the loop below.
            using var t = Start("MaterialTrackingEnabled=True", "EquipmentTrackingEnabled=True");
            OpenTimeEntry(t, "Maple Court HOA");
            t.Tap("[Arrive]");
            Punch(t, "Alan Brooks", "[Clock In]");
            // Clocking in one crewmember makes the Mowing service Partial.
            Assert.Equal(StatusToColor("Partial"), ServiceStatusColor(t));
            var before = t.Screen;

            foreach (var (button, page) in new[] { ("[Timeslips]", "TimeslipListPage"), ("Material", "JrIxPage"), ("Equipment", "JrCePage") })
            {
                t.Tap(button);
                Assert.Equal(page, t.PageName);
                t.Do("back");
                // Back from each sub-page must restore the exact screen text captured earlier.
                Assert.Equal(before, t.Screen);
            }

            // Shown again from the route, the service that became partial has the Partial colour.
            t.Tap("[Done]");
            OpenTimeEntry(t, "Maple Court HOA");
            // Alan Brooks stays clocked in across Done, so Clock Out is still enabled when the
            // stop is reopened.
            Assert.True(Enabled(t, "[Clock Out]"));
            Assert.Equal(StatusToColor("Partial"), ServiceStatusColor(t));
            Assert.Empty(t.Phone.Errors);
        }

        /// <summary>
        /// The expected colour comes from the app's own status converter, so the test holds
        /// whatever colour it maps Partial to.
        /// </summary>
        static Color StatusToColor(string status) => Cyrotor.Converters.StatusToColorConverter.ConvertStatusText2Color(status);
    }
}
