using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZENVIVIO.RetailPDA.ViewModels;
using ZENVIVIO.RetailPDA.Models;
using ZENVIVIO.RetailPDA.Interfaces;

namespace ZENVIVIO.RetailPDA.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DealTestLinesPage : ContentPage, IDisplayActionSheet
    {
        #region --- Private Properties ---
        DealViewModel dealVM;
        #endregion

        #region --- Constructors ---
        /// <summary>
        /// Only sets the binding context. The dealVM field is read from it in OnAppearing.
        /// </summary>
        public DealTestLinesPage(DealViewModel dealVM)
        {
            InitializeComponent();
            this.BindingContext = dealVM;
        }

        /// <summary>
        /// Creates and binds its own view model when none is passed in.
        /// </summary>
        public DealTestLinesPage()
        {
            InitializeComponent();
            this.dealVM = new DealViewModel();
            this.BindingContext = dealVM;
        }
        #endregion

        #region --- Overridden Methods ---
        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
        }
        #endregion

        #region --- Protected Methods ---

        /// <summary>
        /// When the page is shown, the promotion lines of the current deal are loaded and the scan listener is removed.
        /// The lines list is made visible once it holds at least one line.
        /// </summary>
        protected async override void OnAppearing()
        {
            base.OnAppearing();
            try
            {
                dealVM = this.BindingContext as DealViewModel;
                // Remove-then-add keeps a single subscription across repeated appearances.
                dealVM.PropertyChanged -= Vm_PropertyChanged;
                dealVM.PropertyChanged += Vm_PropertyChanged;

                if (dealVM != null)
                {
                    // Lines are loaded first. The scan listener is then removed for as long as
                    // this page is shown, and OnDisappearing restores it with ReEnableScan.
                    await dealVM.GetCurrentPromotionLines();

                    dealVM.RemoveScanListener();
                }

                // The lines list is switched on only when at least one line exists. With none it
                // keeps its XAML visibility.
                if (dealVM.CurrentRecord.AllLines != null && dealVM.CurrentRecord.AllLines.Count > 0)
                {
                    var OperViewLinesList = this.FindByName("PromotionLinesView") as ListView;
                    OperViewLinesList.IsVisible = true;
                }
            }
            catch (Exception ex)
            {

            }
        }


        /// <summary>
        /// Re-enables scanning and stops listening to the view model when the page is left.
        /// </summary>
        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            if (dealVM != null)
            {
                // Pairs with RemoveScanListener in OnAppearing, so scanning works again on the
                // page underneath.
                dealVM.ReEnableScan();

                dealVM.PropertyChanged -= Vm_PropertyChanged;
            }
        }

        #endregion

        #region --- BackButton ---

        public async void OnBackButtonPressed(object sender, EventArgs args)
        {
            // Back is ignored while the view model is busy, so the page cannot be popped during a
            // load.
            if (dealVM != null && !dealVM.IsBusy)
            {
                await Navigation.PopAsync();
            }
        }

        #endregion

        #region ---------------------- Listen for Command Event -------------------------

        /// <summary>
        /// Listener for view model property changes
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void Vm_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
        }
        #endregion
    }
}
