/*
 * Page bound to the caller's DeliveryViewModel; the back handler pops the navigation stack, and
 * the completed delivery reference reveals the create button.
 */
using ZENVIVIO.RetailPDA.ViewModels;
using System;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.Xaml;

namespace ZENVIVIO.RetailPDA.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class OrderDeliveryAddPage : ContentPage
	{
		public OrderDeliveryAddPage (DeliveryViewModel deliveryVM)
		{
			InitializeComponent ();
			BindingContext = deliveryVM;
		}

		public async void OnBackClicked(object sender, EventArgs args)
		{
			await Navigation.PopAsync();
		}

		/// <summary>
		/// Looks the button up by its XAML name, so renaming it in markup makes this handler throw.
		/// </summary>
		public void OnCompletedDeliveryRef(object sender, EventArgs args)
		{
			((Button)FindByName("btnCreateDelivery")).IsVisible = true;
		}

		protected override void OnBindingContextChanged ()
		{
			base.OnBindingContextChanged ();
		}
	}
}
