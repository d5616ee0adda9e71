/*
 * Colours an attached Entry red while its text parses to an integer outside the accepted quantity
 * range, and back to the default colour otherwise. The handler is hooked on attach and unhooked on
 * detach.
 */
using Xamarin.Forms;

namespace ZENVIVIO.RetailPDA.Behaviours
{
    public class MaxQuantityBehavior : Behavior<Entry>
    {        
        protected override void OnAttachedTo(Entry entry)
        {
            entry.TextChanged += OnEntryTextChanged;
            base.OnAttachedTo(entry);
        }

        protected override void OnDetachingFrom(Entry entry)
        {
            entry.TextChanged -= OnEntryTextChanged;
            base.OnDetachingFrom(entry);
        }


        private void OnEntryTextChanged(object sender, TextChangedEventArgs args)
        {
            // If parsing fails, iVal stays 0, so empty or non-numeric text keeps the default
            // colour.
            int.TryParse(args.NewTextValue, out int iVal);
            var isValid = true;

            // The accepted range is -9998 to 9999: 10000 and -9999 turn red, while 9999 stays
            // default.
            if (iVal > 9999 || iVal <= -9999)
            {
                isValid = false;
            }
            ((Entry)sender).TextColor = isValid ? Color.Default : Color.Red;
        }
    }
}
