/*
 * Reads the current connection's RSSI through the WifiManager taken from DataWedgeScanner.Context.
 * CalculateSignalLevel maps it onto 101 levels, 0 to 100, which are returned as a string.
 */
using Android.Net.Wifi;
using ZENVIVIO.RetailPDA.Interfaces;

namespace RetailPDA.Droid
{
    // The Wi-Fi signal strength as a percentage.
    public class WifiSignalStrength : IWifiSignalStrengthResult
    {
        public string GetWifiStrength()
        {
            var wifi = (WifiManager)DataWedgeScanner.Context.GetSystemService(Android.Content.Context.WifiService);
            return WifiManager.CalculateSignalLevel(wifi.ConnectionInfo.Rssi, 101).ToString();
        }
    }
}
