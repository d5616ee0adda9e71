/*
 * A title, an icon and a page name for one entry of a menu list.
 */
using Xamarin.Forms;

namespace ZENVIVIO.RetailPDA.Models
{
    public class MyMenuItem
    {
        public string Title { get; set; }
        public string Icon { get; set; }
        public string PageName { get; set; }
    }
}
