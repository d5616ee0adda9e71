namespace ZENVIVIO.RetailPDA.ViewModels
{
    using System.Windows.Input;

    using ZENVIVIO.RetailPDA.Helpers;
    using ZENVIVIO.RetailPDA.Interfaces;
    using ZENVIVIO.RetailPDA.Models;

    using Xamarin.Forms;

    // the menus' view model: the option the user chose
    public class PriceCheckOptionViewModel : ViewModel
    {
        private string _priceCheckOptionValue;

        // raised even when unchanged, so that the same option opens again after Back
        public string PriceCheckOptionValue
        {
            get
            {
                return this._priceCheckOptionValue;
            }
            set
            {
                this._priceCheckOptionValue = value;
                this.OnPropertyChanged("PriceCheckOptionValue");
            }
        }

        private ObservableRangeCollection<IMenuTileDetails> _menuTiles;

        // the main menu's tiles; set after the page is bound, so it notifies
        public ObservableRangeCollection<IMenuTileDetails> MenuTiles
        {
            get
            {
                return this._menuTiles;
            }
            set
            {
                this._menuTiles = value;
                this.OnPropertyChanged("MenuTiles");
            }
        }

        // the hardware scanner is left to the page that opens next: a listener a closed page left behind is dropped
        public void EnableBarcodeScanner(bool enable)
        {
            // phones have no hardware listener to drop; passing false leaves any listener in place
            if (enable && !GlobalData.IsPhone)
                DependencyService.Get<IBarcodeStringResult>().RemoveListener();
        }

        ICommand selectPriceCheck;

        public ICommand SelectPriceCheck
        {
            get
            {
                // built on first read and then reused, so every binding gets the same command
                return this.selectPriceCheck ?? (this.selectPriceCheck = new Command(
                    (option) =>
                    {
                        // a parameter that isn't a string sets null, which still raises
                        // PropertyChanged
                        this.PriceCheckOptionValue = option as string;
                    }));
            }
        }
    }
}
