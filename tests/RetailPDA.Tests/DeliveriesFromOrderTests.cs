/*
 * Drives the app through deliveries booked against an authorised order, using the seeded order
 * ORD0000002 of HARBOUR W. Each test opens the order's delivery, scans products against it and
 * then checks the comparison lists, the reopened delivery or the authorisation. Results are
 * checked both on the rendered screen text and in the server's tables through app.Rows. The
 * helpers must run in order: StartDelivery leaves the scan page open, and Deliver expects to be on
 * it.
 */
using System.IO;
using Xunit;
using ZENVIVIO.RetailPDA.Views;

namespace RetailPDA.Tests
{
    public class DeliveriesFromOrderTests
    {
        // the seeded authorised order ORD0000002 of HARBOUR W: 2 outers COLA 330ML CAN, 3 COLA 2L, 1 CHOC BAR 50G
        private static void StartDelivery(AppSession app)
        {
            // Walks the menus from Deliveries through the against-order and wholesaler options to
            // the list of orders awaiting delivery.
            app.Go<OrdersForDeliveriesListPage>("Deliveries", "cmdDelsAgainstOrder", "cmdDelsWholesaler");
            app.WaitForScreen("row: ORD0000002 | 02/12/26 | HARBOUR W | 3  [selected]");
            app.Do("tap SELECT");
            app.WaitFor<OrderDeliveryAddPage>();
            // The reference HW-1 typed here is the one the second test later finds on the server
            // when the delivery is reopened.
            app.Do("enter entDeliveryRef HW-1");
            app.Do("tap CONFIRM");
            app.WaitFor<DeliveryLinesPage>();
            app.Do("tap ADD");
            app.WaitFor<DeliveryNonOrderScanEditItemPage>();
        }

        // scans a product, saves its delivered outers, and waits for the page to clear for the next scan
        private static void Deliver(AppSession app, string code, string description, string outers)
        {
            app.Do("scan " + code);
            app.WaitForScreen("lblDescription: " + description);
            app.Do("type entOuters " + outers);
            app.Do("tap btnSave");
            // If the description never clears, the current screen text becomes the failure
            // message.
            Assert.True(app.Device.WaitFor(() => !app.Screen.Contains(description)), app.Screen);
        }

        [Fact]
        public void AnOrdersDeliveryWithALineShortAndAProductNotOrderedIsComparedAndAuthorised()
        {
            using var app = new AppSession();
            StartDelivery(app);
            app.Do("scan 5449000054227");
            app.WaitForScreen("lblDescription: COLA 2L");
            // The order's own quantity for COLA 2L, 3 outers, is shown next to the outers being
            // delivered.
            Assert.Contains("entOutersOrder = \"3\"", app.Screen);
            Assert.Contains("pickerPackSizes = \"Case of 6\"", app.Screen);
            app.Do("type entOuters 2");
            app.Do("tap btnSave");
            // Only 2 of the 3 ordered outers are delivered, which makes this the short line.
            Assert.True(app.Device.WaitFor(() => !app.Screen.Contains("COLA 2L")), app.Screen);
            Deliver(app, "5449000000996", "COLA 330ML CAN", "2");
            Deliver(app, "5000159461122", "CHOC BAR 50G", "1");
            Deliver(app, "5000159461139", "CHOC BAR 4 PACK", "1");

            app.Do("tap btnDeliveredNotOrdered");
            app.WaitFor<DeliveryFromOrderMatchList>();
            app.WaitForScreen("Delivered But Not Ordered");
            // CHOC BAR 4 PACK is on no line of the order, so it is the only row listed before the
            // dismiss button.
            app.WaitForScreen("row: CHOC BAR 4 PACK | 1 | 0\n  9 button btnDismissModal");
            app.Do("tap btnDismissModal");
            app.Do("tap btnDeliveredWrongQty");
            app.WaitFor<DeliveryFromOrderQtyComparisonList>();
            // COLA 2L is the only row because every other ordered product was delivered in full:
            // COLA 330ML CAN 2 of 2 and CHOC BAR 50G 1 of 1.
            app.WaitForScreen("Del Outers\n    4 row: COLA 2L | 3 | 2\n  5 button btnDismissModal");
            app.Do("tap COLA 2L");
            app.WaitForScreen("Deliv Units\n    6 row: 5449000054227 | CASE6 | CASE6 | 0 | 0\n");
            app.Do("tap btnDismissModal");

            app.Do("tap btnBack");
            app.WaitFor<DeliveryLinesPage>();
            app.Do("tap btnBack");
            // Once it has lines, the order's row in the list shows the delivery number DEL0000003.
            app.WaitForScreen("ORD0000002 | 02/12/26 | HARBOUR W | 3 | DEL0000003");
            app.Do("tap AUTH");
            app.Do("answer YES");
            app.WaitForAlert("Delivery successfully authorised");
            // An authorised order no longer appears in the list of orders awaiting delivery.
            Assert.DoesNotContain("ORD0000002", app.Screen);

            var delivery = Assert.Single(app.Rows("Deliveries", r => r["OrderID"].ToString() == "ORD0000002"));
            Assert.Equal(("DEL0000003", "HARBOUR W", "HW-1", "AUTHORISED"),
                (delivery["DeliveryID"].ToString(), delivery["SupplierID"].ToString(), delivery["DeliveryRef"].ToString(), delivery["Status"].ToString()));
            // There are four lines because each of the four scans above was saved as its own line,
            // including the product that was not ordered.
            Assert.Equal(4, app.Rows("DeliveryLines", r => r["DeliveryID"].ToString() == "DEL0000003").Length);
            Assert.Equal("DELIVERED", app.Rows("Orders", r => r["OrderID"].ToString() == "ORD0000002")[0]["Status"]);
            // Authorising books stock. 2 outers of the Case of 6 put 12 units of COLA 2L in, and
            // the expected 48 depends on the seeded stock.
            Assert.Equal("48", app.Rows("PLUs", r => r["PLUID"].ToString() == "5449000054227")[0]["UnitsInStock"]);
        }

