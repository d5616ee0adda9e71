/*
 * Lets DealCheckList act as an IDisplayActionSheet by forwarding each interface call unchanged to
 * the base class's dialog method of the same name.
 */
using System.Threading.Tasks;
using ZENVIVIO.RetailPDA.Converters;
using ZENVIVIO.RetailPDA.Interfaces;
using Newtonsoft.Json;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZENVIVIO.RetailPDA.Views
{
    public partial class DealCheckList : ScanCapableView, IDisplayActionSheet
    {
        /// <summary>
        /// The task yields the text of the button the user chose.
        /// </summary>
        Task<string> IDisplayActionSheet.DisplayActionSheet(string title, string cancel, string destruction, string[] buttons) => base.DisplayActionSheet(title, cancel, destruction, buttons);

        Task IDisplayActionSheet.DisplayAlert(string title, string message, string cancel) => base.DisplayAlert(title, message, cancel);

        /// <summary>
        /// Two-button form; the task's bool is true when the accept button is pressed.
        /// </summary>
        Task<bool> IDisplayActionSheet.DisplayAlert(
            string title,
            string message,
            string accept,
            string cancel)
            => base.DisplayAlert(title, message, accept, cancel);
    }
}
