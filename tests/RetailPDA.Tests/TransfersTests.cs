/*
 * Covers outgoing transfers to another site and receiving an incoming one, driving the screens and
 * then reading the stored Transfers and TransferLines rows. Line joins a product's line fields as
 * Units|Outers|DeliveredUnits|DeliveredOuters, so empty delivered fields show as "||" and a
 * missing line gives an empty string. Status reads one transfer's status. SaveQuantity enters a
 * quantity and waits for the cleared code field that marks the page ready for the next scan. The
 * tests expect status 0 for an unsent transfer, 1 once sent and 2 once received.
 */
using System.Linq;
using Xunit;
using ZENVIVIO.RetailPDA.Views;

namespace RetailPDA.Tests
{
    public class TransfersTests
    {
        // the server's line of a transfer for a product: "Units|Outers|DeliveredUnits|DeliveredOuters"
        private static string Line(AppSession app, string transferID, string pluid) =>
            string.Join("|", app.Rows("TransferLines", r => (string)r["TransferID"] == transferID && (string)r["PLUID"] == pluid)
                .Select(r => r["Units"] + "|" + r["Outers"] + "|" + r["DeliveredUnits"] + "|" + r["DeliveredOuters"]));

        private static string Status(AppSession app, string transferID) =>
            (string)app.Rows("Transfers", r => (string)r["TransferID"] == transferID).Single()["Status"];

        // saving a line ends when the page is ready for the next scan
        private static void SaveQuantity(AppSession app, string entry, string quantity)
        {
            app.Do("enter " + entry + " " + quantity);
            app.WaitForScreen("entPLUID = \"\"");
        }

        [Fact]
        public void ATransferToAnotherSiteWithTwoProductsIsSentToTheServer()
        {
            using var app = new AppSession();
            app.Go<TransfersOutListPage>("Transfers", "cmdTransfersOut");
            app.Do("tap btnAddTransfer");
            app.WaitForScreen("ST002 | Second Store");
            app.Do("type entTransfersNote Stock for ST002");
            app.Do("tap ST002 | Second Store");
            app.Do("tap btnCreateTransfer");
            app.WaitFor<TransfersOutLinesPage>();
            // Device.Settle runs before the new transfer row is read. That row must carry DEFST as
            // its from site and ST002 as its to site.
            app.Device.Settle();
            var transfer = app.Rows("Transfers", r => (string)r["Note"] == "Stock for ST002").Single();
            string id = (string)transfer["TransferID"];
            Assert.Equal("DEFST>ST002", transfer["FromSiteID"] + ">" + transfer["ToSiteID"]);

            app.Do("tap btnNewScan");
            app.WaitFor<ScanEditTransferItemPage>();
            app.Do("scan 5000112345670");
            app.WaitForScreen("MILK 1L");
            SaveQuantity(app, "entUnits", "3");
            app.Do("scan 5449000000996");
            app.WaitForScreen("COLA 330ML CAN");
            SaveQuantity(app, "entOuters", "2");
            app.Do("tap btnBack");
            // The lines page shows outers before units, so the cola reads 2 outers and 0.00 units.
            app.WaitForScreen("COLA 330ML CAN | 2 | 0.00");
            app.Do("tap btnBack");
            // the add page opens again while the view model still holds its sites
            app.Do("tap btnAddTransfer");
            app.WaitFor<TransfersOutAddPage>();
            app.WaitForScreen("ST002 | Second Store");
            // The device back leaves the add page without creating a second transfer.
            app.Do("back");

            app.Do("tap " + id);
            app.Do("tap btnSendTransfer");
            app.Do("answer YES");
            // Once sent, the transfer leaves the list and its status becomes 1. Its lines keep the
            // sent quantities with both delivered fields empty.
            app.Device.WaitFor(() => !app.Screen.Contains(id));
            Assert.DoesNotContain(id, app.Screen);
            Assert.Equal("1", Status(app, id));
            Assert.Equal("3|0||", Line(app, id, "5000112345670"));
            Assert.Equal("0|2||", Line(app, id, "5449000000996"));
        }

