/*
 * Checks which launch menu tiles and sub-options a user sees. It also checks the per-supplier-type
 * counts the orders and deliveries menus show. Tiles reads the tile names from the launch menu's
 * view model on the device thread.
 */
using System.Linq;
using Xunit;
using ZENVIVIO.RetailPDA.ViewModels;
using ZENVIVIO.RetailPDA.Views;

namespace RetailPDA.Tests
{
    public class MainMenuTests
    {
        private static string[] Tiles(AppSession app)
        {
            var menu = app.WaitFor<HHULaunchListMenu>();
            // The view model is read through Device.Run, on the device thread.
            return app.Device.Run(() => ((PriceCheckOptionViewModel)menu.BindingContext).MenuTiles.Select(t => t.DisplayName).ToArray());
        }

        [Fact]
        public void ASuperUserSeesEveryTileAndAnOrdinaryUserOnlyTheAllowedOnes()
        {
            // The parameterless session sees all eight tiles.
            using (var app = new AppSession())
                Assert.Equal(new[] { "Pricing", "Stock", "Scan Extract", "Deliveries", "Transfers", "Orders", "Store Setup", "Gap Check" }, Tiles(app));

            using (var app = new AppSession("200", "2222"))
            {
                // User 200 gets only three tiles, and the Stock menu offers the stock sheet but
                // not wastage.
                Assert.Equal(new[] { "Pricing", "Stock", "Gap Check" }, Tiles(app));
                app.Go<StockRelatedMenuOptions>("Stock");
                Assert.Contains("cmdStockSheet", app.Screen);
                Assert.DoesNotContain("cmdStockWastage", app.Screen);
            }
        }

        [Fact]
        public void OrderAndDeliveryMenusShowTheServersCountsPerSupplierType()
        {
            using var app = new AppSession();
            // The server table is locked while the test inserts into it.
            lock (app.Server)
                app.Server.Insert("Orders", ("OrderID", "ORD0000009"), ("SiteID", "DEFST"), ("SupplierID", "LOCALFARM"), ("Status", "OPEN"),
                    ("OrderDate", "10/12/2026 08:00:00"));
            app.Go<OrderOptionsMenu>("Orders");
            app.WaitForScreen("Wholesaler - 1");
            Assert.Contains("Central Billing - 0", app.Screen);
            // The inserted OPEN order is counted among the local orders here.
            Assert.Contains("Local Orders - 1", app.Screen);

            app.Do("back");
            app.Go<DeliveriesFromOrderOptionsMenu>("Deliveries", "cmdDelsAgainstOrder");
            app.WaitForScreen("Wholesaler - 1");
            // The deliveries menu shows no local order, so the inserted OPEN order is not counted
            // there, while ORD0000002 keeps the wholesaler count at 1.
            Assert.Contains("Local Orders - 0", app.Screen);
        }
    }
}
