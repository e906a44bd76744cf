/*
 * Covers the crew page reached from the admin menu. It checks listing the standard crew and its
 * equipment, marking members absent, adding employees from the eligible list, refreshing from the
 * server and the once-a-day adjustment at login. Tests read the screen with Rows and the stored
 * Crewmember table with DbCrew. Several tests restart the phone to show the crew is kept in the
 * database. Picks on the add page go through PickAfterGuard, timed from the crew page's opening.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using MELREVIO.Models;
using MELREVIO.ViewModels;
using SQLite;
using Xunit;

namespace MELREVIO.Tests
{
    public class CrewTests
    {
        /// <summary>
        /// The caller owns the returned phone and disposes it.
        /// </summary>
        static TestPhone OpenCrewPage(params string[] settings)
        {
            var t = new TestPhone(true, settings);
            LoginAndOpenCrewPage(t);
            return t;
        }

        static void LoginAndOpenCrewPage(TestPhone t)
        {
            t.LoginAsAdmin();
            t.Row("| Crew |");
            Assert.Equal("CrewmembersPage", t.PageName);
        }

        static void Restart(TestPhone t, params string[] settings)
        {
            t.Restart(settings);
            LoginAndOpenCrewPage(t);
        }

        /// <summary>
        /// Starts at the line holding row 0 with the given text and keeps the following lines that
        /// begin with seven spaces, trimmed; the equipment list is read the same way by passing its
        /// first row.
        /// </summary>
        static string[] Rows(TestPhone t, string firstRow) =>
            t.Screen.Split('\n').SkipWhile(l => !l.Contains("0: " + firstRow)).TakeWhile(l => l.StartsWith("       ")).Select(l => l.Trim()).ToArray();

        static List<(int, string)> DbCrew(TestPhone t)
        {
            using var db = t.Db();
            // Ordered by CrewMemberPxID so the tuples compare with a fixed expected list.
            return db.Query<Crewmember>("SELECT * FROM Crewmember ORDER BY CrewMemberPxID").Select(m => (m.CrewMemberPxID, m.Status)).ToList();
        }

        /// <summary>A SelectionList drops picks within 2 s of its page's construction.</summary>
        static void PickAfterGuard(TestPhone t, Stopwatch sincePageOpened, string employee)
        {
            // The stopwatch starts when the crew page opens, before the add page exists, so 2.1 s
            // from it covers the 2 s guard: 0.8 s elapsed sleeps 1.3 s, while 3 s elapsed does not
            // sleep.
            var wait = TimeSpan.FromSeconds(2.1) - sincePageOpened.Elapsed;
            if (wait > TimeSpan.Zero)
                Thread.Sleep(wait);
            t.Row(employee);
        }

        [Fact]
        public void CrewPageListsTheCrewMarksOneAbsentAddsAnEmployeeAndKeepsThemOverARestart()
        {
            using var t = OpenCrewPage("CrewID=11", "EquipmentTrackingEnabled=True");
            var opened = Stopwatch.StartNew();
            Assert.Equal(new[] { "0: Alan B. | Standard", "1: Maria C. | Standard", "2: Tom D. | Standard" }, Rows(t, "Alan B."));
            Assert.Contains("3 crew members: 3 active, 0 absent, 0 added", t.Screen);
            // Four equipment rows are listed on first opening.
            Assert.Equal(4, Rows(t, "Truck 12 (own)").Length);

            t.Row("Tom D.");
            // Set Status on a standard member marks them Absent and moves one count from active to
            // absent.
            t.Tap("Set Status");
            Assert.Contains("2: Tom D. | Absent", t.Screen);
            Assert.Contains("3 crew members: 2 active, 1 absent, 0 added", t.Screen);

            t.Tap("> Add]");
            t.Type("Search", "gr");
            // Searching gr narrows the eligible employees to a single row.
            Assert.Equal(new[] { "0: Grace Evans" }, Rows(t, "Grace Evans"));
            PickAfterGuard(t, opened, "Grace Evans");
            Assert.Contains("ALERT Add Employee to Crew: Would you like to add Grace E. to the crew?", t.Screen);
            t.Do("alert accept");
            // Done returns to the crew page, where the new member shows as an Addition.
            t.Tap("Done");
            Assert.Contains("3: Grace E. | Addition", t.Screen);
            Assert.Contains("4 crew members: 2 active, 1 absent, 1 added", t.Screen);

            // After a restart the members come from the database and the equipment is listed once.
            Restart(t);
            // After the restart the rows come from the database in name order, so the added member
            // is now second.
            Assert.Equal(new[] { "0: Alan B. | Standard", "1: Grace E. | Addition", "2: Maria C. | Standard", "3: Tom D. | Absent" }, Rows(t, "Alan B."));
            Assert.Contains("4 crew members: 2 active, 1 absent, 1 added", t.Screen);
            Assert.Equal(new[] { "0: Truck 12 (own)", "1: Mower 60in (own)", "2: Trailer 8ft (own)", "3: Aerator (rent)" }, Rows(t, "Truck 12 (own)"));
            Assert.Empty(t.Phone.Errors);
        }

        [Fact]
        public void RefreshAndAddingAnEmployeeAskFirst()
        {
            using var t = OpenCrewPage("CrewID=11");
            var opened = Stopwatch.StartNew();
            t.Row("Tom D.");
            t.Tap("Set Status");

            t.Tap("Refresh]");
            // Refresh asks first, and cancelling leaves the absent mark in place.
            Assert.Contains("ALERT Refresh Standard Crew Members: Replace the current crew members with the standard crew?", t.Screen);
            t.Do("alert cancel");
            Assert.Contains("2: Tom D. | Absent", t.Screen);

            t.Tap("Refresh]");
            t.Do("alert accept");
            // Accepting restores all three standard members with the Standard status.
            Assert.Contains("2: Tom D. | Standard", t.Screen);
            Assert.Contains("3 crew members: 3 active, 0 absent, 0 added", t.Screen);
            using (var db = t.Db())
                Assert.Equal(5, db.ExecuteScalar<int>("SELECT count(*) FROM Employee"));

            t.Tap("> Add]");
            // The same stopwatch from the crew page's opening also times the guard for this add
            // page.
            PickAfterGuard(t, opened, "Hugo Fisher");
            Assert.Contains("Would you like to add Hugo F. to the crew?", t.Screen);
            // Cancelling the confirmation adds nobody, either on screen or in the database.
            t.Do("alert cancel");
            t.Tap("Done");
            Assert.Equal(3, Rows(t, "Alan B.").Length);
            Assert.Equal(3, DbCrew(t).Count);
        }

        [Fact]
        public void TheMenuOffersRemoveOnlyForAnAdditionAndHidingItClearsTheHighlight()
        {
            // The login adjustment for work order 5001 makes Tom D. absent and adds Grace E.
            using var t = OpenCrewPage("CrewID=11", "AutoAdjustCrewmembers=True", "EarliestStartTime=00:00");
            // The view model is read directly to check selection state that the screen text does
            // not show.
            var vm = (CrewmembersPageViewModel)t.Phone.TopPage.BindingContext;
            Crewmember Member(string tag) => vm.CrewMemberList.Single(m => m.CrewmemberTag == tag);

            t.Row("Tom D.");
            Assert.True(Member("Tom D.").IsSelected);
            Assert.DoesNotContain("Set Status]  (disabled)", t.Screen);
            // While a standard member is selected, Set Status is enabled and Remove is shown but
            // disabled.
            Assert.Contains("[<F00D> Remove]  (disabled)", t.Screen);
            t.Tap("Set Status");
            // Changing the status clears the selection, which hides Remove and the highlight.
            Assert.DoesNotContain("Remove]", t.Screen);
            Assert.False(Member("Tom D.").IsSelected);
            // The login had made this member absent, and Set Status turns them back to Standard.
            Assert.Contains("2: Tom D. | Standard", t.Screen);

            t.Row("Grace E.");
            // For an added member the buttons swap: Set Status is disabled and Remove is enabled.
            Assert.Contains("[<F00C> Set Status]  (disabled)", t.Screen);
            t.Tap("Remove]");
            Assert.DoesNotContain("Grace E.", t.Screen);
            Assert.Contains("3 crew members: 3 active, 0 absent, 0 added", t.Screen);
            // Removing the addition deletes its row, leaving the three standard members with IDs
            // 101 to 103.
            Assert.Equal(new[] { (101, "Standard"), (102, "Standard"), (103, "Standard") }, DbCrew(t));
        }

        [Fact]
        public void TheLoginAdjustsTheCrewOnceADay()
        {
            // A crew check dated yesterday makes this login the day's first, so the adjustment
            // runs.
            string yesterday = DateTime.Now.AddDays(-1).ToString("s");
            using var t = OpenCrewPage("CrewID=11", "AutoAdjustCrewmembers=True", "EarliestStartTime=00:00", "EquipmentTrackingEnabled=True", "CrewCheck=" + yesterday);
            Assert.Equal(new[] { "0: Alan B. | Standard", "1: Maria C. | Standard", "2: Tom D. | Absent", "3: Grace E. | Addition" }, Rows(t, "Alan B."));
            Assert.Contains("4 crew members: 2 active, 1 absent, 1 added", t.Screen);
            Assert.Equal(4, Rows(t, "Truck 12 (own)").Length);
            // The login records today as the new crew-check date.
            Assert.Equal(DateTime.Today, Cyrotor.Services.Settings.GetDateValue("CrewCheck").Date);

            // A later login the same day keeps the crew as the user left it.
            t.Row("Tom D.");
            t.Tap("Set Status");
            // After this restart CrewCheck is already today, so the adjustment is skipped and the
            // toggled status survives.
            Restart(t);
            Assert.Equal(new[] { "0: Alan B. | Standard", "1: Grace E. | Addition", "2: Maria C. | Standard", "3: Tom D. | Standard" }, Rows(t, "Alan B."));
            Assert.Empty(t.Phone.Errors);
        }

        [Fact]
        public void WithoutACrewRefreshAndAddAreRefused()
        {
            // With CrewID 0 the page has no crew, so both actions are disabled.
            using var t = OpenCrewPage("CrewID=0");
            Assert.Contains("[<F021> Refresh]  (disabled)", t.Screen);
            Assert.Contains("[<F067> Add]  (disabled)", t.Screen);
            // The tap finds no enabled Add button, so nothing opens.
            Assert.StartsWith("? element", t.Tap("> Add]"));
            Assert.Empty(t.Phone.Errors);
        }

        [Fact]
        public void RefreshWithTheServerDownIsReportedNotACrash()
        {
            using var t = OpenCrewPage("CrewID=11");
            // Stopping the server synchronously keeps this test method non-async.
            t.Server.StopAsync().GetAwaiter().GetResult();
            t.Tap("Refresh]");
            t.Do("alert accept");
            // The accepted refresh is followed by two problem alerts that must each be dismissed,
            // and the crew list keeps its three rows.
            Assert.Contains("ALERT Probems were encountered", t.Screen);
            t.Do("alert cancel");
            Assert.Contains("ALERT Probems were encountered", t.Screen);
            t.Do("alert cancel");
            Assert.Equal(3, Rows(t, "Alan B.").Length);
            Assert.Empty(t.Phone.Errors);
        }
    }
}
