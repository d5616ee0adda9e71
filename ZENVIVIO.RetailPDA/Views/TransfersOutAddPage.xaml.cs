/*
 * Page for starting an outbound transfer from a TransfersViewModel supplied as the binding
 * context. Each time it appears it clears the note, loads the transfer site list and re-enables
 * its buttons. Picking a site in the list enables the create button and stores that site on the
 * view model. Pressing create disables both buttons until the page appears again. The view model's
 * PropertyChanged event is attached when the binding context is set or the page appears, and
 * detached when it disappears.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZENVIVIO.RetailPDA.Models;
using ZENVIVIO.RetailPDA.ViewModels;
using Xamarin.Essentials;

namespace ZENVIVIO.RetailPDA.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TransfersOutAddPage : ContentPage
    {
        TransfersViewModel _transfersVM;
        public TransfersOutAddPage()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Setting BindingContext here runs OnBindingContextChanged, which stores the view model in
        /// _transfersVM and attaches the PropertyChanged handler.
        /// </summary>
        public TransfersOutAddPage(TransfersViewModel transfersVM)
        {
            InitializeComponent();
            BindingContext = transfersVM;
        }

        public async void OnBackClicked(object sender, EventArgs args)
        {
            await Navigation.PopAsync();
        }
        public void OnTransferClicked(object sender, EventArgs args)
        {
            Button createTransferButton = this.FindByName("btnCreateTransfer") as Button;
            Button backButton = this.FindByName("btnBack") as Button;
            // Both buttons stay disabled until OnAppearing enables them again.
            createTransferButton.IsEnabled = backButton.IsEnabled = false;
        }
        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            _transfersVM = BindingContext as TransfersViewModel;
            _transfersVM.PropertyChanged += Vm_PropertyChanged;
        }
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // OnAppearing attaches the handler again, so it is only attached while the page is
            // shown.
            _transfersVM.PropertyChanged -= Vm_PropertyChanged;
        }
        public void OnSelectedItem(object sender, EventArgs args)
        {
            // Selection events can arrive with no selected item, so only an actual selection
            // enables creation.
            if (sender is ListView siteListView && siteListView.SelectedItem != null)
            {
                var createTransferButton = (this.FindByName("btnCreateTransfer") as Button);
                createTransferButton.IsEnabled = true;
                // The "as" cast stores null if the selected item is not an ITransferSite.
                _transfersVM.SelectedTransferSite = siteListView.SelectedItem as RetailPDA.Models.ITransferSite;
            }

        }
        public async void OnTextCompleted(object sender, EventArgs e)
        {
        }
        protected async override void OnAppearing()
        {
            // Removing before adding leaves a single subscription even when
            // OnBindingContextChanged already attached one.
            _transfersVM.PropertyChanged -= Vm_PropertyChanged;
            _transfersVM.PropertyChanged += Vm_PropertyChanged;
            // The note is cleared in both the view model and the entry, and focus goes to the
            // entry.
            _transfersVM.TransfersNote = "";
            Entry entTransfersNote = this.FindByName("entTransfersNote") as Entry;
            entTransfersNote.Text = "";
            entTransfersNote.Focus();

            await _transfersVM.GetTransferSiteList();
            
            if(_transfersVM.TransferSiteList != null
                && _transfersVM.TransferSiteList.Count > 0)
            {
                _transfersVM.TransferSiteList.Clear();
            }
            
            ListView siteListView = this.FindByName("SiteListView") as ListView;
            BoxView dividerSiteList = this.FindByName("dividerSiteList") as BoxView;
            dividerSiteList.IsVisible = false;
            
            Button createTransferButton = this.FindByName("btnCreateTransfer") as Button;
            Button backButton = this.FindByName("btnBack") as Button;
            // This undoes the disabling done in OnTransferClicked.
            createTransferButton.IsEnabled = backButton.IsEnabled = true;
        }
        private async void Vm_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            
        }
    }
}
