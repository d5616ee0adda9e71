/*
 * Drives a product scanning screen where a PLU entry is committed to the view model's list, and a
 * quantity entry is locked or unlocked around it. After a non-empty PLU is committed the quantity
 * field stays disabled until the view model sets ScanningStatus to "ScanningProcessed", which
 * re-enables it and selects its text.
 */
using System;
using System.ComponentModel;
using ZENVIVIO.RetailPDA.Interfaces;
using ZENVIVIO.RetailPDA.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZENVIVIO.RetailPDA.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProductScanPage : ScanCapableView, IDisplayActionSheet
    {
        /// <summary>
        /// Set from BindingContext each time it changes; the other handlers read it.
        /// </summary>
        ProductScanViewModel viewModel;

        public ProductScanPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Passing null falls back to a fresh ProductScanViewModel.
        /// </summary>
        public ProductScanPage(ViewModel bindingContext) : base(bindingContext ?? new ProductScanViewModel())
        {
            InitializeComponent();
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            viewModel = BindingContext as ProductScanViewModel;
            viewModel.PropertyChanged += Vm_PropertyChanged;
        }

        public override ViewModel GetDefaultViewModel()
        {
            return new ProductScanViewModel();
        }

        protected override void OnAppearing()
        {
            // The page registers itself as the view model's action sheet displayer on every
            // appearance.
            viewModel.ActionSheetDisplayer = this;
        }

        private void Entry_Completed(object sender, EventArgs e)
        {
            viewModel.CommitToList();

            var target = this.FindByName("entPLUID");

            // A non-empty PLU locks quantity input until the view model reports processing.
            if (viewModel.PLUID.Length > 0)
            {
                var quantity = (this.FindByName("entQuantity") as Entry);
                quantity.IsEnabled = false;
            }
        }

        /// <summary>
        /// Changing the selection returns focus to the PLU entry.
        /// </summary>
        private void OnSelectionIndexChanged(object sender, EventArgs e)
        {
            (this.FindByName("entPLUID") as Entry).Focus();
        }

        void Vm_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(viewModel.ScanningStatus) && viewModel.ScanningStatus == "ScanningProcessed")
            {
                // The entry changes are posted to the main thread.
                Device.BeginInvokeOnMainThread(() =>
                {
                    var entQuantity = (this.FindByName("entQuantity") as Entry);
                    entQuantity.IsEnabled = true;
                    entQuantity.Focus();
                    entQuantity.CursorPosition = 0;
                    // Selecting all the text lets the next input replace it, for example "1" gives
                    // a selection of length 1.
                    entQuantity.SelectionLength = entQuantity.Text.Length;
                });
            }
        }
    }
}
