/*
 * Exercises deliveries that are not tied to an order. One test creates a delivery and authorises
 * it; the others edit and remove lines of the seeded LOCALFARM delivery DEL0000001, handle codes
 * that are unknown or belong to another supplier, and set up a product from the scan page. Screen
 * text and server tables are both checked, and Cell reads a single value from the first server row
 * whose key column matches.
 */
using Xunit;
using ZENVIVIO.RetailPDA.Views;

namespace RetailPDA.Tests
{
    public class DeliveriesTests
    {
        /// <summary>
        /// This reads the first matching row, so it throws if no row matches.
        /// </summary>
        private static string Cell(AppSession app, string table, string key, string value, string column) =>
            app.Rows(table, r => r[key].ToString() == value)[0][column].ToString();

        // the scanned product with its quantities saved: the page clears for the next scan
        private static void Save(AppSession app, string description)
        {
            // The save is judged done when the product's description disappears, meaning the page
            // has cleared for the next scan.
            app.Do("tap btnSave");
            Assert.True(app.Device.WaitFor(() => !app.Screen.Contains(description)), app.Screen);
        }

        // the scan page of the open delivery from LOCALFARM
        private static AppSession LocalFarmScanPage()
        {
            // The session is returned undisposed, and each caller owns it through a using
            // declaration.
            var app = new AppSession();
            app.Go<DeliveryNonOrderListPage>("Deliveries", "cmdNonOrderDels");
            app.Do("tap LOCALFARM");
            app.Do("tap EDIT");
            app.Do("tap ADD");
            app.WaitFor<DeliveryNonOrderScanEditItemPage>();
            return app;
        }

        [Fact]
        public void ReceivedDeliveryOfTwoProductsIsAuthorisedAndTheStockFollows()
        {
            using var app = new AppSession();
            app.Go<DeliveryNonOrderListPage>("Deliveries", "cmdNonOrderDels");
            app.Do("tap NEW");
            app.Do("enter entSupplier NOSUCH");
            // The unknown supplier code is refused, and the alert is dismissed with its first
            // button.
            app.Do("answer " + app.WaitForAlert("No Supplier Found").Buttons[0]);
            app.Do("enter entSupplier HARB");
            // The partial code HARB finds a single supplier, which is then assigned.
            app.WaitForScreen("lblSuppAssignedVal: Harbour Wholesale");
            app.Do("type entDeliveryRef INV-77");
            app.Do("tap CONFIRM");
            app.WaitFor<DeliveryLinesPage>();

            app.Do("tap ADD");
            app.WaitFor<DeliveryNonOrderScanEditItemPage>();
            app.Do("scan 5449000000996");
            app.WaitForScreen("lblDescription: COLA 330ML CAN");
            // The pack size and cost come from the product's record for this supplier without
            // being typed.
            Assert.Contains("pickerPackSizes = \"Case of 24\"", app.Screen);
            Assert.Contains("entCost = \"10.80\"", app.Screen);
            Assert.Contains("entMargin: 44.09%", app.Screen);
            app.Do("type entOuters 2");
            Save(app, "COLA 330ML CAN");
            app.Do("enter entPLUID 5000159461122");
            app.WaitForScreen("lblDescription: CHOC BAR 50G");
            app.Do("type entOuters 1");
            app.Do("type entUnits 3");
            Save(app, "CHOC BAR 50G");
            app.Do("tap Back");
            // CHOC BAR 50G was saved with 1 outer and 3 units. The line shows the units first and
            // then the outers, as COLA 330ML CAN shows 0.00 units and 2 outers.
            app.WaitForScreen("CHOC BAR 50G | 3.00 | 1");
            Assert.Contains("COLA 330ML CAN | 0.00 | 2", app.Screen);

            app.Do("tap TOTALS");
            app.WaitFor<DeliveryTotalsPage>();
            Assert.Contains("label: 75.00", app.Screen);
            Assert.Contains("label: 71.55", app.Screen);
            app.Do("tap DISMISS");
            app.Do("tap btnBack");
            app.WaitForScreen("HARBOUR W | 2");
            app.Do("tap HARBOUR W");
            app.Do("tap AUTH");
            app.Do("answer YES");
            app.WaitForAlert("Delivery successfully authorised");

            var delivery = Assert.Single(app.Rows("Deliveries", r => r["DeliveryRef"].ToString() == "INV-77"));
            // A delivery raised without an order is stored with an empty OrderID.
            Assert.Equal(("HARBOUR W", "AUTHORISED", ""), (delivery["SupplierID"].ToString(), delivery["Status"].ToString(), delivery["OrderID"].ToString()));
            var lines = app.Rows("DeliveryLines", r => r["DeliveryID"] == delivery["DeliveryID"]);
            Assert.Equal(2, lines.Length);
            // Authorising adds the delivered quantities to stock: 2 outers of COLA 330ML CAN, and
            // 1 outer plus 3 units of CHOC BAR 50G.
            Assert.Equal("144", Cell(app, "PLUs", "PLUID", "5449000000996", "UnitsInStock"));
            Assert.Equal("147", Cell(app, "PLUs", "PLUID", "5000159461122", "UnitsInStock"));
            // Once authorised, the delivery drops out of the list of open deliveries.
            Assert.DoesNotContain("HARBOUR W", app.Screen);
        }

