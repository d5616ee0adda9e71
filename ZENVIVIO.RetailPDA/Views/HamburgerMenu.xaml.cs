/*
 * Menu page whose code-behind watches its bound MenuPageViewModel: when the binding context
 * changes, it subscribes to that view model's PropertyChanged and checks the dismissal flag in the
 * handler.
 */
using ZENVIVIO.RetailPDA.Views;
using System.ComponentModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZENVIVIO.RetailPDA.ViewModels;
namespace ZENVIVIO.RetailPDA.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HamburgerMenu : ContentPage
    {
        MenuPageViewModel vm = new MenuPageViewModel();
        public HamburgerMenu()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Runs whenever a view model is bound and subscribes to its property notifications.
        /// </summary>
        protected override void OnBindingContextChanged()
        {
            (BindingContext as MenuPageViewModel).PropertyChanged += Vm_PropertyChanged;
            base.OnBindingContextChanged();
        }
        void Vm_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Reads the bound instance, not the field above.
            var vm = (BindingContext as MenuPageViewModel);
            if (e.PropertyName == "IsDimissed" && vm.IsDismissed)
            {
            }
        }
    }
}
