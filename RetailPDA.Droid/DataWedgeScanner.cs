/*
 * Turns the next DataWedge scan broadcast into a Task<string>. GetResult drops any earlier
 * receiver, registers a new one-shot ScanReceiver for ScanAction on the static Context, and
 * returns its task. OnReceive unregisters that receiver and completes the task with the intent's
 * DataString extra. Context must be set before GetResult or RemoveListener runs; MainActivity sets
 * it.
 */
using System.Threading.Tasks;
using Android.Content;
using ZENVIVIO.RetailPDA.Interfaces;

namespace RetailPDA.Droid
{
    // The handheld's hardware scanner: DataWedge broadcasts each scan as an intent.
    public class DataWedgeScanner : IBarcodeStringResult
    {
        public const string ScanAction = "com.zenvivio.retailpda.SCAN";
        public const string DataString = "com.symbol.datawedge.data_string";

        public static Context Context;

        private ScanReceiver receiver;

        public Task<string> GetResult()
        {
            RemoveListener();
            receiver = new ScanReceiver();
            Context.RegisterReceiver(receiver, new IntentFilter(ScanAction));
            return receiver.Result.Task;
        }

        public void RemoveListener()
        {
            // A receiver whose task is complete was already unregistered by OnReceive, and Android
            // throws when a receiver is unregistered twice. A receiver dropped here leaves its
            // task incomplete for good.
            if (receiver != null && !receiver.Result.Task.IsCompleted)
                Context.UnregisterReceiver(receiver);
            receiver = null;
        }

        private class ScanReceiver : BroadcastReceiver
        {
            public TaskCompletionSource<string> Result { get; } = new TaskCompletionSource<string>();

            public override void OnReceive(Context context, Intent intent)
            {
                context.UnregisterReceiver(this);
                Result.TrySetResult(intent.GetStringExtra(DataString));
            }
        }
    }
}
