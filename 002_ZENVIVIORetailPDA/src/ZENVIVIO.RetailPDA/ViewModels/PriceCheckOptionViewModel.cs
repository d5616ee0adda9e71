namespace ZENVIVIO.RetailPDA.ViewModels
{
    using System.Windows.Input;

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

        ICommand selectPriceCheck;

        public ICommand SelectPriceCheck
        {
            get
            {
                return this.selectPriceCheck ?? (this.selectPriceCheck = new Command(
                    (option) =>
                    {
                        this.PriceCheckOptionValue = option as string;
                    }));
            }
        }
    }
}
