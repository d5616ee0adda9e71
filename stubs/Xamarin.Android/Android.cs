// Stand-in for the Xamarin.Android API (Mono.Android) the app's Android parts call. The device itself is not rebuilt:
// this is the plain platform a console host (stubs/Device) drives.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace Java.IO
{
    public class File
    {
        public File(string path) => Path = path;

        public string Path { get; }
    }
}

namespace Android.OS
{
    public class Bundle
    {
    }
}

namespace Android.Runtime
{
    public static class ResourceIdManager
    {
        public static void UpdateIdValues()
        {
        }
    }
}

namespace Android.Content.PM
{
    public class ApplicationInfo
    {
        public string DataDir { get; internal set; }
    }
}

namespace Android.Content
{
    using Android.Content.PM;

    public class Intent
    {
        private readonly Dictionary<string, string> _extras = new Dictionary<string, string>();

        public Intent(string action) => Action = action;

        public string Action { get; }

        public Intent PutExtra(string name, string value)
        {
            _extras[name] = value;
            return this;
        }

        public string GetStringExtra(string name) => _extras.TryGetValue(name, out var v) ? v : null;
    }

    public class IntentFilter
    {
        public IntentFilter(string action) => Actions.Add(action);

        internal List<string> Actions { get; } = new List<string>();
    }

    public abstract class BroadcastReceiver
    {
        public abstract void OnReceive(Context context, Intent intent);
    }

    public abstract class Context
    {
        public const string WifiService = "wifi";

        private static readonly List<(BroadcastReceiver Receiver, IntentFilter Filter, Context Context, SynchronizationContext Thread)> Receivers =
            new List<(BroadcastReceiver, IntentFilter, Context, SynchronizationContext)>();

        private static readonly string Root = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "RetailPDA.Droid");

        public ApplicationInfo ApplicationInfo { get; } = new ApplicationInfo { DataDir = Root };

        public Java.IO.File CacheDir => new Java.IO.File(Directory.CreateDirectory(System.IO.Path.Combine(Root, "cache")).FullName);

        /// <summary>
        /// Only the wifi service exists here, and every other name gives null, whereas Android
        /// hands out its other system services for their names.
        /// </summary>
        public virtual object GetSystemService(string name) => name == WifiService ? Android.Net.Wifi.WifiManager.Default : null;

        // receivers run on the thread that registered them (the app's main thread)
        public Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter)
        {
            lock (Receivers)
                Receivers.Add((receiver, filter, this, SynchronizationContext.Current));
            return null;
        }

        public void UnregisterReceiver(BroadcastReceiver receiver)
        {
            lock (Receivers)
                Receivers.RemoveAll(r => r.Receiver == receiver);
        }

        /// <summary>
        /// A receiver registered where no synchronization context was current runs synchronously
        /// inside this call; Android always delivers broadcasts asynchronously, on the main thread
        /// by default.
        /// </summary>
        public void SendBroadcast(Intent intent)
        {
            List<(BroadcastReceiver Receiver, IntentFilter Filter, Context Context, SynchronizationContext Thread)> targets;
            lock (Receivers)
                targets = Receivers.FindAll(r => r.Filter.Actions.Contains(intent.Action));
            foreach (var r in targets)
            {
                if (r.Thread == null)
                    r.Receiver.OnReceive(r.Context, intent);
                else
                    r.Thread.Post(_ => r.Receiver.OnReceive(r.Context, intent), null);
            }
        }
    }
}

namespace Android.Net.Wifi
{
    public class WifiInfo
    {
        // received signal strength in dBm: a good signal in the shop
        public int Rssi { get; } = -50;
    }

    public class WifiManager
    {
        internal static readonly WifiManager Default = new WifiManager();

        /// <summary>
        /// This is the same object each time, with a fixed -50 dBm; on Android each read is a fresh
        /// snapshot of the live connection.
        /// </summary>
        public WifiInfo ConnectionInfo { get; } = new WifiInfo();

        // -100 dBm or weaker is level 0, -55 dBm or stronger the top level
        public static int CalculateSignalLevel(int rssi, int numLevels)
        {
            if (rssi <= -100)
                return 0;
            if (rssi >= -55)
                return numLevels - 1;
            return (rssi + 100) * (numLevels - 1) / 45;
        }
    }
}

namespace Android.App
{
    using Android.OS;

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }

        public bool MainLauncher { get; set; }
    }

    public class Activity : Android.Content.Context
    {
        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        // what the platform calls when it starts the activity
        public void PerformCreate(Bundle savedInstanceState) => OnCreate(savedInstanceState);
    }
}
