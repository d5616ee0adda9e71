/*
 * Code-behind of the new product page. It binds to the given ProductSetupViewModel and registers
 * itself as that view model's action sheet displayer. The cost, price, margin and PLOF entries are
 * enabled only once a description is keyed. The view model recalculates the margin after cost or
 * price is entered, or the retail price after the margin is changed. Group and supplier selection
 * open modal pages that share the same view model, and cancel closes this modal page.
 */
using System;
using Xamarin.Forms;
using ZENVIVIO.RetailPDA.ViewModels;

namespace ZENVIVIO.RetailPDA.Views
{
    // the new product page's code-behind; its layout is built in ProductSetupView.Layout.cs
    public partial class ProductSetupView : Interfaces.IDisplayActionSheet
    {
        private Grid controlGrid;
        private Label lblPLUID, lblDescription, lblCostLabel, lblUIOLabel, lblPrice, lblVATLabel, lblMargin, lblPLOF;
        private Label lblGroupLabel, lblGroupValue, lblSupplierID, lblSelectedSupplier, lblPLULabelType;
        private Entry entDescription, entCost, entPrice, entMargin, entPLOF;
        private Picker pickerPackSizes, pickerVATScales, pkrPLULabelTypeVal;
        private Button btnGroupSelect, btnBack, btnSavePLU;
        private ProductSetupViewModel viewModel;
        /// <summary>
        /// The margin text when the margin entry gained focus, compared with the text when it loses
        /// focus.
        /// </summary>
        private string marginOnFocus;

        public ProductSetupView(ProductSetupViewModel vm)
        {
            InitializeComponent();
            viewModel = vm;
            viewModel.ActionSheetDisplayer = this;
            BindingContext = viewModel;
        }

        // the figures are keyed once the product has a description
        void OnDecriptionCompleted(object sender, EventArgs e)
        {
            EnableFigures();
            // Focus moves to cost only when EnableFigures has just enabled it, that is, when the
            // description is not blank.
            if (entCost.IsEnabled) entCost.Focus();
        }

        void OnDescriptionUnfocussed(object sender, FocusEventArgs e)
        {
            EnableFigures();
        }

        private void EnableFigures()
        {
            // A description of only spaces counts as none, so the figures stay disabled. Clearing
            // the description disables them again.
            bool hasDescription = !string.IsNullOrWhiteSpace(entDescription.Text);
            entCost.IsEnabled = entPrice.IsEnabled = entMargin.IsEnabled = entPLOF.IsEnabled = hasDescription;
        }

        void OnCostFocussed(object sender, FocusEventArgs e)
        {
            SelectAll(sender as Entry);
        }

        void OnCostTextChanged(object sender, TextChangedEventArgs e)
        {
        }

        void OnCostCompleted(object sender, EventArgs e)
        {
            // The margin is recalculated from cost and price before focus moves on to the price.
            viewModel.CalculateMargin();
            entPrice.Focus();
        }

        void OnPriceFocussed(object sender, FocusEventArgs e)
        {
            SelectAll(sender as Entry);
        }

        void OnPriceTextChanged(object sender, TextChangedEventArgs e)
        {
        }

        void UnfocussedEntPrice(object sender, FocusEventArgs e)
        {
            viewModel.CalculateMargin();
        }

        void OnMarginFocussed(object sender, FocusEventArgs e)
        {
            marginOnFocus = entMargin.Text;
            SelectAll(sender as Entry);
        }

        void OnMarginTextChanged(object sender, TextChangedEventArgs e)
        {
        }

        // a margin keyed by the user sets the price
        void OnMarginUnfocussed(object sender, FocusEventArgs e)
        {
            // Example: if the margin showed "30" on focus and still shows "30" on leaving, nothing
            // is recalculated, so tabbing through the margin does not overwrite a keyed price. If
            // it was changed to "35", the retail price is recalculated.
            if (entMargin.Text != marginOnFocus) viewModel.CalculateRetailPrice();
        }

        private void SelectAll(Entry entry)
        {
            // The selection is applied on the main thread after the focus handler returns. Null or
            // empty text leaves nothing to select.
            Device.BeginInvokeOnMainThread(() =>
            {
                if (entry != null && entry.Text != null && entry.Text.Length > 0)
                {
                    entry.CursorPosition = 0;
                    entry.SelectionLength = entry.Text.Length;
                }
            });
        }

        async void OnGroupSelectBtnClicked(object sender, EventArgs e)
        {
            await Navigation.PushModalAsync(new PLUGroupSelectionView(viewModel));
        }

        async void OnSupplierSelectClicked(object sender, EventArgs e)
        {
            await Navigation.PushModalAsync(new SupplierSelectionPage(viewModel));
        }

        async void OnCancelClicked(object sender, EventArgs e)
        {
            await Navigation.PopModalAsync();
        }
    }
}
