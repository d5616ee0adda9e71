/*
 * Drives the ordering pages: creating an order for a supplier, adding, editing and removing lines,
 * refusing a product of another supplier, and handling a line the server refuses. AddLine scans
 * and saves one line and expects the scan page to be open. Lines reads an order's lines from the
 * server's OrderLines table.
 */
using System.Linq;
using Xunit;
using ZENVIVIO.RetailPDA.Views;

namespace RetailPDA.Tests
{
    public class OrdersTests
    {
        // scans a product of the order's supplier, checks its margin (% of the unit price) and saves its outers
        private static void AddLine(AppSession app, string scan, string description, string margin, string outers)
        {
            app.Do("scan " + scan);
            app.WaitForScreen("lblDescription: " + description);
            // The trailing newline makes the margin match exactly, so 55 does not also match 55.5.
            Assert.Contains("lblMargin: " + margin + "\n", app.Screen);
            app.Do("type entOuters " + outers);
            app.Do("tap btnSave");
            // An empty PLU field means the save finished and the page is ready for the next scan.
            app.WaitForScreen("entPLUID = \"\"");
        }

        private static System.Data.DataRow[] Lines(AppSession app, string orderID) => app.Rows("OrderLines", r => (string)r["OrderID"] == orderID);

        [Fact]
        public void AnOrderIsCreatedWithTwoProductsTotalledAndAuthorised()
        {
            using var app = new AppSession();
            app.Go<OrderListPage>("Orders", "cmdOrdWholesaler");
            // ORD0000001 is the seeded wholesaler order.
            app.WaitForScreen("ORD0000001 | 08/12/26 | 2 | HARBOUR W");
            app.Do("tap btnAddOrder");
            app.WaitForScreen("HARBOUR W | Harbour Wholesale");
            app.Do("type entOrderRef XMAS 26");
            app.Do("tap btnCreateOrder");
            app.WaitFor<OrderLinesPage>();
            app.Do("tap btnNewScan");
            app.WaitFor<OrderScanItemPage>();
            AddLine(app, "5449000000996", "COLA 330ML CAN", "55", "2");
            AddLine(app, "5000159461122", "CHOC BAR 50G", "55", "1");
            app.Do("tap btnBack");
            app.WaitForScreen("COLA 330ML CAN | 0 | 2");
            app.Do("tap btnOrderTotals");
            app.WaitFor<OrderTotalsPage>();
            // Outers total 2 + 1 = 3. Both lines are CASE24, so units total 2×24 + 1×24 = 72,
            // across 2 lines.
            Assert.Contains("Outs:\n  11 label: 3\n  12 label: Units:\n  13 label: 72.00\n  14 label: Lines:\n  15 label: 2", app.Screen);
            app.Do("tap btnDismissModal");
            app.Do("tap btnBack");
            // The new order is dated today, so the expected date is rebuilt in dd/MM/yy form.
            app.WaitForScreen("ORD0000003 | 10/12/26 | 3 | HARBOUR W".Replace("10/12/26", System.DateTime.Now.ToString("dd/MM/yy")));
            app.Do("tap ORD0000003");
            app.Do("tap btnAuthorizeOrder");
            app.Do("answer YES");
            app.Do("answer " + app.WaitForAlert("Order successfully authorised").Buttons[0]);
            // An authorised order drops out of the list.
            Assert.DoesNotContain("ORD0000003", app.Screen);

            var order = app.Rows("Orders", r => (string)r["OrderID"] == "ORD0000003").Single();
            Assert.Equal(("HARBOUR W", "XMAS 26", "AUTHORISED"), ((string)order["SupplierID"], (string)order["OrderRef"], (string)order["Status"]));
            // Each line keeps the pack size and cost taken from the product's supplier record.
            Assert.Equal(new[] { "5449000000996 CASE24 2 10.80", "5000159461122 CASE24 1 9.60" },
                Lines(app, "ORD0000003").Select(l => l["PLUID"] + " " + l["PLUOuterSizeID"] + " " + l["Outers"] + " " + l["Cost"]));
        }

