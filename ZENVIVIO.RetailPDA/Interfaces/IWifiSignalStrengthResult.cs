/*
 * Declares one method that returns Wi-Fi signal strength as text.
 */
namespace ZENVIVIO.RetailPDA.Interfaces
{
    public interface IWifiSignalStrengthResult
    {
        string GetWifiStrength();
    }
}
