/*
 * Shows the current deal from Session in two labels and lets callers show an action sheet through
 * the app's main page.
 */
using System;
using System.Threading.Tasks;
using ZENVIVIO.RetailPDA.Effects;
using ZENVIVIO.RetailPDA.Interfaces;
using ZENVIVIO.RetailPDA.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZENVIVIO.RetailPDA.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DealCheckTestPage : ScanCapableView, IDisplayActionSheet
    {
        /// <summary>
        /// Because of `new`, code that holds this page as a ScanCapableView reaches the inherited
        /// member, not this field.
        /// </summary>
        public new EventHandler<ScanCapableViewEventArgs> ViewDispatcher;

        public DealCheckTestPage()
        {
            InitializeComponent();
            lblDealCaption.Text = $"Check {Session.CURRENTDEAL}";
            // Appends to the label's existing text instead of replacing it.
            lblProductQuantity.Text += $" {Session.CURRENTDEAL}";
        }

        public async Task<string> DisplayActionSheetPrompt(string title, string cancel, params string[] buttons)
        {
            // Passes null as the destruction button, so only cancel and the given buttons show.
            return await Xamarin.Forms.Application.Current.MainPage.DisplayActionSheet(title, cancel, null, buttons);
        }
    }
}
