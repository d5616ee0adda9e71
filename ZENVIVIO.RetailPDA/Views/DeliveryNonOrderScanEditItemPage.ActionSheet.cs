/*
 * Lets code that holds only an IDisplayActionSheet show action sheets and alerts on this page;
 * each member passes its arguments to the inherited page dialog and returns that task unchanged.
 */
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

using ZENVIVIO.RetailPDA.Interfaces;
using ZENVIVIO.RetailPDA.ViewModels;
using ZENVIVIO.RetailPDA.CustomControls;

namespace ZENVIVIO.RetailPDA.Views
{
    public partial class DeliveryNonOrderScanEditItemPage : ScanCapableView, IDisplayActionSheet
    {
        /// <summary>
        /// Implemented explicitly, so these members can be called only through an
        /// IDisplayActionSheet reference, not through the page type itself.
        /// </summary>
        Task<string> IDisplayActionSheet.DisplayActionSheet(string title, string cancel, string destruction, string[] buttons)
        {
            return base.DisplayActionSheet(title, cancel, destruction, buttons);
        }
        Task IDisplayActionSheet.DisplayAlert(string title, string message, string cancel)
        {
            return base.DisplayAlert(title, message, cancel);
        }
        Task<bool> IDisplayActionSheet.DisplayAlert(string title, string message, string accept, string cancel)
        {
            return base.DisplayAlert(title, message, accept, cancel);
        }
    }
}
