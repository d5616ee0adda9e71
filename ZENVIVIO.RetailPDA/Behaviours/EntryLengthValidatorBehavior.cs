/*
 * Trims an Entry's text to MaxLength on every TextChanged; the handler is added on attach and
 * removed on detach. The trim raises TextChanged once more, and that call finds the text within
 * the limit. MaxLength defaults to 0, so a behavior with no MaxLength set empties any typed text:
 * "a" becomes "".
 */
using Xamarin.Forms;

namespace ZENVIVIO.RetailPDA.Behaviours
{
    // an entry takes at most MaxLength characters
    public class EntryLengthValidatorBehavior : Behavior<Entry>
    {
        public int MaxLength { get; set; }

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
            var entry = (Entry)sender;
            if (entry.Text != null && entry.Text.Length > MaxLength)
                entry.Text = entry.Text.Substring(0, MaxLength);
        }
    }
}
