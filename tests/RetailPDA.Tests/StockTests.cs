/*
 * Exercises stock sheets, stock adjustments and wastage through the app's screens, checking what
 * is shown against the stored rows returned by app.Rows. Count scans a product on the open count
 * page, waits until SAVE is enabled, types a quantity and saves. Saved then waits for the "Count
 * Saved" message to appear and go again, so a following Count starts on a reset page. Creating or
 * opening a sheet first shows an End of Day warning, which the tests answer with Continue.
 */
using Xunit;
using ZENVIVIO.RetailPDA.Views;

namespace RetailPDA.Tests
{
    public class StockTests
    {
        private static void Count(AppSession app, string code, string entry, string quantity)
        {
            app.Do("scan " + code);
            // Seeing the scanned code in entPLUID shows the product was taken in before a quantity
            // is typed.
            app.WaitForScreen("entPLUID = \"" + code + "\"");
            // The newline after SAVE matches only the enabled button, since a disabled one reads
            // "SAVE (disabled)".
            app.WaitForScreen("btnSave: SAVE\n");
            app.Do("type " + entry + " " + quantity);
            app.Do("tap SAVE");
        }

        private static void Saved(AppSession app)
        {
            app.WaitForScreen("Count Saved");
            // Without waiting for the message to clear, the next scan could arrive while the saved
            // state is still showing.
            Assert.True(app.Device.WaitFor(() => !app.Screen.Contains("Count Saved")));
        }

        [Fact]
        public void ANewSheetForAGroupCountsProductsAddsToACountAndOpensAgain()
        {
            using var app = new AppSession();
            app.Go<StockSheetListPage>("Stock", "cmdStockSheet");
            app.Do("tap NEW");
            // Continue goes past the warning to the add page; without an answer the alert stays
            // open.
            app.WaitForAlert("End of Day has not completed");
            app.Do("answer Continue");
            app.WaitFor<StockSheetAddPage>();
            app.Do("type entSheetNoteStockSheetAdd Dairy count");
            // G01 is the group the sheet counts, and it is stored as the sheet's only
            // StockSheetGroups row.
            app.Do("tap G01");
            app.Do("tap CREATE");
            app.WaitFor<StockSheetLinesPage>();
            app.WaitForScreen("Sheet : STK0000002");

            app.Do("tap ADD");
            app.WaitFor<ScanEditStockItemPage>();
            Count(app, "5000112345670", "entUnits", "5");
            Saved(app);
            Count(app, "5000112345687", "entOuters", "2");
            Saved(app);
            // Scanning milk again brings the update choice. ADD gives 5 plus 2, so 7 units, on
            // both the lines page and the stored row.
            Count(app, "5000112345670", "entUnits", "2");
            app.WaitForAlert("Please choose update action");
            app.Do("answer ADD");
            Saved(app);

            app.Do("tap BACK");
            app.WaitForScreen("row: BUTTER 454G | 0.00 | 2");
            Assert.Contains("row: MILK 1L | 7.00 | 0", app.Screen);
            var lines = app.Rows("StockSheetLines", r => (string)r["StocktakeSheetID"] == "STK0000002");
            // The comparison expects milk before butter without sorting. Each entry is PLUID,
            // units and outers, so butter counted as 2 outers has 0 units.
            Assert.Equal(new[] { "5000112345670 7 0", "5000112345687 0 2" },
                System.Array.ConvertAll(lines, r => r["PLUID"] + " " + r["Units"] + " " + r["Outers"]));
            Assert.Equal("G01", Assert.Single(app.Rows("StockSheetGroups", r => (string)r["StocktakeSheetID"] == "STK0000002"))["GroupID"]);

            app.Do("tap BACK");
            // The sheet list shows 2 after the sheet ID, one for each counted product.
            app.WaitForScreen("row: STK0000002 | 2 |");

            // the lines page opens again while the sheets' view model still holds these lines
            app.Do("tap STK0000002");
            app.Do("tap EDIT");
            app.Do("answer Continue");
            app.WaitFor<StockSheetLinesPage>();
            app.WaitForScreen("row: BUTTER 454G | 0.00 | 2");
        }

        [Fact]
        public void ASelectedCountIsReplacedAndAProductOutsideTheSheetsGroupIsRefused()
        {
            using var app = new AppSession();
            app.Go<StockSheetListPage>("Stock", "cmdStockSheet");
            app.Do("tap EDIT");
            app.WaitForAlert("End of Day has not completed");
            app.Do("answer Continue");
            app.WaitForScreen("row: COLA 2L | 3.00 | 2");
            app.Do("tap COLA 2L");
            app.Do("tap EDIT");
            // entUnitsPrev shows the 3 units already stored on the selected line.
            app.WaitForScreen("entUnitsPrev: 3");
            app.Do("type entUnits 4");
            app.Do("tap SAVE");
            app.WaitForAlert("Please choose update action");
            // REPLACE sets the line to exactly the new entry. 3 units and 2 outers become 4 units
            // and 0 outers, not 7 units.
            app.Do("answer REPLACE");
            app.WaitFor<StockSheetLinesPage>();
            app.WaitForScreen("row: COLA 2L | 4.00 | 0");
            var line = Assert.Single(app.Rows("StockSheetLines"));
            Assert.Equal(("4", "0"), ((string)line["Units"], (string)line["Outers"]));

            app.Do("tap ADD");
            app.WaitFor<ScanEditStockItemPage>();
            app.Do("scan 5000112345670");
            // The sheet counts Soft Drinks only, so milk is refused, and it is neither shown nor
            // added as a line.
            app.WaitForAlert("PLU 5000112345670 not in selected groups (Soft Drinks)");
            app.Do("answer OK");
            Assert.DoesNotContain("MILK 1L", app.Screen);
            Assert.Single(app.Rows("StockSheetLines"));
        }