        [Fact]
        public void LinesOfAnOpenTransferAreEditedAndRemoved()
        {
            using var app = new AppSession();
            app.Go<TransfersOutListPage>("Transfers", "cmdTransfersOut");
            app.Do("tap TRN0000003");
            app.Do("tap btnEditTransfer");
            app.WaitForScreen("CHOC BAR 50G | 0 | 10.00");

            app.Do("tap CHOC BAR 50G");
            app.Do("tap btnEditLine");
            app.WaitFor<ScanEditTransferItemPage>();
            app.WaitForScreen("entUnits = \"10.00\"");
            app.Do("enter entUnits 12");
            // REPLACE turns the 10 units into 12, both on screen and in the stored line.
            app.Do("answer REPLACE");
            app.WaitFor<TransfersOutLinesPage>();
            app.WaitForScreen("CHOC BAR 50G | 0 | 12.00");
            Assert.Equal("12|0||", Line(app, "TRN0000003", "5000159461122"));

            app.Do("tap COLA 2L");
            app.Do("tap [TrashRemove]");
            app.Do("answer YES");
            app.Device.WaitFor(() => !app.Screen.Contains("COLA 2L"));
            Assert.DoesNotContain("COLA 2L", app.Screen);
            // After YES the line is deleted, so Line finds no row and returns an empty string.
            Assert.Equal("", Line(app, "TRN0000003", "5449000054227"));
        }

        [Fact]
        public void ScanningAProductAlreadyOnTheTransferAddsToItsQuantity()
        {
            using var app = new AppSession();
            app.Go<TransfersOutListPage>("Transfers", "cmdTransfersOut");
            app.Do("tap TRN0000003");
            app.Do("tap btnEditTransfer");
            app.WaitForScreen("CHOC BAR 50G | 0 | 10.00");
            app.Do("tap btnNewScan");
            app.WaitFor<ScanEditTransferItemPage>();
            app.Do("scan 5000159461122");
            app.WaitForScreen("CHOC BAR 50G");
            app.Do("enter entUnits 5");
            // ADD sums the newly entered 5 with the 10 already on the line, giving 15 units.
            app.Do("answer ADD");
            app.WaitForScreen("entPLUID = \"\"");
            Assert.Equal("15|0||", Line(app, "TRN0000003", "5000159461122"));
        }

        [Fact]
        public void SendingATransferWithoutLinesIsRefused()
        {
            using var app = new AppSession();
            app.Go<TransfersOutListPage>("Transfers", "cmdTransfersOut");
            app.Do("tap TRN0000002");
            app.Do("tap btnSendTransfer");
            app.Do("answer " + app.WaitForAlert("You must add items to a transfer before completing it").Buttons[0]);
            Assert.Contains("TRN0000002", app.Screen);
            // The refusal leaves the transfer listed, with status still 0.
            Assert.Equal("0", Status(app, "TRN0000002"));
        }

        [Fact]
        public void ATransferSentMeanwhileIsNotSentAgainAndStaysInTheList()
        {
            using var app = new AppSession();
            app.Go<TransfersOutListPage>("Transfers", "cmdTransfersOut");
            app.Do("tap TRN0000003");
            // The transfer is marked as sent before SEND is tapped. The lock on app.Server keeps
            // this edit from interleaving with other code that locks the same object.
            lock (app.Server)
                app.Rows("Transfers", r => (string)r["TransferID"] == "TRN0000003").Single()["Status"] = "1";
            app.Do("tap btnSendTransfer");
            app.Do("answer YES");
            // The app reports it as already processed, sends nothing, and the transfer stays in
            // the list.
            app.Do("answer " + app.WaitForAlert("Already Processed").Buttons[0]);
            Assert.Contains("TRN0000003", app.Screen);
        }

        [Fact]
        public void AnIncomingTransferIsReceivedWithTheCorrectedQuantity()
        {
            using var app = new AppSession();
            app.Go<TransfersInListPage>("Transfers", "cmdTransfersIn");
            app.Do("tap TRN0000001");
            app.Do("tap btnEditTransfer");
            app.WaitForScreen("BUTTER 454G | 1 | 4.00");
            app.Do("tap btnNewScan");
            app.WaitFor<ScanEditTransferInItemPage>();
            app.Do("scan 5000112345670");
            // The page offers the 6 units sent, and REPLACE sets the delivered units to 5.
            app.WaitForScreen("entUnits = \"6.00\"");
            app.Do("type entUnits 5");
            app.Do("tap btnSave");
            app.Do("answer REPLACE");
            app.WaitForScreen("entPLUID = \"\"");
            app.Do("tap btnBack");
            app.Do("tap btnBack");

            app.Do("tap btnReceiveTransfer");
            app.Do("answer YES");
            app.Device.WaitFor(() => !app.Screen.Contains("TRN0000001"));
            Assert.DoesNotContain("TRN0000001", app.Screen);
            Assert.Equal("2", Status(app, "TRN0000001"));
            // After receiving, the status is 2. Milk keeps its sent 6 units and 2 outers, with 5
            // and 2 delivered. Butter was not rescanned, so it is delivered as sent: 4 units and 1
            // outer.
            Assert.Equal("6|2|5|2", Line(app, "TRN0000001", "5000112345670"));
            Assert.Equal("4|1|4|1", Line(app, "TRN0000001", "5000112345687"));
        }
    }
}
