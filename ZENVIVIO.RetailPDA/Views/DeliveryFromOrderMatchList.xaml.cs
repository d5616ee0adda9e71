using System;

using ZENVIVIO.RetailPDA.Models;
using ZENVIVIO.RetailPDA.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZENVIVIO.RetailPDA.Views
{

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DeliveryFromOrderMatchList : ContentPage
    {
        DeliveryViewModel deliveryVM;

        public DeliveryFromOrderMatchList(DeliveryViewModel vm)
        {

            InitializeComponent();

            // Kept in a field and also used as the binding context for both lists.
            deliveryVM = vm;
            BindingContext = deliveryVM;

        }

        #region dismiss

        public async void OnDismissClicked(object sender, EventArgs args)
        {
            // This page is shown modally, so it is closed with PopModalAsync.
            await Navigation.PopModalAsync();
        }

        #endregion

        #region gesturehandler in xaml


        //tapping resource L1 switches the view to L2
        void OnTapGestureRecognizerTappedL1(object sender, EventArgs args)
        {
            //this m'sender is an example of event.sender object creating by the invokation at runtime.
            //I change the view visibility base on tap gesture on L1 resource. Handled in XAML file by
            //GestureRecognizers element in same form that the ListView L1 resides.
            (sender as ListView).IsVisible = false;
            (this.FindByName("MainListViewAlt") as ListView).IsVisible = true;


        }

        //tapping resource L2 switches the view to L1
        void OnTapGestureRecognizerTappedL2(object sender, EventArgs args)
        {

            (sender as ListView).IsVisible = false;
            (this.FindByName("MainListView") as ListView).IsVisible = true;

        }

        #endregion

        #region L1 listview tap events
        public void OnItemSelectedL1(object sender, EventArgs e)
        {

            //creates object of type 'ListView' 
            ListView lv = this.FindByName("MainListView") as ListView;
            // Choosing a row swaps to the other list. Both selections are cleared, so the same row
            // can raise ItemSelected again next time.
            ListView lv1 = this.FindByName("MainListViewAlt") as ListView;
            lv.IsVisible = false;
            lv1.IsVisible = true;
            lv.SelectedItem = null;
            lv1.SelectedItem = null;
        }
        #endregion

        #region L2 listview tap events
        public void OnItemSelectedL2(object sender, EventArgs e)
        {

            //creates object of type 'ListView' 
            ListView lv = this.FindByName("MainListViewAlt") as ListView;
            // Mirror of OnItemSelectedL1: swaps back to the first list and clears both selections.
            ListView lv1 = this.FindByName("MainListView") as ListView;
            lv.IsVisible = false;
            lv1.IsVisible = true;
            lv.SelectedItem = null;
            lv1.SelectedItem = null;
        }


        #endregion


    }

}
