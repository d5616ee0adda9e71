/*
 * Lets code that holds only an IDisplayActionSheet reference show prompts on this page. Each
 * interface method is implemented explicitly, so it is reachable only through that interface, and
 * it passes its arguments unchanged to the same-named ScanCapableView base method and returns that
 * task.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Threading.Tasks;

using ZENVIVIO.RetailPDA.CustomControls;
using ZENVIVIO.RetailPDA.Models;
using ZENVIVIO.RetailPDA.Interfaces;
 

namespace ZENVIVIO.RetailPDA.Views
{
    public partial class ScanEditStockItemPage : ScanCapableView, IDisplayActionSheet
    {
        Task<string> IDisplayActionSheet.DisplayActionSheet (string title, string cancel, string destruction, string[] buttons) 
        {
            return base.DisplayActionSheet(title, cancel, destruction, buttons);
        } 

        Task IDisplayActionSheet.DisplayAlert(string title, string message, string cancel)
        {
            return base.DisplayAlert(title, message, cancel);
        }

        /// <summary>
        /// The two-button overload differs from the one above only by the accept text, and its bool
        /// result comes straight from the base call.
        /// </summary>
        Task<bool> IDisplayActionSheet.DisplayAlert(string title, string message, string accept, string cancel)
        {
            return base.DisplayAlert(title, message, accept, cancel);
        }
    }
}
