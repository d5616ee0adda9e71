/*
 * Builds the logout screen from its compiled XAML and binds it to a new LogoutViewModel.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using ZENVIVIO.RetailPDA.ViewModels;

namespace ZENVIVIO.RetailPDA.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class LogoutPage : ContentPage
	{
		public LogoutPage()
		{
			InitializeComponent();
			BindingContext = new LogoutViewModel();
		}
	}
}
