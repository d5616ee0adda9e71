/*
 * Shows the open returns for the handheld: each time the page appears it asks its view model to
 * load them, and a tapped row becomes the current return. Navigation follows the view model, not
 * the buttons. The page listens to the view model's PageCommand property and opens the add page or
 * the lines page for each command value, passing the same view model instance to each.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;

using ZENVIVIO.RetailPDA.ViewModels;
using ZENVIVIO.RetailPDA.Services;
using ZENVIVIO.RetailPDA.Models;


namespace ZENVIVIO.RetailPDA.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ReturnsListPage : ContentPage
    {
        private ReturnsViewModel returnVM = null;
        public ReturnsListPage()
        {
            InitializeComponent();
            BindingContext = new ReturnsViewModel();
            returnVM = this.BindingContext as ReturnsViewModel;
            // The subscription is made once here, so the handler runs for every PageCommand change
            // while this page exists.
            returnVM.PropertyChanged += Vm_PropertyChanged;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // Reads the binding context again, so the load uses whichever view model is bound now;
            // any other context type skips the load.
            returnVM = BindingContext as ReturnsViewModel;
            if (returnVM != null)
            {
                await returnVM.GetOpenReturns();
            }
        }

        public async void OnBackClicked(System.Object sender, System.EventArgs args)
        {
            await Navigation.PopAsync();

        }

        public void OnSelectedItem(System.Object sender, System.EventArgs args)
        {
            var lv = sender as ListView;
            if (lv != null && lv.SelectedItem != null)
            {
                // Anything other than an IReturn is stored as null.
                returnVM.CurrentReturnsRecord = lv.SelectedItem as IReturn;
            }
        }

        private async void Vm_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "PageCommand")
            {
                // These are case-sensitive string matches; any other value opens no page.
                if (returnVM.PageCommand.Equals("AddReturn"))
                {
                    await Navigation.PushAsync(new ReturnsAddPage(returnVM));
                }
                if (returnVM.PageCommand.Equals("EditReturn"))
                {
          
                    var linesPage = new ReturnsLinesPage(returnVM);
                    // ReturnID comes from the row chosen in OnSelectedItem, before the lines page
                    // is shown.
                    returnVM.ReturnID = returnVM.CurrentReturnsRecord.ReturnID;

                    await Navigation.PushAsync(linesPage);
                }
                if (returnVM.PageCommand.Equals("ADDEDRETURN"))
                {

                    // ReturnID is not changed here, so the lines page uses whatever value the view
                    // model already holds.
                    ReturnsLinesPage _returnsLinesPage = new ReturnsLinesPage(returnVM);
                    
                    await Navigation.PushAsync(_returnsLinesPage);
                }
            }
        }

    }
}
