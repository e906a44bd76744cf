/*
 * Checks start-up and login: the admin menu, PIN login without admin entries, the earliest start
 * time keeping the Route closed, and start-up errors shown in an alert. Each test builds a
 * TestPhone from settings strings and reads page names and screen text.
 */
using System.IO;
using System.Linq;
using MELREVIO.Models;
using SQLite;
using Xunit;

namespace MELREVIO.Tests
{
    public class StartupTests
    {
        [Fact]
        public void StartupThenAdminLoginListsTheMenuAndOpensTheCrewPage()
        {
            using var t = new TestPhone(false);
            Assert.Equal("MainPage", t.PageName);
            Assert.Contains("Continue", t.Screen);

            t.LoginAsAdmin();
            // An admin login lists all five menu entries.
            foreach (var item in new[] { "Route", "Crew", "Submit", "System Maintenance", "Settings" })
                Assert.Contains("| " + item + " |", t.Screen);

            t.Row("| Crew |");
            Assert.Equal("CrewmembersPage", t.PageName);

            // The database holds the app's 14 tables, and the settings given once stay.
            using (var db = t.Db())
                Assert.Equal(14, db.ExecuteScalar<int>("SELECT count(*) FROM sqlite_master WHERE type='table' AND name NOT LIKE 'sqlite_%'"));
            t.Restart();
            // The API given at first start is still set after a restart.
            Assert.Equal(t.Api, App.AS.API);
            Assert.Empty(t.Phone.Errors);
        }

        [Fact]
        public void StoredPinLogsInWithoutAdminRightsAndAWrongPinDoesNot()
        {
            using var t = new TestPhone(false, "PIN=4321");
            t.Type("entry", "1111");
            t.Tap("Continue");
            // A wrong PIN stays on the login screen with no menu.
            Assert.Contains("Continue", t.Screen);
            Assert.DoesNotContain("| Route |", t.Screen);

            t.Type("entry", "4321");
            t.Tap("Continue");
            Assert.Contains("| Route |", t.Screen);
            // A PIN login shows the Route but not the admin-only entries.
            Assert.DoesNotContain("| Settings |", t.Screen);
            Assert.DoesNotContain("| System Maintenance |", t.Screen);
        }

        [Fact]
        public void BeforeTheEarliestStartTimeOnlyTheCrewPageOpens()
        {
            // A start time just before midnight keeps the Route closed for the whole day.
            using var t = new TestPhone(false, "PIN=4321", "EarliestStartTime=23:59:59.9999999");
            t.Type("entry", "4321");
            t.Tap("Continue");
            t.Row("| Route |");
            // Route stays on MainPage and shows a message instead of opening.
            Assert.Equal("MainPage", t.PageName);
            Assert.Contains("Earliest Start Time has not yet been reached", t.Screen);

            t.Row("| Crew |");
            Assert.Equal("CrewmembersPage", t.PageName);
        }

        [Fact]
        public void StartupErrorsAreShownInAnAlert()
        {
            using var t = new TestPhone(false);
            // A folder where the database file should be makes every table creation fail.
            File.Delete(Path.Combine(t.DataDir, "MELREVIO.db3"));
            Directory.CreateDirectory(Path.Combine(t.DataDir, "MELREVIO.db3"));
            t.Restart();
            // The failed table creation is reported in an alert at start-up.
            Assert.Contains("ALERT Probems were encountered", t.Screen);
        }
    }
}
