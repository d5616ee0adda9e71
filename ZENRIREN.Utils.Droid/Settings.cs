/*
 * Stores the Android Context and registers a loader that derives the shared Environment's data,
 * cache and temporary paths from it.
 */
using System;

using Android.Content;
using Android.OS;
using System.IO;

namespace ZENRIREN.Utils.Droid
{
    public static class Settings
    {


        public static Context Context { get; private set; }



        public static void Init(Context context)
        {
            // Set before the loader is registered, because the loader reads Context when it runs.
            Context = context;
            ZENRIREN.Utils.Environment.Init();
            ZENRIREN.Utils.Environment.PlatformPathLoader = PlatformPathLoader;
        }

        private static void PlatformPathLoader()
        {
            ZENRIREN.Utils.Environment.ApplicationDataPath = Path.Combine(Context.ApplicationInfo.DataDir, "AppData");
            ZENRIREN.Utils.Environment.ApplicationCachePath = Context.CacheDir.Path;
            // Temporary storage is a "tmp" subfolder of the cache directory.
            ZENRIREN.Utils.Environment.TemporaryStoragePath = System.IO.Path.Combine(Context.CacheDir.Path, "tmp");
        }
    }
}
