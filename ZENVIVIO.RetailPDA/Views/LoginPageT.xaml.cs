/*
 * Login page with XAML compiled at build time; it can be created empty or with a LoginViewModel
 * set as the source for its bindings.
 */
using ZENVIVIO.RetailPDA.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZENVIVIO.RetailPDA.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginPageT : ContentPage
    {

        public LoginPageT()
        {
            InitializeComponent();
        }

        public LoginPageT(LoginViewModel loginViewModel)
        {
            InitializeComponent();
            // Set after InitializeComponent, so the bindings declared in XAML already exist and
            // resolve against this view model.
            BindingContext = loginViewModel;
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
        }

    }
}
