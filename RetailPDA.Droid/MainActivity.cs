/*
 * Starts the app. It initialises ZENRIREN.Utils.Droid.Settings and Xamarin.Forms, hands the
 * activity to DataWedgeScanner as Context, registers the scanner and Wi-Fi services, and marks the
 * device as a scanner handheld before loading App.
 */
using Android.App;
using Android.OS;
using Xamarin.Forms;
using ZENVIVIO.RetailPDA;
using ZENVIVIO.RetailPDA.Interfaces;
using ZENVIVIO.RetailPDA.Models;

namespace RetailPDA.Droid
{
    [Activity(Label = "RetailPDA", MainLauncher = true)]
    public class MainActivity : Xamarin.Forms.Platform.Android.FormsAppCompatActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            ZENRIREN.Utils.Droid.Settings.Init(this);
            Forms.Init(this, savedInstanceState);

            // This is set before LoadApplication because WifiSignalStrength reads it too, and a
            // view model built from then on can call GetResult at once.
            DataWedgeScanner.Context = this;
            DependencyService.Register<IBarcodeStringResult, DataWedgeScanner>();
            DependencyService.Register<IWifiSignalStrengthResult, WifiSignalStrength>();

            // a handheld with a hardware scanner
            GlobalData.IsPhone = false;
            GlobalData.usesDLScanner = true;

            LoadApplication(new App());
        }
    }
}