        [Fact]
        public void AnUnknownSupplierCodeIsRefusedAndOneMatchIsTaken()
        {
            using var app = new AppSession();
            app.Go<OrderListPage>("Orders", "cmdOrdLocal");
            app.Do("tap btnAddOrder");
            app.Do("enter entSupplier XYZ");
            app.Do("answer " + app.WaitForAlert("No Supplier Found No matching suppliers").Buttons[0]);
            // Until a supplier is assigned, the order cannot be created.
            Assert.DoesNotContain("btnCreateOrder", app.Screen);
            app.Do("enter entSupplier LOCAL");
            app.WaitForScreen("lblSuppAssignedVal: Local Farm Produce");
            Assert.Contains("entOrderRef", app.Screen);
            Assert.Contains("btnCreateOrder", app.Screen);
        }

        [Fact]
        public void ALineIsAddedEditedAndRemovedAndAProductOfAnotherSupplierIsRefused()
        {
            using var app = new AppSession();
            app.Go<OrderListPage>("Orders", "cmdOrdLocal");
            app.Do("tap btnAddOrder");
            // Completing the supplier field while it is empty offers a list to pick from.
            app.Do("complete entSupplier");
            app.Do("tap LOCALFARM");
            app.Do("tap btnSupplierConfirm");
            app.Do("type entOrderRef FARM");
            app.Do("tap btnCreateOrder");
            app.Do("tap btnNewScan");
            app.WaitFor<OrderScanItemPage>();
            app.Do("scan 5449000000996");
            // COLA 330ML CAN is a HARBOUR W product, so a LOCALFARM order refuses it.
            app.Do("answer " + app.WaitForAlert("PLU cannot be added to Order").Buttons[0]);
            AddLine(app, "5012345678900", "WHITE SLICED PAN 800G", "45", "4");
            AddLine(app, "2100001000000", "LOOSE BANANAS", "50", "3");
            // The new order is ORD0000003, after the two seeded orders.
            Assert.Equal(new[] { "4", "3" }, Lines(app, "ORD0000003").Select(l => (string)l["Outers"]));

            app.Do("tap btnBack");
            app.WaitForScreen("WHITE SLICED PAN 800G | 0 | 4");
            app.Do("tap WHITE SLICED PAN 800G");
            app.Do("tap btnEditLine");
            app.WaitForScreen("entOuters = \"4\"");
            app.Do("type entOuters 5");
            app.Do("tap btnSave");
            // Answering REPLACE sets the line to the 5 typed, rather than adding it to the 4
            // already there.
            app.Do("answer REPLACE");
            // The bananas' row is first and selected, and the bread's row follows at element 8,
            // which puts its bin at element 9.
            app.WaitForScreen("6 row: LOOSE BANANAS | 0 | 3 | [TrashRemove]  [selected]\n      7 tile: [TrashRemove]\n    8 row: WHITE SLICED PAN 800G | 0 | 5");
            Assert.Equal(new[] { "5", "3" }, Lines(app, "ORD0000003").Select(l => (string)l["Outers"]));

            // the bin of the second row removes that row's line, not the selected one
            app.Do("tap 9");
            app.Do("answer YES");
            // Removing the line happens asynchronously, so the test waits for the server to reach
            // one line.
            Assert.True(app.Device.WaitFor(() => Lines(app, "ORD0000003").Length == 1));
            Assert.Equal("2100001000000", Lines(app, "ORD0000003").Single()["PLUID"]);
            // Removing a line leaves the order's reference untouched.
            Assert.Equal("FARM", app.Rows("Orders", r => (string)r["OrderID"] == "ORD0000003").Single()["OrderRef"]);
        }

        [Fact]
        public void ALineTheServerRefusesLeavesThePageUsable()
        {
            using var app = new AppSession();
            app.Go<OrderListPage>("Orders", "cmdOrdWholesaler");
            app.Do("tap ORD0000001");
            app.Do("tap btnEditOrder");
            app.WaitForScreen("CHOC BAR 4 PACK | 0 | 2");
            app.Do("tap btnNewScan");
            app.WaitFor<OrderScanItemPage>();
            app.Do("scan 5449000000996");
            app.WaitForScreen("lblDescription: COLA 330ML CAN");
            // Authorising the order on the server after the product is loaded makes the server
            // refuse the save below.
            lock (app.Server)
                app.Server.Table("Orders").Rows[0]["Status"] = "AUTHORISED"; // authorised meanwhile on the back office
            app.Do("type entOuters 2");
            app.Do("tap btnSave");
            app.Do("answer OK");
            app.Do("enter entPLUID 5000159461122");
            app.WaitForScreen("lblDescription: CHOC BAR 50G");
            // The refused line was not stored, the seeded line is alone, and the page still
            // accepted the next product.
            Assert.Single(Lines(app, "ORD0000001"));
        }
    }
}
