/*
 * Covers the pricing options. Price check looks products up by barcode, by short code or through a
 * selection list when a code matches several products. Scan export collects scanned products with
 * their quantities, and a reduction records its reason, labels and barcode and sends a print job.
 * Results come from screen text, the page's view model or the Reductions and PrintJobs tables.
 */
using System.Linq;
using Xamarin.Forms;
using Xunit;
using ZENVIVIO.RetailPDA.Models;
using ZENVIVIO.RetailPDA.ViewModels;
using ZENVIVIO.RetailPDA.Views;

namespace RetailPDA.Tests
{
    public class PricingTests
    {
        [Fact]
        public void PriceCheckShowsAScannedProductOneNamedByItsPLOFCodeAndNotOnFileForAnUnknownCode()
        {
            using var app = new AppSession();
            app.Do("tap Pricing");
            app.Do("tap cmdPriceCheck");
            var page = app.WaitFor<PriceCheckProto>();
            app.Do("scan 5449000054227");
            app.WaitForScreen("COLA 2L");
            Assert.Contains("2.49", app.Screen);
            Assert.Contains("HARBOUR W", app.Screen);

            // Field 1 takes the typed code, and K submits it. 4242 matches no product.
            app.Do("type 1 4242");
            app.Do("tap K");
            app.WaitForScreen("NOT ON FILE!");

            // the PLOF code of one product names it
            app.Do("type 1 101");
            app.Do("tap K");
            app.WaitForScreen("MILK 1L");
        }

        [Fact]
        public void PriceCheckOffersEveryProductACodeMatchesAndShowsTheChosenOne()
        {
            using var app = new AppSession();
            app.Do("tap Pricing");
            app.Do("tap cmdPriceCheck");
            app.WaitFor<PriceCheckProto>();
            app.Do("scan 5099999000015");
            // A barcode that matches several products opens the selection list, which states the
            // field it matched on.
            app.WaitFor<ProductSelectionListPage>();
            Assert.Contains("Matched by : Barcode", app.Screen);
            Assert.Contains("COLA 330ML CAN", app.Screen);
            app.Do("tap COLA 2L");
            app.Do("tap btnProductSelectionConfirm");
            app.WaitFor<PriceCheckProto>();
            app.WaitForScreen("COLA 2L");
            Assert.Contains("2.49", app.Screen);
        }

        [Fact]
        public void ScanExportListsScannedProductsWithTheirQuantities()
        {
            using var app = new AppSession();
            app.Do("tap Pricing");
            app.Do("tap cmdLabelling");
            app.WaitFor<ProductScanPage>();
            app.Do("scan 5000112345670");
            app.WaitForScreen("MILK 1L");
            app.Do("enter entQuantity 3");
            app.Do("enter entPLUID 5449000000996");
            app.WaitForScreen("COLA 330ML CAN");
            app.Do("enter entQuantity 12");
            app.Do("scan 4242");
            app.WaitForScreen("NOT ON FILE!");
            // Completing the quantity after an unknown code adds no entry.
            app.Do("complete entQuantity");

            var lines = app.Device.Run(() => ((ProductScanViewModel)app.Page.BindingContext).PValues.Select(l => l.Description + "=" + l.ScanQuantity).ToList());
            // Only the two products found are listed, each with the quantity entered after its
            // scan.
            Assert.Equal(new[] { "MILK 1L=3", "COLA 330ML CAN=12" }, lines);
        }

        [Fact]
        public void ReductionRecordsTheReducedPriceAndItsLabelBarcode()
        {
            using var app = new AppSession();
            app.Do("tap Pricing");
            app.Do("tap cmdPriceReduction");
            app.WaitFor<PriceReductionPage>();
            app.Do("pick pckScanType Damaged");
            app.Do("scan 5000112345670");
            app.WaitForScreen("MILK 1L");
            app.Do("enter entNewPrice 1.50");
            app.Do("tap btnReduce");
            app.Do("answer " + app.WaitForAlert("new price is lower than old price").Buttons[0]);
            // The first price is refused, and no reduction row is written.
            Assert.Empty(app.Rows("Reductions"));

            app.Do("enter entNewPrice 0.99");
            app.Do("type entLabelsToPrint 2");
            app.Do("tap btnReduce");
            app.WaitForScreen("Reduction recorded");
            var reduction = Assert.Single(app.Rows("Reductions"));
            Assert.Equal("Damaged", reduction["Reason"]);
            Assert.Equal("2", reduction["LabelsToPrint"]);
            Assert.Equal("94000995000112345670", reduction["LabelBarcode"]);
            Assert.Equal("0.99", reduction["ReducedSellPrice"]);
            Assert.Equal("True", reduction["Printed"]);
            // The recorded reduction is marked printed, and a single print job carries the same
            // label barcode.
            Assert.Equal("94000995000112345670", Assert.Single(app.Rows("PrintJobs"))["LabelBarcode"]);
        }
    }
}
