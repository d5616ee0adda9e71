/*
 * Runs store setup in its scan-only and scan-and-price modes, putting scanned or keyed products on
 * a shelf and checking the label, PLU and not-found rows. OnShelf starts the chosen mode from the
 * Store Setup menu, enters a shelf ID, and waits for the scan page titled with that shelf. The
 * last test enters its shelf by hand so it can first try an empty one.
 */
using Xunit;
using ZENVIVIO.RetailPDA.Models;
using ZENVIVIO.RetailPDA.Views;

namespace RetailPDA.Tests
{
    public class StoreSetupTests
    {
        private static AppSession OnShelf(GlobalData.StoreSetupType mode, string shelf)
        {
            var app = new AppSession();
            // Any mode other than Scan opens the scan-and-price command.
            app.Go<StoreSetupShelfEntryPage>("Store Setup", mode == GlobalData.StoreSetupType.Scan ? "cmdStoreSetupScanOnly" : "cmdStoreSetupScanAndPrice");
            app.Do("type entShelfID " + shelf);
            app.Do("tap btnStoreSetupNext");
            app.WaitForScreen("Store Setup -Shelf " + shelf);
            return app;
        }

        [Fact]
        public void ScanOnlyPutsScannedProductsOnTheShelfAndActivatesAnInactiveOne()
        {
            using var app = OnShelf(GlobalData.StoreSetupType.Scan, "12");
            app.Do("scan 5000159461122");
            app.WaitForScreen("5000159461122 | CHOC BAR 50G");
            app.Do("scan 5000000000017");
            app.WaitForScreen("5000000000017 | LEMONADE 500ML");
            // Each of the two scans adds one shelf label row for shelf 12, stored with PDAID 027.
            Assert.Equal(2, app.Rows("StoreSetupShelfLabels", r => (string)r["ShelfID"] == "12" && (string)r["PDAID"] == "027").Length);
            // Scanning the inactive lemonade sets IsActive to True. Scan-only asks for no price,
            // and the stored price reads 1.19.
            Assert.Equal("True", app.Rows("PLUs", r => (string)r["PLUID"] == "5000000000017")[0]["IsActive"]);
            Assert.Equal("1.19", app.Rows("PLUs", r => (string)r["PLUID"] == "5000000000017")[0]["Price"]);
        }

        [Fact]
        public void ScanAndPriceRecordsTheEnteredPriceAndAWholePriceStaysWhole()
        {
            using var app = OnShelf(GlobalData.StoreSetupType.ScanAndEnterPrice, "7");
            app.Do("scan 5449000054227");
            app.WaitFor<StoreSetupEnterPrice>();
            // The price page offers 2.49. The typed 2.00 is stored as "2.00" in both the PLU's
            // Price and the label's NewPrice, not shortened to a whole number.
            app.WaitForScreen("entPrice = \"2.49\"");
            app.Do("type entPrice 2.00");
            app.Do("tap btnConfirmPrice");
            app.WaitForScreen("5449000054227 | COLA 2L");
            Assert.Equal("2.00", app.Rows("PLUs", r => (string)r["PLUID"] == "5449000054227")[0]["Price"]);
            Assert.Equal("2.00", app.Rows("StoreSetupShelfLabels", r => (string)r["ShelfID"] == "7")[0]["NewPrice"]);

            // scanned again, the whole price is offered and kept as it is
            app.Do("scan 5449000054227");
            app.WaitFor<StoreSetupEnterPrice>();
            app.WaitForScreen("entPrice = \"2.00\"");
            app.Do("tap btnConfirmPrice");
            app.WaitFor<StoreSetupScanPage>();
            // The second label, LabelNo 2, may be written after the scan page is back, so the test
            // polls for it rather than reading once.
            Assert.True(app.Device.WaitFor(() => app.Rows("StoreSetupShelfLabels", r => (string)r["LabelNo"] == "2").Length == 1));
            Assert.Equal("2.00", app.Rows("PLUs", r => (string)r["PLUID"] == "5449000054227")[0]["Price"]);
        }

        [Fact]
        public void AKeyedProductOfTheSetupListIsSetUpAndPutOnTheShelf()
        {
            using var app = OnShelf(GlobalData.StoreSetupType.Scan, "3");
            // Keyed as an entry rather than scanned, the code still gets a single PLU row, priced
            // 1.79 in group G03.
            app.Do("enter entPLUID 5000112345700");
            app.WaitForScreen("5000112345700 | ORANGE JUICE 1L");
            var plu = app.Rows("PLUs", r => (string)r["PLUID"] == "5000112345700");
            Assert.Single(plu);
            Assert.Equal("1.79", plu[0]["Price"]);
            Assert.Equal("G03", plu[0]["GroupID"]);
        }

        [Fact]
        public void AShelfIsRequiredAndAnUnknownCodeIsRecordedAsNotFound()
        {
            using var app = new AppSession();
            app.Go<StoreSetupShelfEntryPage>("Store Setup", "cmdStoreSetupScanOnly");
            app.Do("tap btnStoreSetupNext");
            // Next with an empty shelf raises Missing Shelf ID, and the page stays on shelf entry
            // until a shelf is typed.
            app.Do("answer " + app.WaitForAlert("Missing Shelf ID").Buttons[0]);
            app.Do("type entShelfID 5");
            app.Do("tap btnStoreSetupNext");
            app.WaitFor<StoreSetupScanPage>();
            app.Do("scan 5099999999990");
            app.Do("answer " + app.WaitForAlert("Product not on file").Buttons[0]);
            var notFound = app.Rows("StoreSetupPLUNotFound");
            Assert.Single(notFound);
            Assert.Equal("5099999999990", notFound[0]["PLUID"]);
            Assert.Equal("5", notFound[0]["ShelfID"]);
            // The unknown code is stored once in StoreSetupPLUNotFound with shelf 5, and no label
            // is created for it.
            Assert.Empty(app.Rows("StoreSetupShelfLabels"));
        }
    }
}
