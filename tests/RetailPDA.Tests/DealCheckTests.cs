using Xunit;
using ZENVIVIO.RetailPDA.Views;

namespace RetailPDA.Tests
{
    public class DealCheckTests
    {
        // DealCheckOptions has no entry point in the program: it is opened as a menu would open it
        private static AppSession DealsOfProduct(string tile, string code)
        {
            var app = new AppSession();
            app.Open(() => new DealCheckOptions());
            app.Do("tap " + tile);
            // Waiting for the scan page first means the scan is taken by that page and not by the
            // options page.
            app.WaitFor<DealCheckScanPage>();
            app.Do("scan " + code);
            return app;
        }

        // the deals list's deal is chosen for testing
        private static void ChooseDeal(AppSession app, string deal)
        {
            app.Do("tap DEALS");
            app.WaitFor<DealCheckList>();
            app.Do("tap " + deal);
            app.Do("tap SELECT");
            app.WaitFor<DealCheckTestPage>();
        }

        private static void Test(AppSession app, string alert)
        {
            app.Do("tap TEST");
            app.WaitForAlert(alert);
            // Answering the alert clears it, so the next input goes to the page again.
            app.Do("answer OK");
        }

        [Fact]
        public void CurrentDealsOfAScannedProductListAndABasketMeetingTheDealTriggersIt()
        {
            using var app = DealsOfProduct("cmdCurrentDeals", "5449000000996");
            app.WaitForScreen("row: BUY 3 COLA 330ML CAN FOR 2.50");
            Assert.Contains("row: 6 COLA 330ML CAN FOR 4.50", app.Screen);
            // The cola and chocolate deal is a future deal (see the last test), so the current
            // list leaves it out.
            Assert.DoesNotContain("CHOC BAR 1.50", app.Screen);
            ChooseDeal(app, "BUY 3 COLA 330ML CAN FOR 2.50");

            app.Do("scan 5449000000996");
            // One can plus one 2L does not trigger "BUY 3", but a second can does: 2 cans plus the
            // 2L make 3, so the 2L counts toward that deal.
            app.Do("scan 5449000054227");
            app.WaitForScreen("row: COLA 2L | 1");
            Test(app, "Deal Not Triggered");
            app.Do("scan 5449000000996");
            app.WaitForScreen("row: COLA 330ML CAN | 2");
            Test(app, "Deal Triggered");

            // back (the device's key) to the scan page, which looks products up again
            app.Do("back");
            app.Do("back");
            app.WaitFor<DealCheckScanPage>();
            // The chocolate bar has no active deal.
            app.Do("scan 5000159461122");
            app.WaitForAlert("No matching (ACTIVE) deals");
        }

        [Fact]
        public void TheChosenDealIsTestedAndItsProductsShownWhileTheBasketStays()
        {
            using var app = DealsOfProduct("cmdCurrentDeals", "5449000000996");
            app.WaitForScreen("row: 6 COLA 330ML CAN FOR 4.50");
            ChooseDeal(app, "6 COLA 330ML CAN FOR 4.50");
            // This barcode is not on file, so no basket line is added.
            app.Do("enter entPLUID 5000000000099");
            app.WaitForAlert("Product Not on file");
            app.Do("answer OK");
            for (int i = 0; i < 3; i++)
                app.Do("scan 5449000000996");
            app.WaitForScreen("row: COLA 330ML CAN | 3");
            // Three cans are not enough for the "6 COLA" deal, while six cans (after the lines
            // page) trigger it.
            Test(app, "Deal Not Triggered");

            app.Do("tap ALL");
            app.WaitFor<DealTestLinesPage>();
            app.WaitForScreen("row: 5449000000996 | COLA 330ML CAN");
            Assert.Contains("Internal Promotion ID : 1002", app.Screen);
            // The lines page lists only the cans, which is why the 2L would not count toward this
            // deal.
            Assert.DoesNotContain("COLA 2L", app.Screen);
            app.Do("tap btnBack");
            app.WaitFor<DealCheckTestPage>();
            for (int i = 0; i < 3; i++)
                app.Do("scan 5449000000996");
            app.WaitForScreen("row: COLA 330ML CAN | 6");
            Test(app, "Deal Triggered");
            Assert.Empty(app.Device.Dialogs);
        }

        [Fact]
        public void ARemovedBasketLineIsGoneAndTheTestTestsWhatIsLeft()
        {
            using var app = DealsOfProduct("cmdCurrentDeals", "5449000000996");
            app.WaitForScreen("row: BUY 3 COLA 330ML CAN FOR 2.50");
            ChooseDeal(app, "BUY 3 COLA 330ML CAN FOR 2.50");
            app.Do("scan 5449000000996");
            app.Do("scan 5449000000996");
            app.Do("scan 5449000054227");
            app.WaitForScreen("row: COLA 2L | 1");
            Test(app, "Deal Triggered");

            // The trash removes the can line with both its cans, which leaves the 2L alone, and
            // that is below the three items the deal needs.
            app.Do("tap imgTrash");
            Assert.True(app.Device.WaitFor(() => !app.Screen.Contains("COLA 330ML CAN")), app.Screen);
            Assert.Contains("row: COLA 2L | 1", app.Screen);
            Test(app, "Deal Not Triggered");
        }

        [Fact]
        public void EachKindListsOnlyItsDealsAndAProductWithoutOneIsSaidSo()
        {
            // Under future deals, cola lists the cola and chocolate deal but not the current "BUY
            // 3" deal.
            using var app = DealsOfProduct("cmdFutureDeals", "5449000000996");
            app.WaitForScreen("row: COLA 330ML CAN AND CHOC BAR 1.50");
            Assert.DoesNotContain("row: BUY 3", app.Screen);
            app.Do("tap BACK");
            app.Do("tap cmdInactiveDeals");
            app.WaitFor<DealCheckScanPage>();
            app.Do("scan 5000159461122");
            app.WaitForScreen("row: 4 CHOC BAR 50G FOR 3.00");
            app.Do("tap BACK");

            app.Do("tap cmdExpiredDeals");
            app.WaitFor<DealCheckScanPage>();
            app.Do("scan 5000159461122");
            // The chocolate bar has no expired deal, but the 2L found by description does.
            app.WaitForAlert("No matching (EXPIRED) deals");
            app.Do("answer OK");
            // DESC looks the product up by description instead of a scan. Selecting a result goes
            // back to the scan page, which lists that product's deals.
            app.Do("tap DESC");
            app.Do("enter entPLUDesc COLA");
            app.Do("tap COLA 2L");
            app.Do("tap SELECT");
            app.WaitFor<DealCheckScanPage>();
            app.WaitForScreen("row: 2 COLA 2L FOR 4.00");
        }
    }
}