        [Fact]
        public void AnAdjustmentWithAReasonChangesTheStockAndIsListed()
        {
            using var app = new AppSession();
            app.Go<StockAdjustmentPage>("Stock", "cmdStockAdjustment");
            app.Do("pick pckScanType Damaged");
            app.Do("scan 5000159461139");
            app.WaitForScreen("lblDescription: CHOC BAR 4 PACK");
            Assert.Contains("entCurrentStockVal = \"40 / 160\"", app.Screen);
            app.Do("type entQuantity -4");
            // Both halves of the stock figure move by the entered -4, so 40 / 160 becomes 36 /
            // 156, and UnitsInStock is then stored as 36.
            Assert.Contains("entNewStockVal = \"36 / 156\"", app.Screen);
            app.Do("tap COMMIT");
            app.WaitForScreen("row: CHOC BAR 4 PACK | Damaged");

            Assert.Equal("36", app.Rows("PLUs", r => (string)r["PLUID"] == "5000159461139")[0]["UnitsInStock"]);
            var adjustment = Assert.Single(app.Rows("StockAdjustments"));
            Assert.Equal(("5000159461139", "-4", "Damaged"), ((string)adjustment["PLUID"], (string)adjustment["AdjustUnits"], (string)adjustment["AdjustReason"]));
        }

        [Fact]
        public void AnUnknownCodeIsNotAdjusted()
        {
            using var app = new AppSession();
            app.Go<StockAdjustmentPage>("Stock", "cmdStockAdjustment");
            app.Do("pick pckScanType Damaged");
            app.Do("scan 5099999999990");
            // The unknown code is refused at the scan. COMMIT is then refused too because no
            // product is loaded, so no adjustment row and no list row appear.
            app.WaitForAlert("Cannot commit");
            app.Do("answer OK");
            app.Do("tap COMMIT");
            app.WaitForAlert("Product not scanned");
            app.Do("answer OK");
            Assert.Empty(app.Rows("StockAdjustments"));
            Assert.DoesNotContain("row:", app.Screen);
        }

        [Fact]
        public void WastageOfTwoProductsIsRecordedWithReasonAndQuantity()
        {
            using var app = new AppSession();
            app.Go<StockWastagePage>("Stock", "cmdStockWastage");
            app.Do("pick Select Out of Date");
            app.Do("scan 5000112345687");
            app.WaitForScreen("label: BUTTER 454G");
            // Entering the quantity records the wastage row at once with the chosen reason, with
            // no further tap.
            app.Do("enter entQuantityWastage 2");
            app.WaitForScreen("row: BUTTER 454G | Out of Date");

            // a price-embedded barcode of the loose bananas carries its price
            app.Do("scan 2100001002345");
            app.WaitForScreen("label: LOOSE BANANAS");
            Assert.Contains("entry = \"2.34\"", app.Screen);
            app.Do("enter entQuantityWastage 1");
            app.WaitForScreen("row: LOOSE BANANAS | Out of Date");
            app.Do("tap BUTTER 454G");
            app.WaitForScreen("row: BUTTER 454G | 2");
            Assert.Contains("row: LOOSE BANANAS | 1", app.Screen);

            var wastage = app.Rows("Wastage");
            // Each row keeps the product's PLUID and the barcode actually scanned. These differ
            // only for the banana code, whose row has PLUID 2100001000000.
            Assert.Equal(new[] { "5000112345687 5000112345687 2 Out of Date", "2100001000000 2100001002345 1 Out of Date" },
                System.Array.ConvertAll(wastage, r => r["PLUID"] + " " + r["PLUBarcode"] + " " + r["WastageUnits"] + " " + r["WastageReason"]));
            // Stock falls by the wasted units: butter's 20 units drop to 18 after 2 are wasted,
            // and the bananas read 24 afterwards.
            Assert.Equal("18", app.Rows("PLUs", r => (string)r["PLUID"] == "5000112345687")[0]["UnitsInStock"]);
            Assert.Equal("24", app.Rows("PLUs", r => (string)r["PLUID"] == "2100001000000")[0]["UnitsInStock"]);
        }

        [Fact]
        public void WastageNeedsAReasonAndACancelledEntryAddsNothing()
        {
            using var app = new AppSession();
            app.Go<StockWastagePage>("Stock", "cmdStockWastage");
            app.Do("scan 5000112345687");
            // A scan before any reason is picked is refused, and the quantity field stays disabled
            // at 0.0.
            app.WaitForAlert("You must choose a scan type");
            app.Do("answer OK");
            Assert.Contains("entQuantityWastage = \"0.0\" (disabled)", app.Screen);

            app.Do("pick Select Damaged");
            app.Do("scan 5000112345687");
            app.WaitForScreen("label: BUTTER 454G");
            app.Do("enter entQuantityWastage 12");
            // A quantity of 12 asks for confirmation. Answering No resets the field to 0.0,
            // focused and disabled, and writes nothing: no row, no Wastage record, and butter
            // still at 20.
            app.WaitForAlert("Are You Sure?");
            app.Do("answer No");
            app.WaitForScreen("entQuantityWastage = \"0.0\" [focused] (disabled)");
            Assert.DoesNotContain("row:", app.Screen);
            Assert.Empty(app.Rows("Wastage"));
            Assert.Equal("20", app.Rows("PLUs", r => (string)r["PLUID"] == "5000112345687")[0]["UnitsInStock"]);
        }
    }
}
