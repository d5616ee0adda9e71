/*
 * Abstraction for showing an action sheet or an alert and awaiting the user's choice; the
 * signatures mirror the Xamarin.Forms Page methods of the same names.
 */
using System.Threading.Tasks;

namespace ZENVIVIO.RetailPDA.Interfaces
{
    public interface IDisplayActionSheet
    {
        Task<string> DisplayActionSheet(string title, string cancel, string destruction, params string[] buttons);

        Task DisplayAlert(string title, string message, string cancel);

        Task<bool> DisplayAlert(string title, string message, string accept, string cancel);
    }
}
