/*
 * Drives a simulated phone through a job report's Material and Equipment pages and their pickers,
 * then checks what the pages show and which rows land in the phone's SQLite database. Each test
 * starts crew 11 with both trackings on and opens the Riverside stop through Open. Lines are
 * edited through their on-screen numbers by SetQty and Delete. StoredMaterial and StoredEquipment
 * read one budget's JrIx or JrCe rows back as sorted "item = qty" strings, so assertions don't
 * depend on row order. Tests that restart the phone reopen without arriving and read the
 * quantities the report kept.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Cyrotor.Services;
using MELREVIO.Models;
using SQLite;
using Xamarin.Forms;
using Xunit;

namespace MELREVIO.Tests
{
    /// <summary>
    /// The Material and Equipment pages of a job report and their pickers, reached from the Time
    /// Entry of crew 11's Riverside Office Park stop: services Mulch beds (budget 8003: Mulch,
    /// Trailer) and Fertilize turf (budget 8004: Fertilizer, Truck). The crew's own equipment is
    /// the Truck and the Mower; the Trailer and the Aerator (crew 12's) are only eligible.
    /// </summary>
    public class MaterialEquipmentTests
    {
        /// <summary>
        /// Budget IDs of the two services, used to filter stored lines by service.
        /// </summary>
        const int Mulching = 8003, Fertilizing = 8004;

        static TestPhone Start()
        {
            // The earliest start at midnight lets the Route open at any hour, and both tracking
            // flags make the Material and Equipment buttons available.
            return new TestPhone(true, "CrewID=11", "EarliestStartTime=00:00", "MaterialTrackingEnabled=True", "EquipmentTrackingEnabled=True");
        }

        /// <summary>
        /// Logs in and opens the Riverside report's Material or Equipment page, the crew arrived
        /// first (a report not yet started is purged at the next start).
        /// </summary>
        static void Open(TestPhone t, string page, bool arrive = true)
        {
            t.LoginAsAdmin();
            // A stop row must be selected before Time Entry acts on it.
            t.Row("| Route |");
            t.Row("Riverside Office Park");
            t.Tap("Time Entry");
            // Arriving starts the report so it survives a restart; reopening after Restart passes
            // false so Arrive isn't tapped again.
            if (arrive)
                t.Tap("[Arrive]");
            t.Tap("[" + page + "]");
        }

        /// <summary>The line's quantity entry follows the item's label, then its delete.</summary>
        static string SetQty(TestPhone t, string item, string qty) => t.Do($"type {t.Number(item) + 1} {qty}");

        /// <summary>
        /// The delete control's number is two past the item's label: with the label at 7, the entry
        /// is 8 and the delete is 9.
        /// </summary>
        static string Delete(TestPhone t, string item) => t.Do($"tap {t.Number(item) + 2}");

        /// <summary>
        /// InvariantCulture keeps "." as the decimal point, so 2.5 prints "2.5" under any machine
        /// culture and 0 prints "0", matching the expected strings.
        /// </summary>
        static string Line(string item, double qty) => item + " = " + qty.ToString(CultureInfo.InvariantCulture);

        static string[] StoredMaterial(TestPhone t, int budgetID)
        {
            using var db = t.Db();
            // ToList runs the query with only the BudgetID filter; formatting and sorting then run
            // in memory, where Line can be called.
            return db.Table<JrIx>().Where(x => x.BudgetID == budgetID).ToList().Select(x => Line(x.ItemDescription, x.QtyUsed)).OrderBy(s => s).ToArray();
        }

        static string[] StoredEquipment(TestPhone t, int budgetID)
        {
            using var db = t.Db();
            return db.Table<JrCe>().Where(x => x.BudgetID == budgetID).ToList().Select(x => Line(x.ItemDescription, x.QtyUsed)).OrderBy(s => s).ToArray();
        }

        static void InsertLocal(TestPhone t, object row)
        {
            using var db = t.Db();
            // Writes straight to the phone's database, bypassing the app, to seed the local list a
            // picker shows before any Refresh.
            db.Insert(row);
        }

        [Fact]
        public void MaterialsShowTheServicesLinesTakePickedMaterialAndKeepTheirQuantities()
        {
            using var t = Start();
            Open(t, "Material");
            // The service picker starts on the Mulching service, whose budget holds the Mulch
            // line.
            Assert.Contains("picker Spring mulching", t.Screen);
            SetQty(t, "Mulch, brown", "2.5");
            // Switching the service saves the one left.
            t.Do($"pick {t.Number("picker")} 1");
            Assert.Equal(new[] { "Mulch, brown (cu yd) = 2.5" }, StoredMaterial(t, Mulching));
            Assert.Contains("Fertilizer 24-0-4 (50 lb bag)", t.Screen);

            // The picker lists what is stored here, else the server's list; Refresh reloads it.
            InsertLocal(t, new Material { CatalogItemID = 499, ItemDescription = "Old stock", Classification = "Turf" });
            t.Tap("Add");
            Assert.Equal("SelectMaterialPage", t.PageName);
            // Only the seeded row is listed, so the picker read the local table and not the
            // server.
            Assert.Contains("list (1 row)", t.Screen);
            t.Tap("Refresh");
            // Refresh replaces the local list with the server's three materials, dropping the
            // seeded Old stock.
            Assert.Contains("list (3 rows)", t.Screen);
            Assert.DoesNotContain("Old stock", t.Screen);
            // "SEED" still matches "Grass seed", so the filter ignores case.
            t.Type("Filter", "SEED");
            Assert.Contains("list (1 row)", t.Screen);
            t.Row("Grass seed");
            // Clearing the search shows the full list again; the Grass seed picked under the
            // filter stays selected.
            t.Type("search", "");
            t.Row("Mulch, brown");
            t.Tap("Add Selected");
            Assert.Equal("JrIxPage", t.PageName);
            SetQty(t, "Grass seed", "0.5");
            // Leaving the page stores the lines: the budget's Fertilizer plus both picked items,
            // which start at 0 until a quantity is typed.
            t.Do("back");
            Assert.Equal(new[] { "Fertilizer 24-0-4 (50 lb bag) = 0", "Grass seed, tall fescue (25 lb bag) = 0.5", "Mulch, brown (cu yd) = 0" },
                         StoredMaterial(t, Fertilizing));

            t.Restart();
            Open(t, "Material", arrive: false);
            // After the restart, the Mulching quantity typed before comes back from the database,
            // and the second pick shows Fertilizing's 0.5.
            Assert.Contains("entry \"2.5\"", t.Screen);
            t.Do($"pick {t.Number("picker")} 1");
            Assert.Contains("entry \"0.5\"", t.Screen);
            Assert.Empty(t.Phone.Errors);
        }

        [Fact]
        public void EquipmentShowsTheServicesLinesTakesPickedEquipmentAndKeepsTheirQuantities()
        {
            using var t = Start();
            Open(t, "Equipment");
            Assert.Contains("Trailer 8ft (own)", t.Screen);
            SetQty(t, "Trailer", "1");

            // The picker lists what is stored here, else the server's list; Refresh reloads it.
            InsertLocal(t, new Equipment { CeID = 399, CrewID = 11, ItemDescription = "Old chipper" });
            t.Tap("Add");
            Assert.Equal("SelectEquipmentPage", t.PageName);
            // Only the seeded Old chipper is listed before a Refresh.
            Assert.Contains("list (1 row)", t.Screen);
            t.Tap("Refresh");
            // Refresh loads the crew's two own items from the server and drops the seeded row.
            Assert.Contains("list (2 rows)", t.Screen);
            Assert.DoesNotContain("Old chipper", t.Screen);
            t.Row("Truck 12");
            t.Row("Mower 60in");
            t.Tap("Add Selected");
            Assert.Equal("JrCePage", t.PageName);
            SetQty(t, "Mower", "2.5");
            t.Do("back");
            // Mulching's stored lines: the budget's Trailer at 1, the picked Mower at 2.5 and the
            // picked Truck still at 0.
            Assert.Equal(new[] { "Mower 60in (own) = 2.5", "Trailer 8ft (own) = 1", "Truck 12 (own) = 0" }, StoredEquipment(t, Mulching));

            t.Restart();
            Open(t, "Equipment", arrive: false);
            Assert.Contains("entry \"2.5\"", t.Screen);
            Assert.Empty(t.Phone.Errors);
        }

        [Fact]
        public void DeleteAsksFirstAndRemovesTheLineTheLastOneToo()
        {
            using var t = Start();
            Open(t, "Material");
            // Delete returns the screen after the tap, which holds the confirmation alert naming
            // the line.
            Assert.Contains("ALERT Material: Remove Mulch, brown (cu yd)?", Delete(t, "Mulch, brown"));
            t.Do("alert cancel");
            Assert.Contains("Mulch, brown", t.Screen);

            Delete(t, "Mulch, brown");
            // Accepting removes the service's only line.
            Assert.DoesNotContain("Mulch, brown", t.Do("alert accept"));
            t.Do("back");
            Assert.Empty(StoredMaterial(t, Mulching));
            t.Tap("[Material]");
            // Reopening the page doesn't restore the budget's line, so the deletion is kept rather
            // than refilled from the budget.
            Assert.DoesNotContain("Mulch, brown", t.Screen);
        }

        [Fact]
        public void AQuantityTakesNumbersOnly()
        {
            using var t = Start();
            Open(t, "Material");
            SetQty(t, "Mulch, brown", "abc");
            var entry = FindEntry(t.Phone.TopPage, "abc");
            // Text that isn't a number turns the entry red.
            Assert.Equal(Color.Red, entry.TextColor);
            SetQty(t, "Mulch, brown", "3");
            // The same Entry turns back to the default colour once its text is a number.
            Assert.Equal(Color.Default, entry.TextColor);
            // "3x" is rejected, so the stored quantity stays at the last valid value, 3.
            SetQty(t, "Mulch, brown", "3x");
            t.Do("back");
            Assert.Equal(new[] { "Mulch, brown (cu yd) = 3" }, StoredMaterial(t, Mulching));
        }

        /// <summary>
        /// Depth-first search over logical children, returning the first Entry whose text matches
        /// exactly, or null when none does.
        /// </summary>
        static Entry FindEntry(Element e, string text)
        {
            if (e is Entry entry && entry.Text == text)
                return entry;
            foreach (var child in ((IElementController)e).LogicalChildren)
                if (FindEntry(child, text) is Entry found)
                    return found;
            return null;
        }

        [Fact]
        public void TheEquipmentPickerShowsTheCrewsOwnOrAllEligibleAndAddsWhatStaysSelected()
        {
            using var t = Start();
            Open(t, "Equipment");
            t.Tap("Add");
            // By default the picker shows only the crew's own two items, so the Aerator is absent.
            Assert.Contains("Showing assigned equipment", t.Screen);
            Assert.Contains("list (2 rows)", t.Screen);
            Assert.DoesNotContain("Aerator", t.Screen);

            t.Tap("switch");
            Assert.Contains("Showing ALL eligible equipment", t.Screen);
            // The switch widens the list to all four eligible items.
            Assert.Contains("list (4 rows)", t.Screen);
            t.Type("Filter", "aer");
            t.Row("Aerator");
            t.Type("search", "");
            t.Row("Mower");
            // A second tap on the Mower deselects it.
            t.Row("Mower");
            // Back to the crew's own: the Aerator is hidden but stays selected.
            t.Tap("switch");
            Assert.DoesNotContain("Aerator", t.Screen);
            t.Tap("Add Selected");
            // Only the Aerator is added; the deselected Mower is not.
            Assert.Contains("Aerator (rent)", t.Screen);
            Assert.DoesNotContain("Mower", t.Screen);
        }

        [Fact]
        public void BackFromAPickerWithoutAddingKeepsTheReportPage()
        {
            using var t = Start();
            Open(t, "Material");
            SetQty(t, "Mulch, brown", "2");
            // Runs the same check on both pickers, each picking a row and then leaving without
            // adding.
            foreach (var (page, item) in new[] { ("Material", "Grass seed"), ("Equipment", "Truck 12") })
            {
                if (page == "Equipment")
                {
                    // The Equipment page is opened from the report page, so the Material page is
                    // left first.
                    t.Do("back");
                    t.Tap("[Equipment]");
                }
                var before = t.Screen;
                t.Tap("Add");
                t.Row(item);
                t.Do("back");
                // Back from a picker leaves the report page exactly as it was.
                Assert.Equal(before, t.Screen);
            }
            t.Do("back");
            Assert.Equal(new[] { "Mulch, brown (cu yd) = 2" }, StoredMaterial(t, Mulching));
            // Only the budget lines are stored: the picked Grass seed and Truck were never added.
            Assert.Equal(new[] { "Trailer 8ft (own) = 0" }, StoredEquipment(t, Mulching));
        }

        [Fact]
        public void APickerThatCannotLoadItsListSaysWhy()
        {
            using var t = Start();
            Open(t, "Material");
            // The server answers, but not on these routes; RestService is static and each phone
            // start sets it again.
            RestService.RoutePrefix = t.Api.Replace("/api/", "/gone/");
            // The alert names the call, the route with the crew ID and the HTTP status.
            Assert.Contains("Retrieve Crew Eligible Material  - GET CIS_Materials/CrewEligible/11 failed: 404", t.Tap("Add"));
            t.Do("alert cancel");
            // Leaves the picker and the Material page so Equipment can be opened.
            t.Do("back");
            t.Do("back");
            t.Tap("[Equipment]");
            Assert.Contains("GET CIS_Crewmembers/Equipment/11 failed: 404", t.Tap("Add"));

            // A refresh that fails keeps the stored equipment.
            t.Do("alert cancel");
            InsertLocal(t, new Equipment { CeID = 399, CrewID = 11, ItemDescription = "Old chipper" });
            Assert.Contains("failed: 404", t.Tap("Refresh"));
            using var db = t.Db();
            // After the failed Refresh, the seeded row is still the only stored equipment.
            Assert.Equal(new[] { 399 }, db.Table<Equipment>().Select(e => e.CeID).ToArray());
        }

    }
}