        [Fact]
        public void ALineIsEditedWithTheNewQuantityAddedAndAnotherRemoved()
        {
            using var app = new AppSession();
            app.Go<DeliveryNonOrderListPage>("Deliveries", "cmdNonOrderDels");
            app.Do("tap LOCALFARM");
            app.Do("tap EDIT");
            app.WaitForScreen("LOOSE BANANAS | 12.00 | 0");
            app.Do("tap LOOSE BANANAS");
            app.Do("tap EDIT");
            app.WaitForScreen("entUnits = \"12\"");
            app.Do("type entUnits 6");
            app.Do("tap btnSave");
            // Answering ADD adds the 6 newly typed units to the line's existing 12, giving 18.
            // Replacing would have given 6.
            app.Do("answer ADD");
            app.WaitFor<DeliveryLinesPage>();
            app.WaitForScreen("LOOSE BANANAS | 18.00 | 0");
            // RecordID 2 is the seeded bananas line of this delivery.
            Assert.Equal("18", Cell(app, "DeliveryLines", "RecordID", "2", "Units"));

            // the bin of the bread's row, while the bananas' row is selected
            Assert.Contains("LOOSE BANANAS | 18.00 | 0 | [TrashRemove]  [selected]", app.Screen);
            // Element 9 is the bin on the bread's row. The assertion above proves that the
            // bananas' row, not the bread's, is the selected one.
            app.Do("tap 9");
            app.Do("answer " + app.WaitForAlert("-WHITE SLICED PAN 800G-").Buttons[0]);
            Assert.True(app.Device.WaitFor(() => !app.Screen.Contains("WHITE SLICED PAN")), app.Screen);
            // Only the bananas line is left, which shows the bin removed its own row's line rather
            // than the selected one.
            var line = Assert.Single(app.Rows("DeliveryLines", r => r["DeliveryID"].ToString() == "DEL0000001"));
            Assert.Equal("2100001000000", line["PLUID"]);
        }

        [Fact]
        public void AnUnknownCodeIsOfferedToProductSetupAndAnotherSuppliersProductIsRefused()
        {
            using var app = LocalFarmScanPage();
            app.Do("scan 5099999999990");
            // Declining product setup leaves the scan page without any product loaded.
            app.Do("answer NO");
            Assert.DoesNotContain("lblDescription", app.Screen);

            app.Do("scan 5099999999990");
            app.Do("answer YES");
            app.WaitFor<ProductSetupView>();
            app.WaitForScreen("New Product - 5099999999990");
            app.Do("tap CANCEL");
            app.WaitFor<DeliveryNonOrderScanEditItemPage>();

            app.Do("scan 5000112345670");
            // A known product whose supplier is not LOCALFARM is refused rather than added.
            app.Do("answer " + app.WaitForAlert("not currently linked to the selected supplier").Buttons[0]);
            Assert.DoesNotContain("MILK 1L", app.Screen);
            // The two seeded lines are all that remain, and the cancelled setup created no PLU.
            Assert.Equal(2, app.Rows("DeliveryLines", r => r["DeliveryID"].ToString() == "DEL0000001").Length);
            Assert.Empty(app.Rows("PLUs", r => r["PLUID"].ToString() == "5099999999990"));
        }

        [Fact]
        public void AProductSetUpFromADeliveryIsLookedUpAndCountedIn()
        {
            using var app = LocalFarmScanPage();
            app.Do("scan 5391234567892");
            app.Do("answer YES");
            app.WaitFor<ProductSetupView>();
            app.Do("enter entDescriptionProductSetup NEW CRISPS 40G");
            // Field 5 takes the cost and field 9 the price, as GapCheckTests confirms from the
            // stored PLU.
            app.Do("enter 5 0.50");
            app.Do("enter 9 1.20");
            app.Do("tap ...");
            app.Do("tap Soft Drinks");
            app.Do("tap CONFIRM");
            app.Do("tap ..");
            app.Do("enter entSupplier LOCAL");
            app.Do("tap btnBack");
            // The chosen supplier's name must be showing before Save is tapped.
            app.WaitForScreen("label: Local Farm Produce");
            app.Do("tap Save");
            app.WaitFor<DeliveryNonOrderScanEditItemPage>();
            app.WaitForScreen("lblDescription: NEW CRISPS 40G");
            app.Do("type entUnits 6");
            Save(app, "NEW CRISPS 40G");
            // The new product was added to the delivery with the 6 units typed for it.
            Assert.Single(app.Rows("DeliveryLines", r => r["DeliveryID"].ToString() == "DEL0000001" && r["PLUID"].ToString() == "5391234567892"));
        }
    }
}
