/*
 * Attached bindable property that sends scans from a ZXingScannerPage to an ICommand. Setting it
 * fires OnCommandPropertyChanged, which subscribes to the page's OnScanResult event. Each result
 * then reaches ScanPage_ScanResultReceived, which executes the command attached to the page with
 * the ZXing.Result as its parameter.
 */
using Xamarin.Forms;
using ZXing.Net.Mobile.Forms;
using System.Windows.Input;

namespace ZENVIVIO.RetailPDA.Behaviours
{
    public class ZXingScanBehaviour 
    {
        public static readonly BindableProperty CommandProperty =
                BindableProperty.CreateAttached
                    ("ScanCommand",
                    typeof(ICommand),
                    typeof(ZXingScanBehaviour),
                    default(ICommand),
                    propertyChanged: OnCommandPropertyChanged);

        public static ICommand GetCommand(BindableObject view)
        {
            return (ICommand)view.GetValue(CommandProperty);
        }

        public static void SetCommand(BindableObject view, ICommand value)
        {
            view.SetValue(CommandProperty, value);
        }
        
        private static void OnCommandPropertyChanged(
            BindableObject view, object oldValue, object newValue)
        {
            // Any other kind of BindableObject is ignored.
            ZXingScannerPage scanControl = view as ZXingScannerPage;

            if (scanControl != null)
            {
                scanControl.OnScanResult += (result) =>
                    ScanPage_ScanResultReceived(scanControl, result);
            }
        }

        private static void ScanPage_ScanResultReceived(
                ZXingScannerPage scanPage, ZXing.Result result)
        {
            // The command is read when the scan arrives, so the value set most recently is the one
            // executed.
            GetCommand(scanPage).Execute(result);
        }
    }

}
