/*
 * Shows the handheld's main menu as a grid of tiles and opens the matching page when a tile is
 * picked. Each time the page appears, it rebuilds the tiles from the global privileges: super
 * users get every tile, other users only those whose OptionId matches an allowed option. A tile
 * choice reaches this page as a change to the view model's PriceCheckOptionValue.
 * Vm_PropertyChanged maps that value to a page and pushes it, with a busy flag so that only one
 * push runs at a time.
 */
using ZENVIVIO.RetailPDA.ViewModels;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZENVIVIO.RetailPDA.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HHULaunchListMenu : ContentPage
    {
        /// <summary>
        /// Serves both as the page's binding source and as the object whose PropertyChanged events
        /// drive navigation.
        /// </summary>
        private PriceCheckOptionViewModel priceCheckViewModel;
        /// <summary>
        /// Holds the most recently constructed instance of this page, set in the constructor.
        /// </summary>
        public static HHULaunchListMenu Instance;
        /// <summary>
        /// True while a PushAsync started by Vm_PropertyChanged is being awaited, so that further
        /// tile changes in that time are ignored.
        /// </summary>
        bool busyLaunching = false;
        public HHULaunchListMenu()
        {
            InitializeComponent();

            // The field must be set before BindingContext is assigned, because that assignment
            // raises OnBindingContextChanged, and the handler it hooks up reads this field.
            priceCheckViewModel = new PriceCheckOptionViewModel();
            BindingContext = priceCheckViewModel;

            Instance = this;
        }




        /// <summary>
        /// Runs on every appearance, not just the first, so the tiles reflect the privileges and
        /// super-user flag as they stand when the user returns to this menu.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();

            var allowedOptions = Models.GlobalPrivileges.globalMenuOptions;
            loadMainMenuOptions(allowedOptions.ToList(), Models.GlobalData.ISSUPERUSER);

            // Turns the barcode scanner back on through the view model whenever this menu is shown
            // again.
            priceCheckViewModel.EnableBarcodeScanner(true);
        }

        /// <summary>
        /// Builds the fixed list of tiles, filters it by privilege unless isSuperUser is true, and
        /// replaces the bound collection with the result.
        /// </summary>
        private void loadMainMenuOptions(List<Models.IMenuOptions> allowedOptions, bool isSuperUser)
        {
            List<Models.IMenuTileDetails> allowedMenuTiles = new List<Models.IMenuTileDetails>();

            //Create a tile for each product menu option
            List<Models.IMenuTileDetails> allMenus = new List<Models.IMenuTileDetails> {
                new Models.MenuTileDetails{ TileImgSource="Barcode01.png", CommandParameter="PRICEOPT", OptionId="cmdPricing", DisplayName="Pricing", IsVisible=true},
                new Models.MenuTileDetails{ TileImgSource="Stocktake.png", CommandParameter="STOCKTAKEOPT", OptionId="cmdStockTake", DisplayName="Stock", IsVisible=true},
                new Models.MenuTileDetails{ TileImgSource="ScanExtract.png", CommandParameter="SCANEXOPT", OptionId="cmdScanExtract", DisplayName="Scan Extract", IsVisible=true},
                new Models.MenuTileDetails{ TileImgSource="TransportVanWF.png", CommandParameter="DELIVERY", OptionId="cmdDeliveries", DisplayName="Deliveries", IsVisible=true},
                new Models.MenuTileDetails{ TileImgSource="TransferOut.png", CommandParameter="TRANSFERS", OptionId="cmdTransfers", DisplayName="Transfers", IsVisible=true},
                new Models.MenuTileDetails{ TileImgSource="ClipboardNextWF.png", CommandParameter="ORDERS", OptionId="cmdOrders", DisplayName="Orders", IsVisible=true},
                new Models.MenuTileDetails{ TileImgSource="StoreSetupIcon.png", CommandParameter="STORESETUP", OptionId="cmdStoreSetup", DisplayName="Store Setup", IsVisible=true},
                new Models.MenuTileDetails{ TileImgSource="GapCheck.png", CommandParameter="GAPCHECK", OptionId="cmdGapCheck", DisplayName="Gap Check", IsVisible=true}
            };

            // The result keeps the order of allMenus, not of allowedOptions. For example, allowed
            // options "cmdOrders" and "cmdPricing" give the tiles Pricing then Orders.
            foreach (var menu in allMenus)
            {
                if (!isSuperUser)
                {
                    foreach (var option in allowedOptions)
                    {
                        // Both sides are trimmed, so "cmdPricing " matches "cmdPricing", but the
                        // match is case-sensitive. An OptionID listed twice adds the same tile
                        // twice.
                        if (menu.OptionId.Trim().Equals(option.OptionID.Trim()))
                        {
                            //Show the option if it is allowed for this menu/user
                            allowedMenuTiles.Add(menu);
                        }
                    }
                }
            }

            //Binds list of menu tile to view
            priceCheckViewModel.MenuTiles = new Helpers.ObservableRangeCollection<Models.IMenuTileDetails>();
            //If super user, show all the menu tiles
            if (!isSuperUser) { allMenus = allowedMenuTiles; }
            // A new collection is assigned first, so the view binds to a fresh collection holding
            // only this pass's tiles.
            priceCheckViewModel.MenuTiles.ReplaceRange(allMenus);
        }

        /// <summary>
        /// Subscribes to the view model's PropertyChanged each time the binding context changes.
        /// Here that first happens when the constructor assigns BindingContext.
        /// </summary>
        protected override void OnBindingContextChanged()
        {
            (BindingContext as PriceCheckOptionViewModel).PropertyChanged += Vm_PropertyChanged;
            base.OnBindingContextChanged();
        }
        /// <summary>
        /// Reacts only to PriceCheckOptionValue changes and compares the value against each tile's
        /// CommandParameter string to choose the page to push. Values with no branch do nothing.
        /// </summary>
        async void Vm_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "PriceCheckOptionValue")
            {


                //when 'pricing' tile has been selected
                if (priceCheckViewModel.PriceCheckOptionValue == "PRICEOPT")
                {
                    // Without this check, a second selection arriving while the push is still
                    // awaited would stack a duplicate page.
                    if (!busyLaunching)
                    {
                        busyLaunching = true;
                        // The flag stays set until the pushed page's navigation task completes,
                        // then clears so that the next selection can navigate.
                        await Navigation.PushAsync(new PriceCheckOptionsMenu());
                        busyLaunching = false;
                    }
                }
                //when 'SCAN EXTRACT' tile has been selected
                else if (priceCheckViewModel.PriceCheckOptionValue == "SCANEXOPT")
                {
                    if (!busyLaunching)
                    {
                        busyLaunching = true;
                        await Navigation.PushAsync(new ProductScanPage());
                        busyLaunching = false;
                    }
                }
                //when 'STOCK TAKE' tile has been selected
                else if (priceCheckViewModel.PriceCheckOptionValue == "STOCKTAKEOPT")
                {
                    if (!busyLaunching)
                    {
                        busyLaunching = true;
                        await Navigation.PushAsync(new StockRelatedMenuOptions());
                        busyLaunching = false;
                    }
                }
                //when 'RETURNS' tile has been selected
                else if (priceCheckViewModel.PriceCheckOptionValue == "RETURNS")
                {
                    if (!busyLaunching)
                    {
                        busyLaunching = true;
                        await Navigation.PushAsync(new ReturnsListPage());
                        busyLaunching = false;
                    }
                }
                //when 'DELIVERY' tile has been selected
                if (priceCheckViewModel.PriceCheckOptionValue == "DELIVERY")
                {
                    if (!busyLaunching)
                    {
                        busyLaunching = true;
                        await Navigation.PushAsync(new DeliveryOptionsMenu());
                        busyLaunching = false;
                    }
                }
                //when 'TRANSFERS' tile has been selected
                if (priceCheckViewModel.PriceCheckOptionValue == "TRANSFERS")
                {
                    if (!busyLaunching)
                    {
                        busyLaunching = true;
                        await Navigation.PushAsync(new TransferOptionsMenu());
                        busyLaunching = false;
                    }
                }
                //when 'ORDERS' tile has been selected
                if (priceCheckViewModel.PriceCheckOptionValue == "ORDERS")
                {
                    if (!busyLaunching)
                    {
                        busyLaunching = true;
                        await Navigation.PushAsync(new OrderOptionsMenu());
                        busyLaunching = false;
                    }
                }
                //when 'STORE SETUP' tile has been selected
                if (priceCheckViewModel.PriceCheckOptionValue == "STORESETUP")
                {
                    if (!busyLaunching)
                    {
                        busyLaunching = true;
                        await Navigation.PushAsync(new StoreSetupOptionsMenu());
                        busyLaunching = false;
                    }
                }
                //when 'GAPCHECK' tile has been selected
                if (priceCheckViewModel.PriceCheckOptionValue == "GAPCHECK")
                {
                    if (!busyLaunching)
                    {
                        busyLaunching = true;
                        await Navigation.PushAsync(new GapCheckScanPage());
                        busyLaunching = false;
                    }
                }

            }

        }



        /// <summary>
        /// Reports whether a back step is possible in the master-detail shell's detail area.
        /// </summary>
        public bool DoBack
        {
            get
            {
                var md = Application.Current.MainPage as MasterDetailPage;
                NavigationPage navPage = md.Detail as NavigationPage;
                // True when the detail is not a NavigationPage, or when its stack holds more than
                // the root page. For example, a stack count of 1 gives false and a count of 2
                // gives true.
                return navPage is null || navPage.Navigation.NavigationStack.Count > 1;
            }
        }

        /// <summary>
        /// Tap handler that opens the pricing options menu directly; unlike the tile path, it does
        /// not check busyLaunching.
        /// </summary>
        async void OnTapGestureRecognizerTapped(object sender, EventArgs args)
        {
            await Navigation.PushAsync(new PriceCheckOptionsMenu());
        }
    }
}