        [Fact]
        public void AStartedDeliveryIsReopenedWithItsReferenceAndListsWhatIsStillToBeDelivered()
        {
            using var app = new AppSession();
            StartDelivery(app);
            Deliver(app, "5449000054227", "COLA 2L", "3");
            app.Do("tap btnBack");
            app.WaitFor<DeliveryLinesPage>();
            app.Do("tap btnBack");
            app.WaitForScreen("HARBOUR W | 3 | DEL0000003");

            app.Do("tap SELECT");
            // The reopened delivery already holds COLA 2L with its 3 outers saved before leaving.
            app.WaitForScreen("row: COLA 2L | 0.00 | 3");
            app.Do("tap ADD");
            app.WaitFor<DeliveryNonOrderScanEditItemPage>();
            app.Do("tap btnToBeDelivered");
            app.WaitFor<DeliveryFromOrderMatchList>();
            app.WaitForScreen("To Be Delivered");
            // COLA 2L is missing here because all 3 of its ordered outers were delivered, so only
            // the other two ordered products remain.
            app.WaitForScreen("row: COLA 330ML CAN | 2 | 0\n    9 row: CHOC BAR 50G | 1 | 0\n  10 button");
            app.Do("tap btnDismissModal");

            // A fresh log captures only the requests sent from this point on.
            app.Server.Log = new StringWriter();
            Deliver(app, "5449000000996", "COLA 330ML CAN", "2");
            // The save sends the reference entered when the delivery was first created, so the
            // reopened delivery kept it.
            Assert.Contains("DeliveryRef=\"HW-1\"", app.Server.Log.ToString());
            // There are two lines: COLA 2L from before the reopen and COLA 330ML CAN now.
            Assert.Equal(2, app.Rows("DeliveryLines", r => r["DeliveryID"].ToString() == "DEL0000003").Length);
        }

        [Fact]
        public void AnOrderWithoutADeliveryIsNotAuthorised()
        {
            using var app = new AppSession();
            app.Go<OrdersForDeliveriesListPage>("Deliveries", "cmdDelsAgainstOrder", "cmdDelsWholesaler");
            app.WaitForScreen("ORD0000002");
            app.Do("tap AUTH");
            app.Do("answer YES");
            app.WaitForAlert("You must add items to a delivery on this order before authorizing");
            // The refused authorisation leaves the order's status on the server unchanged.
            Assert.Equal("AUTHORISED", app.Rows("Orders", r => r["OrderID"].ToString() == "ORD0000002")[0]["Status"]);
        }
    }
}
