/*
 * Shows a compiled XAML page bound to a caller-supplied login view model, and removes itself from
 * the modal stack on confirmation.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZENVIVIO.RetailPDA.ViewModels;

namespace ZENVIVIO.RetailPDA.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SiteSelectionPage : ContentPage
    {
        public SiteSelectionPage(LoginViewModel vm)
        {
            InitializeComponent();
            // The caller's view model instance becomes the binding source for this page's
            // bindings.
            BindingContext = vm;
        }

        public async void OnConfirm(object sender, EventArgs args)
        {
            // Pops the top modal page, which is this page only if it was pushed modally.
            await Navigation.PopModalAsync();
        }
    }
}
