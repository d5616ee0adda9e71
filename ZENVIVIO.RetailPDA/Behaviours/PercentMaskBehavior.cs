/*
 * Keeps a "%" at the end of an Entry's text as the user types, by appending it whenever new text
 * lacks one.
 */
using Xamarin.Forms;

namespace ZENVIVIO.RetailPDA.Behaviours
{
    public class PercentMaskBehavior : Behavior<Entry>
    {
        /// <summary>
        /// One shared instance can be attached to many entries, because the handler keeps no
        /// per-entry state.
        /// </summary>
        public static PercentMaskBehavior Instance = new PercentMaskBehavior();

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

        void OnEntryTextChanged(object sender, TextChangedEventArgs args)
        {
            if (string.IsNullOrWhiteSpace(args.NewTextValue))
            {
                return;
            }

            // Deletions are left alone so the user can backspace over the "%".
            if (args.OldTextValue != null && args.NewTextValue.Length < args.OldTextValue.Length)
            {
                return;
            }

            // Setting Text raises TextChanged again. On that second pass the text ends with "%",
            // so the append does not repeat.
            if (!args.NewTextValue.EndsWith("%"))
            {
                var e = (Entry)sender;

                e.Text = e.Text + "%";

                return;
            }

            ((Entry)sender).Text = args.NewTextValue;
        }
    }
}
