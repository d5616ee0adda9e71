namespace ZENVIVIO.RetailPDA.Helpers
{
    using System;
    using System.Globalization;
    using System.Linq;

    using ZENVIVIO.RetailPDA.Models;

    public static class Utilities
    {
        // a keyed or scanned code holds letters and digits only
        public static bool isAlphaNumeric(string code)
        {
            // Null or empty text is not alphanumeric.
            return !string.IsNullOrEmpty(code) && code.All(char.IsLetterOrDigit);
        }

        // an EAN-13 with the price (or weight) embedded: it starts with one of the shop's non-PLU prefixes ("2" when none is set)
        public static bool IsNonPLUBarcode(string code)
        {
            if (string.IsNullOrEmpty(code) || code.Length != 13 || !code.All(char.IsDigit))
                return false;
            var prefixes = string.IsNullOrEmpty(GlobalData.NONPLUCODES) ? new[] { "2" } : GlobalData.NONPLUCODES.Split(',');
            // Blank entries in the comma list are ignored. For example, "21, 22" accepts codes
            // starting 21 or 22.
            return prefixes.Any(p => p.Trim().Length > 0 && code.StartsWith(p.Trim()));
        }

        // the price embedded in digits 8 to 12 of a non-PLU barcode, in cents
        public static double GetNonPLUBarcodePrice(string code)
        {
            // For example, 2012345012996 has 01299 in positions 8 to 12, which gives 12.99. The
            // code must hold at least 12 characters.
            return int.Parse(code.Substring(7, 5), CultureInfo.InvariantCulture) / 100.0;
        }

        // a reduction barcode is "94", the new price in cents (5 digits), then the product's barcode
        public static double GetNonPLUBarcodeWasPrice(string scanCode, string pluid)
        {
            // For example, 94 00999 2012345012996: the product barcode starts at position 8, so
            // its own embedded price, 12.99, is the was price.
            return GetNonPLUBarcodePrice(scanCode.Substring(7));
        }

        public static double GetNonPLUBarcodeNowPrice(string scanCode, string pluid)
        {
            // From the same example, 00999 gives a now price of 9.99.
            return int.Parse(scanCode.Substring(2, 5), CultureInfo.InvariantCulture) / 100.0;
        }

        // the VAT within a VAT-inclusive price
        public static decimal GetVATAdded(decimal vatRate, decimal price)
        {
            // For example, rate 20 and price 12.00: 12 × 20 / 120 = 2.00.
            return price * vatRate / (100 + vatRate);
        }
    }
}
