/*
 * Implements IDisplayActionSheet explicitly on this page by forwarding each call to the dialog
 * methods it inherits, so code that holds only the interface can show dialogs here.
 */
using ZENVIVIO.RetailPDA.CustomControls;
using ZENVIVIO.RetailPDA.Interfaces;
using ZENVIVIO.RetailPDA.Models;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
using Xamarin.Forms.Xaml;

namespace ZENVIVIO.RetailPDA.Views
{
    public partial class ScanEditReturnItemPage : ScanCapableView, IDisplayActionSheet
    {
        /// <summary>
        /// Explicit members are reachable only through the interface; base sends the call to the
        /// inherited page method.
        /// </summary>
        Task<string> IDisplayActionSheet.DisplayActionSheet(string title, string cancel, string destruction, string[] buttons)
        {
            return base.DisplayActionSheet(title, cancel, destruction, buttons);
        }

        Task IDisplayActionSheet.DisplayAlert(string title, string message, string cancel)
        {
            return base.DisplayAlert(title, message, cancel);
        }

        /// <summary>
        /// Resolves to true when accept is tapped, false for cancel.
        /// </summary>
        Task<bool> IDisplayActionSheet.DisplayAlert(string title, string message, string accept, string cancel)
        {
            return base.DisplayAlert(title, message, accept, cancel);
        }
    }
}
