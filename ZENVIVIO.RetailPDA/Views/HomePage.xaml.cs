/*
 * Home page that builds its XAML layout and then binds it to a new AboutViewModel.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZENVIVIO.RetailPDA.ViewModels;
namespace ZENVIVIO.RetailPDA.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HomePage : ContentPage
    {
        
        public HomePage()
        {
            InitializeComponent();
            // Set after InitializeComponent, once the XAML elements exist.
            this.BindingContext = new AboutViewModel();
        }
        public void OnTapGestureRecognizerTapped(object sender, EventArgs args)
        {
        }
    }
}
