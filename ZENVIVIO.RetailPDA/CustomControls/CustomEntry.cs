/*
 * An Entry that trims its own text to MaxLength on every TextChanged; the trim raises TextChanged
 * once more, which then passes. For example, with 5, pasting "ABCDEFG" leaves "ABCDE". A MaxLength
 * of 0 (the default) or less turns the limit off.
 */
using Xamarin.Forms;

namespace ZENVIVIO.RetailPDA.CustomControls
{
    // an entry that takes at most MaxLength characters (0: no limit)
    public class CustomEntry : Entry
    {
        public static readonly BindableProperty MaxLengthProperty = BindableProperty.Create("MaxLength", typeof(int), typeof(CustomEntry), 0);

        public int MaxLength
        {
            get { return (int)GetValue(MaxLengthProperty); }
            set { SetValue(MaxLengthProperty, value); }
        }

        public CustomEntry()
        {
            TextChanged += (sender, e) =>
            {
                if (MaxLength > 0 && Text != null && Text.Length > MaxLength)
                    Text = Text.Substring(0, MaxLength);
            };
        }
    }
}
