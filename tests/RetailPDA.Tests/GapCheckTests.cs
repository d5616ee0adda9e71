/*
 * Covers the gap check scan page. A scanned product can get a label request or a recorded shelf
 * count, a description search needs at least three letters, and an unknown code can be set up as a
 * new product. Each action is checked against the server tables LabelRequests, GapChecks and PLUs.
 */
using Xunit;
using ZENVIVIO.RetailPDA.Views;

namespace RetailPDA.Tests
{
    public class GapCheckTests
    {
        [Fact]
        public void ScannedProductGetsALabelAndItsGapCheckIsRecorded()
        {
            using var app = new AppSession();
            app.Go<GapCheckScanPage>("Gap Check");
            app.Do("scan 5000112345670");
            app.WaitForScreen("MILK 1L");
            // 48 matches the UnitsInStock that is later stored with the gap check.
            Assert.Contains("48 / 0", app.Screen);
            Assert.Contains("entMinStock = \"24.00\"", app.Screen);
            app.Do("tap LABEL");
            app.WaitForScreen("Label Printed");
            Assert.Single(app.Rows("LabelRequests", r => r["PLUID"].ToString() == "5000112345670"));
            // The confirmation is transient, so the page must clear before the next scan.
            Assert.True(app.Device.WaitFor(() => !app.Screen.Contains("Label Printed")));

            app.Do("scan 5000112345670");
            app.WaitForScreen("MILK 1L");
            app.Do("type entStock 7");
            app.Do("tap SAVE");
            app.WaitForScreen("Gap Check Saved");
            var gap = Assert.Single(app.Rows("GapChecks"));
            // StockOnShelf is the 7 typed here, MinStock is the 24 shown in entMinStock, and
            // UnitsInStock is the 48 shown. The check is recorded under the parameterless
            // session's user, 100.
            Assert.Equal(("5000112345670", "7", "24", "48", "100"),
                (gap["PLUID"].ToString(), gap["StockOnShelf"].ToString(), gap["MinStock"].ToString(), gap["UnitsInStock"].ToString(), gap["UserID"].ToString()));
        }

        [Fact]
        public void DescriptionSearchOfThreeLettersOrMoreListsMatchesAndTheChosenOneIsChecked()
        {
            using var app = new AppSession("200", "2222");
            app.Go<GapCheckScanPage>("Gap Check");
            app.Do("tap DESC");
            app.Do("enter entPLUDesc CO");
            // Two letters are refused before any search runs, so no rows are listed.
            app.WaitForAlert("Search too short");
            app.Do("answer OK");
            Assert.DoesNotContain("row:", app.Screen);
            app.Do("back");
            app.WaitFor<GapCheckScanPage>();
            app.Do("tap DESC");

            app.Do("enter entPLUDesc COLA");
            // COLA matches both cola products, and the one tapped in the list becomes the product
            // being checked.
            app.WaitForScreen("row: 5449000000996 | COLA 330ML CAN");
            Assert.Contains("row: 5449000054227 | COLA 2L", app.Screen);
            app.Do("tap COLA 2L");
            app.Do("tap SELECT");
            app.WaitFor<GapCheckScanPage>();
            app.WaitForScreen("lblDescription: COLA 2L");
            Assert.Contains("lblExempt: YES", app.Screen);
        }

        [Fact]
        public void UnknownCodeIsSetUpAsANewProductAndThenFound()
        {
            using var app = new AppSession();
            app.Go<GapCheckScanPage>("Gap Check");
            app.Do("scan 5391234567892");
            app.WaitForAlert("Setup a new product?");
            app.Do("answer YES");
            app.WaitFor<ProductSetupView>();
            // The setup page arrives with Harbour Wholesale filled in as the supplier.
            app.WaitForScreen("Harbour Wholesale");
            app.Do("enter entDescriptionProductSetup NEW CRISPS 40G");
            app.Do("enter 5 0.50");
            // With only a description and a cost, Save stays disabled and no PLU is written.
            Assert.Contains("is disabled", app.Device.Do("tap Save"));
            Assert.Empty(app.Rows("PLUs", r => r["PLUID"].ToString() == "5391234567892"));

            app.Do("enter 9 1.20");
            app.Do("tap ...");
            app.Do("tap Soft Drinks");
            app.Do("tap CONFIRM");
            app.Do("tap ..");
            app.Do("enter entSupplier DAIRY");
            app.Do("tap Dairy Direct");
            app.Do("tap SELECT");
            // The chosen supplier replaces the one that was filled in beforehand.
            app.WaitForScreen("label: Dairy Direct");
            app.Do("tap Save");
            app.WaitFor<GapCheckScanPage>();
            app.WaitForScreen("lblDescription: NEW CRISPS 40G");
            var plu = Assert.Single(app.Rows("PLUs", r => r["PLUID"].ToString() == "5391234567892"));
            // Price 1.20 comes from field 9 and cost 0.50 from field 5. G03 is the group picked as
            // Soft Drinks, and DAIRYDIR is Dairy Direct.
            Assert.Equal(("1.20", "0.50", "G03", "DAIRYDIR"), (plu["Price"].ToString(), plu["Cost"].ToString(), plu["GroupID"].ToString(), plu["SupplierID"].ToString()));
        }
    }
}
