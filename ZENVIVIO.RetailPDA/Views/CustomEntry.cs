/*
 * Declares an Entry subclass with no added members, so it behaves exactly like Entry.
 */
using Xamarin.Forms;

namespace ZENVIVIO.RetailPDA.Views
{
	public class CustomEntry : Entry
	{
	}
}
