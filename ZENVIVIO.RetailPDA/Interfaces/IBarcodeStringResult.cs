/*
 * Contract for fetching a scanned barcode as a string asynchronously and for detaching the
 * listener.
 */
using System.Threading.Tasks;

namespace ZENVIVIO.RetailPDA.Interfaces
{
    public interface IBarcodeStringResult
    {
        Task<string> GetResult();
        void RemoveListener();
    }
}
