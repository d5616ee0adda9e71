/*
 * Shows three delivery-related menu buttons and opens the matching page when the bound view
 * model's PriceCheckOptionValue changes. On appearing, the page hides all three buttons, then
 * shows any named view whose name matches an ID in the global menu options, or all three for a
 * super user. The view model made in the constructor is both the binding context and the object
 * the change handler reads. A shared busy flag blocks a second push while one is in progress.
 */
using ZENVIVIO.RetailPDA.Helpers;
using ZENVIVIO.RetailPDA.Interfaces;
using ZENVIVIO.RetailPDA.Models;
using ZENVIVIO.RetailPDA.ViewModels;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZENVIVIO.RetailPDA.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DeliveryOptionsMenu : ContentPage
    {
        private PriceCheckOptionViewModel priceCheckViewModel;
        /// <summary>
        /// Set while a navigation push is awaited, so value changes during that time open nothing.
        /// </summary>
        private bool busyLaunching;
        
        public DeliveryOptionsMenu()
        {
            InitializeComponent();

            priceCheckViewModel = new PriceCheckOptionViewModel();

            BindingContext = priceCheckViewModel;
		}

        /// <summary>
        /// Setting BindingContext in the constructor triggers this override, which hooks the view
        /// model's change events.
        /// </summary>
        protected override void OnBindingContextChanged()
        {
            (BindingContext as PriceCheckOptionViewModel).PropertyChanged += Vm_PropertyChanged;

            base.OnBindingContextChanged();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // On non-phone devices, the barcode listener is removed whenever this page appears.
            if (!GlobalData.IsPhone) // must be pocket
            {
                var oInterface = DependencyService.Get<IBarcodeStringResult>();
                oInterface.RemoveListener();
            }
            var myMenuOptions = GlobalPrivileges.globalMenuOptions;

            var DelsAgainstOrderView = FindByName("cmdDelsAgainstOrder") as View;
            var NonOrderDelsView = FindByName("cmdNonOrderDels") as View;
            var ReturnsView = FindByName("cmdReturns") as View;

            // Start with all three hidden so that only menu options or super user status can
            // reveal them.
            NonOrderDelsView.IsVisible = ReturnsView.IsVisible = DelsAgainstOrderView.IsVisible = false;
           
            foreach (MenuOptions menuOption in myMenuOptions)
            {
                // FindByName returns null when this page has no element with that name, so options
                // for other screens are skipped.
                var view = this.FindByName<View>(menuOption.OptionID);
                if (view != null)
                {
                    view.IsVisible = true; // show the button
                }
            }

            if (GlobalData.ISSUPERUSER)
            {
                DelsAgainstOrderView.IsVisible = NonOrderDelsView.IsVisible = ReturnsView.IsVisible = true;
            }
        }

        public void OnBackButtonPressed(object sender, EventArgs args)
        {
            Navigation.PopAsync();
        }

        private async void Vm_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only this property navigates, and only the three codes below act; any other value
            // does nothing.
            if (e.PropertyName == "PriceCheckOptionValue")
            {
                if (priceCheckViewModel.PriceCheckOptionValue == "DELIVERYORDER")
                {
                    if (!busyLaunching)
                    {
                        busyLaunching = true;
                        await Navigation.PushAsync(new DeliveriesFromOrderOptionsMenu());
                        // Cleared once the push completes, which allows the next selection to
                        // navigate.
                        busyLaunching = false;
                    }
                }
                else if (priceCheckViewModel.PriceCheckOptionValue == "DELIVERYNONORDER")
                {
                    // Non-OrderDeliveryPage
                    if (!busyLaunching)
                    {
                        busyLaunching = true;
                        await Navigation.PushAsync(new DeliveryNonOrderListPage());
                        busyLaunching = false;
                    }
                }
                else if (priceCheckViewModel.PriceCheckOptionValue == "RETURNS")
                {
                    if (!busyLaunching)
                    {
                        busyLaunching = true;
                        await Navigation.PushAsync(new ReturnsListPage());
                        busyLaunching = false;
                    }
                }
            }
        }


    }

}
