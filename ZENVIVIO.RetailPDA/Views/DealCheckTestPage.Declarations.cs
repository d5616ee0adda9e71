/*
 * Declares the private state of the DealCheckTestPage page, which derives from ScanCapableView and
 * implements IDisplayActionSheet.
 */
using ZENVIVIO.RetailPDA.Interfaces;
using ZENVIVIO.RetailPDA.ViewModels;
using System.Net.Http;
using System.Net.Http.Headers;
using System.IO.Compression;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Newtonsoft.Json;

namespace ZENVIVIO.RetailPDA.Views
{
    public partial class DealCheckTestPage : ScanCapableView, IDisplayActionSheet
    {
        #region Declarations
        /// <summary>
        /// Private instance field that holds zero until some member assigns it.
        /// </summary>
        int tempId;
        #endregion
    }
}
