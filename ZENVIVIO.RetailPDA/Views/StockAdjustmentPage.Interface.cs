#pragma warning disable RCS1036 // Remove redundant empty line.
#undef NO_BARCODE_SCAN
#define PARSE_BARCODE
using System.Diagnostics.CodeAnalysis;
using ZENVIVIO.RetailPDA.BackendServices;
using ZENVIVIO.RetailPDA.BarCodes;
using ZENVIVIO.RetailPDA.Converters;
using ZENVIVIO.RetailPDA.Data;
using ZENVIVIO.RetailPDA.Interfaces;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.Xaml.Internals;
using ZXing.Net.Mobile.Forms;
using StockCountLocation = ZENVIVIO.RetailPDA.Data.StockCountLocation;

namespace ZENVIVIO.RetailPDA.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StockAdjustmentPage : IDisplayActionSheet
    {
    }
}
