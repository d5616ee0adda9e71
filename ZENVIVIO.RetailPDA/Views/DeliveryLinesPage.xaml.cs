/*
 * Shows the current delivery's lines and lets the user select, remove or edit a line, handing off
 * to other pages through a shared DeliveryViewModel. The view model's PageCommand property drives
 * navigation: while the page is visible it listens to PropertyChanged and, when PageCommand
 * changes, pushes the scan/edit page or shows the totals page. Each time the page appears it
 * re-reads the view model from BindingContext, drops the delivery-add page from the back stack,
 * reloads the lines and removes the scan listener. It unsubscribes when it disappears.
 */
using System;
using System.ComponentModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using ZENVIVIO.RetailPDA.Models;
using ZENVIVIO.RetailPDA.ViewModels;
using ZENVIVIO.RetailPDA.Views;

namespace ZENVIVIO.RetailPDA.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DeliveryLinesPage : ContentPage
    {
        /// <summary>
        /// Reassigned from BindingContext in OnAppearing, so whatever is bound at that point
        /// replaces the instance set by the constructor.
        /// </summary>
        private DeliveryViewModel _deliveryVM;

        public DeliveryLinesPage (DeliveryViewModel deliveryVM)
		{
			InitializeComponent ();
            _deliveryVM = deliveryVM;
            BindingContext = deliveryVM;
		}

        /// <summary>
        /// Used when no view model is passed in; the page then creates and binds its own.
        /// </summary>
        public DeliveryLinesPage()
        {
            InitializeComponent();
            _deliveryVM = new DeliveryViewModel();
            BindingContext = _deliveryVM;
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
        }

        protected async override void OnAppearing()
        {
            base.OnAppearing();

            try
            {
                _deliveryVM = BindingContext as DeliveryViewModel;
                // Removing before adding keeps one subscription across repeated appearances;
                // otherwise each PageCommand change would run the handler twice and push two
                // pages.
                _deliveryVM.PropertyChanged -= Vm_PropertyChanged;
                _deliveryVM.PropertyChanged += Vm_PropertyChanged;


                // Takes the delivery-add page out of the stack so that Back skips it; the break
                // stops after the first match, before the stack is enumerated again.
                foreach (var page in Navigation.NavigationStack)
                {
                    ContentPage cPage = page as ContentPage;

                    if (cPage.AutomationId != null && cPage.AutomationId.Equals("ContentPageDeliveryAdd"))
                    {
                        Navigation.RemovePage(cPage);
                        break;
                    }

                }

                // Edit stays disabled until OnSelectedItem records a selection.
                Button btnEditLine = this.FindByName<Button>("btnEditLine") as Button;
                btnEditLine.IsEnabled = false;

                if (_deliveryVM != null)
                {
                    // Lines are reloaded on every appearance, so edits made on a pushed page show
                    // when the user returns here.
                    await _deliveryVM.GetCurrentDeliveryLines();
                    _deliveryVM.RemoveScanListener();
                }
            }
            catch(Exception)
            {

            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            if(_deliveryVM != null)
            {
                // Stops this hidden page from reacting to PageCommand changes while a pushed page
                // shares the same view model.
                _deliveryVM.PropertyChanged -= Vm_PropertyChanged;
            }
        }

        public void OnSelectedItem(object sender, EventArgs args)
        {
            ListView listView = sender as ListView;

            if (listView != null && listView.SelectedItem != null)
            {
                // Stored on the shared view model, where the edit page opened for EDITLINE gets
                // it.
                _deliveryVM.SelectedDeliveryLine = listView.SelectedItem as IDeliveryLine;
                Button btnEditLine = (this.FindByName <Button>("btnEditLine")) as Button;
                btnEditLine.IsEnabled = true;
                _deliveryVM.SetIsSelectedFlags();
            }
        }

        // Handle selected delivery line remove action
        public async void OnTapTrashRemove(object sender, EventArgs args)
        {
            // The trash icon's binding context is its row's line. Each line whose RecordID matches
            // gets a prompt, and the command takes no parameter, so it acts on
            // SelectedDeliveryLine.
            _deliveryVM.SelectedDeliveryLine = (sender as View).BindingContext as IDeliveryLine;
            foreach (IDeliveryLine li in _deliveryVM.CurrentDeliveryLines)
            {
                if(_deliveryVM.SelectedDeliveryLine.RecordID == li.RecordID)
                {
                    bool answer = await DisplayAlert("Remove Item", "Are you sure you wish to remove this item -" + li.PLUDescription + "- ?", "YES", "NO");

                    if (answer)
                    {
                        //Issue remove delivery line command
                        if (_deliveryVM.RemoveLineCmd.CanExecute(null))
                        {
                            _deliveryVM.RemoveLineCmd.Execute(null);
                        }
                    }

                }
            }

        }

        // Back Button clicked
        public async void OnBackButtonPressed(object sender, EventArgs args)
        {
            // Back is ignored while the view model is busy.
            if (_deliveryVM != null && !_deliveryVM.IsBusy)
            {
                await this.Navigation.PopAsync();
            }
        }

        private async void Vm_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "PageCommand")
            {
                if (_deliveryVM.PageCommand == "SCANNEW")
                {
                    //Start scan of a new delivery line
                    DeliveryNonOrderScanEditItemPage deliveryNonOrderScanEditItemPage = new DeliveryNonOrderScanEditItemPage(_deliveryVM);

                    // A new line tied to the current delivery's ID replaces the selection, so the
                    // pushed page starts on a blank line. Scanning starts only after the page has
                    // been pushed.
                    _deliveryVM.SelectedDeliveryLine = new DeliveryLine(_deliveryVM.CurrentDeliveryRecord.DeliveryID);

                    await this.Navigation.PushAsync(deliveryNonOrderScanEditItemPage);
                    _deliveryVM.StartScanning();
                }
                 else if (_deliveryVM.PageCommand == "EDITLINE")
                {
                    //Start edit of the selected existing delivery line
                    if (_deliveryVM.SelectedDeliveryLine != null)
                    {
                        DeliveryNonOrderScanEditItemPage deliveryNonOrderScanEditItemPage = new DeliveryNonOrderScanEditItemPage(_deliveryVM);

                        await Navigation.PushAsync(deliveryNonOrderScanEditItemPage);
                    }
                }
                else if (_deliveryVM.PageCommand == "SHOWTOTALS")
                {
                    // Totals open modally over this page.
                    await this.Navigation.PushModalAsync(new DeliveryTotalsPage(_deliveryVM));
                }
            }
        }
    }
}
