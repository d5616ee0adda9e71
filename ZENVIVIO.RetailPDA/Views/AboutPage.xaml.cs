/*
 * Shows the about screen, binding it to a new AboutViewModel for each page instance.
 */
using ZENVIVIO.RetailPDA.ViewModels;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZENVIVIO.RetailPDA.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class AboutPage : ContentPage
	{
		public AboutPage()
		{
			InitializeComponent();
			BindingContext = (new AboutViewModel());
		}
	}
}
