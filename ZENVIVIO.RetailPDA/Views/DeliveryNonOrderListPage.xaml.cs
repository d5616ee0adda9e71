/*
 * Shows open non-order deliveries and opens the add or lines pages when the shared
 * DeliveryViewModel raises a command. The constructor creates the view model and subscribes to its
 * PropertyChanged. Each appearance sets the supplier type, awaits GetOpenDeliveryNonOrder and
 * registers the page as the action-sheet displayer. A selected row becomes the current record,
 * which "EditDelivery" later reads. The pushed pages receive the same view model instance.
 */
using ZENVIVIO.RetailPDA.Models;
using ZENVIVIO.RetailPDA.ViewModels;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZENVIVIO.RetailPDA.Interfaces;
using ZENVIVIO.RetailPDA.Helpers;

namespace ZENVIVIO.RetailPDA.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DeliveryNonOrderListPage : ContentPage, IDisplayActionSheet
    {
        DeliveryViewModel deliveryVM;

        public DeliveryNonOrderListPage()
        {
            InitializeComponent();

            BindingContext = new DeliveryViewModel();
            // The field holds the same instance as BindingContext, so the handlers here and the
            // pushed pages share one state.
            deliveryVM = BindingContext as DeliveryViewModel;
            deliveryVM.PropertyChanged += Vm_PropertyChanged;
        }
        protected override async void OnAppearing()
        {
            base.OnAppearing();

            deliveryVM = BindingContext as DeliveryViewModel;
            if (deliveryVM != null)
            {
                // This runs on every appearance, including a return from a pushed page, so the
                // supplier type is set again before each load.
                deliveryVM.SupplierType = "NONORDER";
                await deliveryVM.GetOpenDeliveryNonOrder();
            }

            deliveryVM.ActionSheetDisplayer = this;
        }
        public async void OnBackClicked(object sender, EventArgs args)
        {
            await Navigation.PopAsync();
        }

        public void OnSelectedItem(object sender, EventArgs args)
        {
            ListView s = sender as ListView;

            if (s != null && s.SelectedItem != null)
            {
                // "EditDelivery" reads its DeliveryID from this record, so a row must be selected
                // before that command.
                deliveryVM.CurrentDeliveryRecord = s.SelectedItem as IDelivery;
            }
        }
        private async void Vm_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "PageCommand")
            {
                // Page commands

                if (deliveryVM.PageCommand.Equals("AddDelivery") && !deliveryVM.IsBusy)
                {
                    await Navigation.PushAsync(new DeliveryAddPage(deliveryVM));
                }

                if (deliveryVM.PageCommand.Equals("EditDelivery"))
                {
                    DeliveryLinesPage deliveryLinesPage = new DeliveryLinesPage(deliveryVM);

                    // to refresh lines incase quantities reduced
                    deliveryVM.DeliveryID = deliveryVM.CurrentDeliveryRecord.DeliveryID;
                    await Navigation.PushAsync(deliveryLinesPage);
                }

                if (deliveryVM.PageCommand.Equals("ADDEDDELIVERY"))
                {
                    // Unlike "EditDelivery", this opens the lines page without changing
                    // DeliveryID.
                    DeliveryLinesPage deliveryLinesPage = new DeliveryLinesPage(deliveryVM);
                    await Navigation.PushAsync(deliveryLinesPage);
                }
            }
            // The alert reflects AuthorizeSuccess as it stands when the change is raised.
            if (e.PropertyName == "AuthorizeSuccess")
            {
                // messages / success/ failure

                if (deliveryVM.AuthorizeSuccess)
                {
                    await DisplayAlert("Success", "Delivery successfully authorised", "OK");
                }
                else
                {
                    await DisplayAlert("Failed Authorize", "Delivery not successfully authorised", "OK");
                }
            }
        }
    }
}
