/*
 * Convert formats a value with N2 in the binding's culture, e.g. 1234.5 as "1,234.50 %" in en-GB,
 * and null as "". ConvertBack removes "%" and surrounding spaces and parses a decimal in the same
 * culture; thousands separators are accepted, and empty or unparseable text gives 0.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace ZENVIVIO.RetailPDA.Converters
{
    // a percentage shown as "12.50 %", and read back from what was typed
    public class PercentValueConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value == null ? "" : string.Format(culture, "{0:N2} %", value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            decimal.TryParse((value as string ?? "").Replace("%", "").Trim(), NumberStyles.Number, culture, out decimal percent);
            return percent;
        }
    }
}
