/*
 * Sets up a Xamarin.Forms page whose constructor builds its compiled XAML layout and then gives it
 * a new view model.
 */
using ZENVIVIO.RetailPDA.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZENVIVIO.RetailPDA.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DeliveryFromOrderQtyComparisonList : ContentPage
    {
        public DeliveryFromOrderQtyComparisonList()
        {
            InitializeComponent();
            ViewModels.DeliveryFromOrderQtyComparisonListViewModel model = new ViewModels.DeliveryFromOrderQtyComparisonListViewModel();
            // Each page instance gets its own view model, and the page's XAML bindings resolve
            // against it.
            BindingContext = model;
        }
    }
}
