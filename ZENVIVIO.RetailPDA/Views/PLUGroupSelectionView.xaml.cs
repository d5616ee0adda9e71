/*
 * Modal page for picking a group or department, bound to either a product-setup or a price-check
 * view model. Each constructor records the view model's selected group when the page opens.
 * Confirming just closes the modal and keeps whatever the bindings changed. Dismissing writes the
 * recorded group back before closing. Completing a department code clears the name search box.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZENVIVIO.RetailPDA.ViewModels;

namespace ZENVIVIO.RetailPDA.Views
{ 
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PLUGroupSelectionView : ContentPage
    {
        /// <summary>
        /// Selection as it stood when the page opened; dismiss restores it.
        /// </summary>
        private Models.GroupDeparmentEntry originalSelectedGroup;
        public PLUGroupSelectionView(ProductSetupViewModel vm)
        {
            InitializeComponent();
            BindingContext = vm;
            originalSelectedGroup = vm.SelectedGroupDept;
        }

        public PLUGroupSelectionView(PriceCheckViewModel vm)
        {
            InitializeComponent();
            BindingContext = vm;
            originalSelectedGroup = vm.SelectedGroupDept;
        }

        public async void OnConfirmClicked(object sender, EventArgs args)
        {
            // No copying is needed here, because the bindings already wrote the new selection into
            // the view model.
            await Navigation.PopModalAsync();
        }

        public async void OnDismissClicked(object sender, EventArgs args)
        {
            if (BindingContext is ProductSetupViewModel vm)
            {
                // Undoes any selection made while the modal was open.
                vm.SelectedGroupDept = originalSelectedGroup;
                await Navigation.PopModalAsync();
            }
            else
            {
                (BindingContext as PriceCheckViewModel).SelectedGroupDept = originalSelectedGroup;
                await Navigation.PopModalAsync();
            }
        }

        public void OnSearchClicked(object sender, EventArgs args)
        {           
        }
        public void OnDeptCodeEntryCompleted(object sender, EventArgs args)
        {
            Entry entDeptNameSearch = FindByName<View>("entDeptNameSearch") as Entry;
            Entry entDeptCodeSearch = FindByName<View>("entDeptCodeSearch") as Entry;

            // Only a non-empty code clears the name field, so the two search boxes never both keep
            // text after a code is entered.
            if (!string.IsNullOrEmpty(entDeptCodeSearch.Text))
            {
                entDeptNameSearch.Text = "";
            }
        }

        private void HeaderTapped(object sender, EventArgs args)
        {
            ProductSetupViewModel vm = BindingContext as ProductSetupViewModel;
        }

        private void Vm_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {           
        }
    }
}
