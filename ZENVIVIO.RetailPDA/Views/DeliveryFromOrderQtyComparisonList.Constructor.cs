/*
 * Constructor for a Xamarin.Forms content page whose XAML is compiled at build time; creating the
 * page only builds its visual tree.
 */
using ZENVIVIO.RetailPDA.Behaviours;
using ZENVIVIO.RetailPDA.Helpers.Extensions;
using ZENVIVIO.RetailPDA.Helpers.Managers;
using ZENVIVIO.RetailPDA.Interfaces;
using ZENVIVIO.RetailPDA.Messages;
using ZENVIVIO.RetailPDA.Models;
using ZENVIVIO.RetailPDA.Setup;
using ZENVIVIO.RetailPDA.Themes;
using ZENVIVIO.RetailPDA.ViewModels;
using ZENVIVIO.RetailPDA.Views.CustomViews;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZENVIVIO.RetailPDA.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class DeliveryFromOrderQtyComparisonList : ContentPage
	{
		public DeliveryFromOrderQtyComparisonList()
		{
			// Builds the controls declared in the page's XAML; named elements stay null until this
			// call runs.
			InitializeComponent();
		}
	}
}
