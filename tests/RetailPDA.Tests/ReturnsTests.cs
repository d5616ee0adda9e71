/*
 * Drives the app through supplier returns as a user would, with taps, typed entries and scans,
 * then checks both the screen text and the stored rows read through app.Rows. NewReturn opens the
 * returns list from the deliveries menu and starts a return for a supplier. Save blocks until a
 * saved line has settled, so each scan in a test waits for the previous save. The tests cover a
 * new two-line return, adding to a line of an open return, refused suppliers and references, and a
 * product the supplier does not carry.
 */
using System.Linq;
using Xunit;
using ZENVIVIO.RetailPDA.Views;

namespace RetailPDA.Tests
{
    // Returns to a supplier, reached (until the main menu is in) as the deliveries menu's RETURNS pushes it
    public class ReturnsTests
    {
        /// <summary>
        /// A null reference stops after the supplier is entered, for tests that expect the supplier
        /// to be refused. Otherwise it waits for the CONFIRM button, which only shows once the
        /// supplier is accepted, then types the reference and creates the return.
        /// </summary>
        private static AppSession NewReturn(string supplier, string reference)
        {
            var app = new AppSession();
            app.Go<ReturnsListPage>("Deliveries", "cmdReturns");
            app.Do("tap btnAddReturn");
            app.WaitFor<ReturnsAddPage>();
            app.Do("enter entSupplier " + supplier);
            if (reference != null)
            {
                app.WaitForScreen("btnCreateReturn: CONFIRM");
                app.Do("type entReturnRef " + reference);
                app.Do("tap btnCreateReturn");
            }
            return app;
        }

        // SAVE, then wait until the line is saved and the page waits for the next scan
        private static void Save(AppSession app)
        {
            app.Do("tap btnSave");
            // Waiting for the disabled SAVE alone could match the page before the save starts, so
            // the busy marker must also be gone. On a timeout the screen text becomes the
            // assertion message.
            Assert.True(app.Device.WaitFor(() => { var s = app.Screen; return s.Contains("btnSave: SAVE (disabled)") && !s.Contains("(busy)"); }), app.Screen);
        }

        [Fact]
        public void NewReturnOfTwoScannedProductsReachesTheListAndTheServer()
        {
            using var app = NewReturn("HARBOUR W", "HW-77");
            app.WaitFor<ReturnsLinesPage>();
            app.Do("tap btnNewScan");
            app.WaitFor<ScanEditReturnItemPage>();
            app.Do("scan 5449000000996");
            app.WaitForScreen("lblGrpName: Soft Drinks");
            app.Do("type entOuters 2");
            Save(app);
            app.Do("scan 5000159461122");
            app.WaitForScreen("CHOC BAR 50G");
            app.Do("type entUnits 3");
            Save(app);

            var ret = Assert.Single(app.Rows("Returns", r => (string)r["ReturnRef"] == "HW-77"));
            Assert.Equal("HARBOUR W", ret["SupplierID"]);
            string id = (string)ret["ReturnID"];
            var lines = app.Rows("ReturnLines", r => (string)r["ReturnID"] == id);
            // Units and outers land in separate columns: the chocolate bar typed as 3 units has 0
            // outers, and the cola typed as 2 outers has 0 units. The lines are sorted before
            // comparing because their order is not fixed.
            Assert.Equal(new[] { "5000159461122 3 0", "5449000000996 0 2" },
                lines.Select(l => l["PLUID"] + " " + l["Units"] + " " + l["Outers"]).OrderBy(s => s));

            app.Do("tap btnBack");
            app.WaitForScreen("ReturnID : " + id);
            app.Do("tap btnBack");
            app.WaitFor<ReturnsListPage>();
            // The list row for the return shows 2 after its ID, matching the two saved lines.
            app.WaitForScreen(id + " | 2 |");
            app.Do("tap " + id);
            app.Do("tap btnEditReturn");
            app.WaitForScreen("ReturnID : " + id);
            app.WaitForScreen("CHOC BAR 50G | 3.00 | 0");
            app.WaitForScreen("COLA 330ML CAN | 0.00 | 2");
        }

        [Fact]
        public void EditingALineOfAnOpenReturnAddsToItsQuantity()
        {
            using var app = new AppSession();
            app.Go<ReturnsListPage>("Deliveries", "cmdReturns");
            app.WaitForScreen("RTN0000001 | 1 |");
            app.Do("tap btnEditReturn");
            app.WaitForScreen("BUTTER 454G | 2.00");
            app.Do("tap btnEditLine");
            app.WaitFor<ScanEditReturnItemPage>();
            app.WaitForScreen("entUnits = \"2.00\"");
            app.Do("type entUnits 3");
            app.Do("tap btnSave");
            // The product is already on the line, so saving asks how to update it. ADD sums the
            // quantities: the existing 2 plus the typed 3 gives 5, both on screen and in the
            // single stored line.
            app.Do("answer " + app.WaitForAlert("Please choose update action").Buttons.First(b => b == "ADD"));
            app.WaitFor<ReturnsLinesPage>();
            app.WaitForScreen("BUTTER 454G | 5.00");
            Assert.Equal("5", Assert.Single(app.Rows("ReturnLines", r => (string)r["ReturnID"] == "RTN0000001"))["Units"]);
        }

        [Fact]
        public void UnknownSupplierAndUsedReferenceAreRefused()
        {
            using var app = NewReturn("NOSUCH", null);
            // An unknown supplier brings an alert and no CONFIRM button, so no return can be
            // created.
            app.Do("answer " + app.WaitForAlert("No Supplier Found").Buttons[0]);
            Assert.DoesNotContain("btnCreateReturn", app.Screen);

            app.Do("enter entSupplier DAIRYCO");
            app.WaitForScreen("Dairy Co-op");
            app.Do("type entReturnRef DC-0412");
            app.Do("tap btnCreateReturn");
            app.Do("answer " + app.WaitForAlert("Return Reference already used").Buttons[0]);
            app.WaitFor<ReturnsAddPage>();
            // Two Returns rows remain, so neither the refused supplier nor the reused reference
            // DC-0412 added one.
            Assert.Equal(2, app.Rows("Returns").Length);
        }

        [Fact]
        public void ProductTheSupplierDoesNotSupplyIsRefused()
        {
            using var app = NewReturn("HARBOUR W", "HW-78");
            app.WaitFor<ReturnsLinesPage>();
            app.Do("tap btnNewScan");
            app.WaitFor<ScanEditReturnItemPage>();
            app.Do("scan 5000112345670");
            app.Do("answer " + app.WaitForAlert("not linked to the selected supplier").Buttons[0]);
            // After the refusal SAVE stays disabled, and no stored return has reference HW-78 even
            // though the return was opened with it.
            Assert.Contains("btnSave: SAVE (disabled)", app.Screen);
            Assert.Empty(app.Rows("Returns", r => (string)r["ReturnRef"] == "HW-78"));
        }
    }
}
