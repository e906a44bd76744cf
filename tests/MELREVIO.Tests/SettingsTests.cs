/*
 * Covers the Settings page: first-run setup, changing crew with confirmation, cancelling edits and
 * the offline crew list. Tests check App.AS, the shared route list, Properties.json and the crew
 * tables, often across a Restart to show that values were stored. The button named "<F0C7>" stores
 * the settings and "<F00D>" leaves without storing them.
 */
using System;
using System.IO;
using System.Linq;
using Cyrotor.Services;
using MELREVIO.Models;
using SQLite;
using Xunit;

namespace MELREVIO.Tests
{
    public class SettingsTests
    {
        /// <summary>
        /// Index 0 is North Crew (11) and 1 is South Crew (12), as the picker text shows.
        /// </summary>
        static void PickCrew(TestPhone t, int index) => t.Do($"pick {t.Number("picker")} {index}");

        static void OpenSettings(TestPhone t)
        {
            t.Row("| Settings |");
            Assert.Equal("SettingsPage", t.PageName);
        }

        [Fact]
        public void FirstRunChoosingACrewAndUpdateStoresTheSettingsAndTheCrew()
        {
            // With "PIN=new", the first screen takes the PIN entered there, 2468, which Settings
            // then shows.
            using var t = new TestPhone(true, "PIN=new");
            t.Type("entry", "2468");
            t.Tap("Continue");
            Assert.Contains("picker -  (0 North Crew, 1 South Crew)", t.Screen);

            PickCrew(t, 0);
            t.Type("entry \"2468\"", "1357");
            string api = t.Api.Replace("127.0.0.1", "localhost");
            // The API field is found by its current text and changed to the localhost form, so the
            // stored value is seen to change.
            t.Type(t.Api, api);
            t.Tap("<F0C7>");
            // Even on first run, a crew change asks first.
            Assert.Contains("ALERT Change Crew", t.Screen);
            t.Do("alert accept");

            Assert.Equal("MainPage", t.PageName);
            // The new prefix is in use at once, without a restart.
            Assert.Equal(api, RestService.RoutePrefix);
            using (var db = t.Db())
            {
                Assert.Equal(new[] { 11, 12 }, db.Table<Crew>().Select(c => c.CrewID).OrderBy(i => i).ToArray());
                // Crew 11's three members were cached along with both crews.
                Assert.Equal(new[] { 101, 102, 103 }, db.Table<Crewmember>().Select(c => c.CrewMemberPxID).OrderBy(i => i).ToArray());
            }
            t.Restart();
            // The restart reloads crew, name, PIN and API from what was stored.
            Assert.Equal((11, "North Crew", "1357", api), (App.AS.CrewID, App.AS.Crewname, App.AS.PIN, App.AS.API));
            t.Type("entry", "1357");
            t.Tap("Continue");
            Assert.Contains("| Route |", t.Screen);
            Assert.Empty(t.Phone.Errors);
        }

        [Fact]
        public void ChangingTheCrewAsksFirstAndOnlyYesClearsTheRouteAndTimeEntries()
        {
            using var t = new TestPhone(true, "CrewID=11", "Crew=North Crew", "AutoAdjustCrewmembers=True");
            // The daily crew adjustment at login loads today's stops of crew 11.
            t.LoginAsAdmin();
            int stops = GlobalRSL.Instance.RouteStopList.Count;
            Assert.True(stops > 0);
            using (var db = t.Db())
            {
                // Seeds a report and a crew-member row for the first stop, so clearing is
                // observable.
                db.Insert(new Jr { StopID = GlobalRSL.Instance.RouteStopList[0].StopID, CrewID = 11, LeaveFor = DateTime.Now.AddHours(-1) });
                db.Insert(new JrPx { StopID = GlobalRSL.Instance.RouteStopList[0].StopID, CrewID = 11, PxID = 101 });
            }

            OpenSettings(t);
            PickCrew(t, 1);
            t.Tap("<F0C7>");
            // Answering No keeps the crew, the route and the time entries.
            t.Do("alert cancel");
            Assert.Equal("MainPage", t.PageName);
            Assert.Equal(11, App.AS.CrewID);
            Assert.Equal(stops, GlobalRSL.Instance.RouteStopList.Count);
            using (var db = t.Db())
                Assert.Equal(1, db.Table<JrPx>().Count());

            OpenSettings(t);
            Assert.Contains("picker North Crew", t.Screen);
            PickCrew(t, 1);
            t.Tap("<F0C7>");
            t.Do("alert accept");
            Assert.Equal((12, "South Crew"), (App.AS.CrewID, App.AS.Crewname));
            Assert.Empty(GlobalRSL.Instance.RouteStopList);
            using (var db = t.Db())
            {
                Assert.Equal(0, db.Table<RouteStop>().Count());
                Assert.Equal(0, db.Table<Jr>().Count() + db.Table<JrPx>().Count());
                // The crew members were reloaded for crew 12.
                Assert.All(db.Table<Crewmember>().ToList(), cm => Assert.Equal(12, cm.CrewID));
            }
            t.Row("| Crew |");
            Assert.Contains("Irene G.", t.Screen);
        }

        [Fact]
        public void CancelAfterEditsLeavesTheSettingsAsTheyWere()
        {
            using var t = new TestPhone(true, "CrewID=11", "PIN=4321");
            t.LoginAsAdmin();
            OpenSettings(t);
            // The stored settings file is read before any edit, to compare after Cancel.
            string stored = File.ReadAllText(Path.Combine(t.DataDir, "Properties.json"));
            t.Type("entry \"4321\"", "9999");
            t.Tap("switch");
            PickCrew(t, 1);
            t.Tap("<F00D>");

            Assert.Equal("MainPage", t.PageName);
            Assert.Equal(stored, File.ReadAllText(Path.Combine(t.DataDir, "Properties.json")));
            // PIN, the switch's setting and the crew are all unchanged in memory too.
            Assert.Equal(("4321", false, 11), (App.AS.PIN, App.AS.AutoAdjustCrewmembers, App.AS.CrewID));
        }

        [Fact]
        public void WithTheServerDownTheCachedCrewsAreOffered()
        {
            using var t = new TestPhone(false, "CrewID=12", "Crew=South Crew");
            using (var db = t.Db())
                db.InsertAll(new[] { new Crew { CrewID = 11, CrewName = "North Crew" }, new Crew { CrewID = 12, CrewName = "South Crew" } });
            t.LoginAsAdmin();
            OpenSettings(t);
            // The picker offers the cached crews, with the current South Crew selected.
            Assert.Contains("picker South Crew  (0 North Crew, 1 South Crew)", t.Screen);

            // Keeping the crew asks nothing and stores the settings.
            t.Tap("<F0C7>");
            Assert.Equal("MainPage", t.PageName);
            Assert.Empty(t.Phone.Errors);
        }
    }
}
