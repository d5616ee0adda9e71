/*
 * Subclasses the Xamarin.Forms Entry without adding any behaviour of its own.
 */
using Xamarin.Forms;
namespace ZENVIVIO.RetailPDA.Renderer
{
    public class CustomEntryK : Entry
    {
        public CustomEntryK()
        {
        }
    }
}
