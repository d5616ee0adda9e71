/*
 * Lists orders awaiting delivery and moves the user to delivery pages when its view model signals
 * it. Each constructor creates a DeliveryViewModel as binding context and subscribes to its
 * property changes; the second one also sets the supplier type first. Every time the page appears,
 * it registers itself as the view model's action-sheet displayer and reloads both lists.
 * Navigation and alerts happen only in the property-change handler, which reacts to PageCommand
 * and AuthorizeSuccess.
 */
using ZENVIVIO.RetailPDA.Behaviours;
using ZENVIVIO.RetailPDA.Interfaces;
using ZENVIVIO.RetailPDA.Models;
using ZENVIVIO.RetailPDA.ViewModels;
using System;
using System.ComponentModel;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZENVIVIO.RetailPDA.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OrdersForDeliveriesListPage : ContentPage, IDisplayActionSheet
    {
        /// <summary>
        /// The pages this one pushes are given this same instance, so state they change is visible
        /// here on return.
        /// </summary>
        private DeliveryViewModel deliveryVM;

        public OrdersForDeliveriesListPage()
        {
            InitializeComponent();
            BindingContext = new DeliveryViewModel();
            deliveryVM = BindingContext as DeliveryViewModel;
            deliveryVM.PropertyChanged += Vm_PropertyChanged;
        }

        public OrdersForDeliveriesListPage(string supplierType)
        {
            InitializeComponent();
            BindingContext = new DeliveryViewModel();
            deliveryVM = BindingContext as DeliveryViewModel;
            //configuratore tipologia fornitore
            deliveryVM.SupplierType = supplierType;
            deliveryVM.PropertyChanged += Vm_PropertyChanged;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // Re-read from BindingContext on each appearance; if the context is not a
            // DeliveryViewModel, registration and loading are skipped.
            deliveryVM = BindingContext as DeliveryViewModel;
            if (deliveryVM != null)
            {
                deliveryVM.ActionSheetDisplayer = this;
                // The loads run one after the other, each awaited before the next starts.
                await deliveryVM.GetOpenDeliveryNonOrder();
                await deliveryVM.GetOrdersForDeliveries("C");
            }
        }

        public async void OnBackClicked(object sender, EventArgs args)
        {
            await Navigation.PopAsync();
        }

        public void OnSelectedItem(object sender, EventArgs args)
        {
            var receiver = sender as ListView;
            // A cleared selection leaves the current order as it was, and an item that is not an
            // IOrder sets it to null.
            if (receiver != null && receiver.SelectedItem != null)
            {
                deliveryVM.CurrentOrderForDelivery = receiver.SelectedItem as IOrder;
            }
        }

        async private void Vm_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "PageCommand")
            {
                // The three commands are matched case-sensitively and checked independently.
                if (deliveryVM.PageCommand.Equals("EditOrdDelivery"))
                {
                    DeliveryLinesPage deliveryLinesPage = new DeliveryLinesPage(deliveryVM);
                    // The ID is set after the page is built but before it is shown. The page
                    // shares the view model, so it still sees the value.
                    deliveryVM.DeliveryID = deliveryVM.CurrentDeliveryRecord.DeliveryID;
                    await this.Navigation.PushAsync(deliveryLinesPage);
                }
                if (deliveryVM.PageCommand.Equals("AddDelivery"))
                {
                    OrderDeliveryAddPage addPage = new OrderDeliveryAddPage(this.deliveryVM);
                    await this.Navigation.PushAsync(addPage);
                }
                if (deliveryVM.PageCommand.Equals("ADDEDDELIVERY"))
                {
                    DeliveryLinesPage deliveryLinesPage = new DeliveryLinesPage(deliveryVM);
                    deliveryVM.DeliveryDetailsTitle = "Deliveries from Order";
                    // Links the delivery record to the order last chosen in OnSelectedItem.
                    deliveryVM.CurrentDeliveryRecord.OrderID = deliveryVM.CurrentOrderForDelivery.OrderID;

                    await this.Navigation.PushAsync(deliveryLinesPage);
                }
            }

            // An alert is shown each time this property is raised and reports its current value.
            if (e.PropertyName == "AuthorizeSuccess")
            {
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
