/*
 * Shows the lines of the current return, bound to a ReturnsViewModel that the scan and edit page
 * also uses. Each time the page appears, it re-subscribes to the view model's PropertyChanged,
 * drops "Returns - Add" pages from the navigation stack, disables editing, reloads the lines and
 * stops scan listening. Selecting a line enables editing, and tapping the trash icon asks for
 * confirmation before running the remove command. PageCommand changes push a
 * ScanEditReturnItemPage over the same view model, and the subscription is dropped when the page
 * disappears or the back button is pressed.
 */
using System;
using System.ComponentModel;
using ZENVIVIO.RetailPDA.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZENVIVIO.RetailPDA.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ReturnsLinesPage : ContentPage
    {
        /// <summary>
        /// OnAppearing re-reads this from BindingContext, so a BindingContext set later takes over.
        /// </summary>
        ReturnsViewModel _returnsVM;

        /// <summary>
        /// Passing in the caller's view model lets this page and the scan page share one current
        /// return and selected line.
        /// </summary>
        public ReturnsLinesPage(ReturnsViewModel returnsVM)
        {
            InitializeComponent();
            _returnsVM = returnsVM;
            BindingContext = returnsVM;
        }

       public ReturnsLinesPage()
        {
            InitializeComponent();
            _returnsVM = new ReturnsViewModel();
            BindingContext = _returnsVM;

        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
        }

        // First fires when the page is first created
        // Then each time the page is returned to
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            try
            {
                // If BindingContext is not a ReturnsViewModel, this is null and the next line
                // throws; the empty catch then skips the rest of the setup.
                _returnsVM = this.BindingContext as ReturnsViewModel;

                // Removing before adding stops handlers from stacking up when the page appears
                // again.
                _returnsVM.PropertyChanged -= Vm_PropertyChanged;
                _returnsVM.PropertyChanged += Vm_PropertyChanged;

                // Clear any "Returns - Add" pages from the back navigation because they need to be created anew each time
                foreach (Page pg in Navigation.NavigationStack)
                {
                    ContentPage contentpg = pg as ContentPage;
                    if (contentpg.Title != null)
                        if (contentpg.Title.StartsWith("Returns - Add"))
                            Navigation.RemovePage(contentpg);
                }

                // Editing stays off until OnSelectedItem sees a selection.
                var editBtn = this.FindByName<View>("btnEditLine") as Button;
                editBtn.IsEnabled = false;
                if (_returnsVM != null)
                {
                    // Lines are reloaded on every appearance, so changes made on the scan page
                    // show up here when the user returns.
                    await _returnsVM.GetCurrentReturnLines();
                    _returnsVM.RemoveScanListener();
                }
            }
            catch (Exception)
            {
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            if (_returnsVM != null)
            {
                // Unsubscribing stops PageCommand changes from pushing pages while this page is
                // not shown.
                _returnsVM.PropertyChanged -= Vm_PropertyChanged;
            }
        }

        #region Methods

        // Handle the selection interaction from the listview
        // This includes clearing the current selected records
        public void OnSelectedItem(System.Object sender, System.EventArgs args)
        {
            var emailListView = sender as ListView;
            if (emailListView != null && emailListView.SelectedItem != null)
            {
                // The trash handler and the EDITLINE command both act on this value.
                _returnsVM.SelectedReturnLine = emailListView.SelectedItem as Models.IReturnLine;
                (this.FindByName("btnEditLine") as Button).IsEnabled = true;
                _returnsVM.SetIsSelectedFlags();
            }
        }

        public async void OnTapTrashRemove(System.Object sender, System.EventArgs args)
        {
            foreach (Models.IReturnLine rl in _returnsVM.CurrentReturnLines)
            {
                // Only the line whose RecordID matches the selection prompts. RemoveLineCmd takes
                // no argument, so it acts on the view model's own state.
                if (_returnsVM.SelectedReturnLine != null && _returnsVM.SelectedReturnLine.RecordID == rl.RecordID)
                {
                    bool answer = await DisplayAlert("Remove Item", "Are you sure you wish to remove this item -" + rl.PLUDescription + "- ?", "YES", "NO");
                    if (answer)
                    {
                        if (_returnsVM.RemoveLineCmd.CanExecute(null)) _returnsVM.RemoveLineCmd.Execute(null);
                    }
                }
            }
        }

        // Handle onClick events for the Back button
        //
        // Clean-up our PropertyChanged since we don't need it anymore
        public async void OnBackButtonPressed(System.Object sender, System.EventArgs args)
        {
            if (_returnsVM != null)
            {
                _returnsVM.PropertyChanged -= Vm_PropertyChanged;
            }
            // While the view model is busy the page stays, but it is already unsubscribed until
            // OnAppearing runs again.
            if (_returnsVM != null && !_returnsVM.IsBusy)
            {
                await Navigation.PopAsync();
            }
        }

        #endregion

        #region ViewModel event handlers

        // React to ViewModel events
        async void Vm_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The view model signals navigation by changing PageCommand.
            if (e.PropertyName == "PageCommand")
            {
                if (_returnsVM.PageCommand == "SCANNEW")
                {
                    var newPricingChangePage = new ScanEditReturnItemPage(_returnsVM);

                    // Start a new return line for the current return before switching
                    // to the scan page.
                    _returnsVM.SelectedReturnLine = new Models.ReturnLine(_returnsVM.CurrentReturnsRecord.ReturnID);

                    // The new line is set before the push so the scan page starts with it, and
                    // scanning starts only after the push finishes.
                    await Navigation.PushAsync(newPricingChangePage);

                    _returnsVM.StartScanning();
                }
                else if (_returnsVM.PageCommand == "EDITLINE")
                {
                    // EDITLINE navigates only when a line is selected; the scan page then edits
                    // that line.
                    if (_returnsVM.SelectedReturnLine != null)
                    {
                        var scanEditReturnItemPage = new ScanEditReturnItemPage(_returnsVM);
                        await Navigation.PushAsync(scanEditReturnItemPage);
                    }
                }
            }
        }
        #endregion
    }
}
