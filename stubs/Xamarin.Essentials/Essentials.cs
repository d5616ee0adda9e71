// Stand-in for Xamarin.Essentials: the device services the app calls, on a handheld with no vibration motor.
using System;
using System.Threading;

namespace Xamarin.Essentials
{
    public struct DevicePlatform
    {
        private readonly string _name;

        private DevicePlatform(string name) => _name = name;

        public static DevicePlatform Android { get; } = new DevicePlatform("Android");

        public static DevicePlatform iOS { get; } = new DevicePlatform("iOS");

        public static bool operator ==(DevicePlatform a, DevicePlatform b) => a._name == b._name;

        public static bool operator !=(DevicePlatform a, DevicePlatform b) => a._name != b._name;

        public override bool Equals(object o) => o is DevicePlatform p && p == this;

        public override int GetHashCode() => _name?.GetHashCode() ?? 0;

        public override string ToString() => _name;
    }

    public static class DeviceInfo
    {
        public static DevicePlatform Platform => DevicePlatform.Android;
    }

    public static class Vibration
    {
        public static void Vibrate()
        {
        }
    }

    public static class MainThread
    {
        // the app's main thread is the one Forms runs on
        public static void BeginInvokeOnMainThread(Action action) => Xamarin.Forms.Device.BeginInvokeOnMainThread(action);
    }
}
