/*
 * Drives modal navigation from a shared menu view model. On each appearance the page creates that
 * model on first use and binds both itself and its master pane to it, which subscribes to the
 * model's changes. A CurrentPage change builds and pushes a page, and IsDismissed becoming true
 * pops one.
 */
using System;

using Xamarin.Forms;

using ZENVIVIO.RetailPDA.Models;
using System.ComponentModel;
using ZENVIVIO.RetailPDA.ViewModels;
using Xamarin.Forms.Xaml;

namespace ZENVIVIO.RetailPDA.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PreLoginMasterDetailPage : MasterDetailPage
    {
        /// <summary>
        /// Created once and reused, so later appearances rebind the same model.
        /// </summary>
        MenuPageViewModel vm;
        public PreLoginMasterDetailPage()
        {
            InitializeComponent();

            Detail.IsVisible = true;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            if (vm == null)
            {
                vm = new MenuPageViewModel();
            }


            this.Master.BindingContext = vm;
            this.BindingContext = vm;
        }

        protected override void OnBindingContextChanged()
        {
            var vm = BindingContext as MenuPageViewModel;
            // The context must be a MenuPageViewModel, and each rebinding adds another handler.
            vm.PropertyChanged += new PropertyChangedEventHandler(Vm_PropertyChanged);

            base.OnBindingContextChanged();
        }

        private async void Vm_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var vm = BindingContext as MenuPageViewModel;
            if (e.PropertyName == "CurrentPage")
            {
                try
                {
                    // CurrentPage's text must name a type Type.GetType resolves, with a
                    // parameterless constructor; otherwise the exception is swallowed and nothing
                    // is pushed.
                    var page = (Page)Activator.CreateInstance(Type.GetType(vm.CurrentPage.ToString()));
                    if (page.BindingContext is ViewModel viewModel)
                    {
                        // Links the new page's view model back to this menu model.
                        viewModel.MdMenu = vm;
                    }
                    await Navigation.PushModalAsync(page);
                }
                catch (Exception)
                {
                }
            }
            if (e.PropertyName == "IsDismissed")
            {
                if (vm.IsDismissed == true)
                {
                    await Navigation.PopModalAsync();
                }
            }
        }
    }
}
