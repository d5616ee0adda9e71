/*
 * Implements IDisplayActionSheet on the order scan page by forwarding each interface method to the
 * dialog methods the page inherits, so code holding only the interface can show prompts here.
 */
using ZENVIVIO.RetailPDA.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Threading.Tasks;
using ZENVIVIO.RetailPDA.Interfaces;
using ZXing.Net.Mobile.Forms;

namespace ZENVIVIO.RetailPDA.Views
{
    public partial class OrderScanItemPage : ScanCapableView, IDisplayActionSheet
    {
        /// <summary>
        /// These are explicit implementations, reachable only through an IDisplayActionSheet
        /// reference, and base calls the inherited page method.
        /// </summary>
        Task<string> IDisplayActionSheet.DisplayActionSheet(string title, string cancel, string destruction, params string[] buttons) => base.DisplayActionSheet(title, cancel, destruction, buttons);
        Task IDisplayActionSheet.DisplayAlert(string title, string message, string cancel) => base.DisplayAlert(title, message, cancel);
        /// <summary>
        /// Resolves to true when the accept button is tapped.
        /// </summary>
        Task<bool> IDisplayActionSheet.DisplayAlert(string title, string message, string accept, string cancel) => base.DisplayAlert(title, message, accept, cancel);
    }
}
