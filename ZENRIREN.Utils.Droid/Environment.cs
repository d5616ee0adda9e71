/*
 * Holds the application's data, cache and temporary paths and fills them lazily. Each getter calls
 * LoadPaths, which runs the loader given through PlatformPathLoader once and then creates a
 * directory for each path that is not empty. Setting a loader clears the loaded flag, so the next
 * getter runs it. Init clears the flag and the paths but keeps the loader. With no loader, the
 * getters return whatever was set directly, and no directory is created.
 */
using System;
using System.IO;

namespace ZENRIREN.Utils
{
    // Where the application keeps its files. The platform part (e.g. ZENRIREN.Utils.Droid.Settings) sets a loader
    // that fills the paths the first time one of them is needed.
    public static class Environment
    {
        private static Action _platformPathLoader;
        private static bool _pathsLoaded;
        private static string _applicationDataPath;
        private static string _applicationCachePath;
        private static string _temporaryStoragePath;

        public static void Init()
        {
            _pathsLoaded = false;
            _applicationDataPath = null;
            _applicationCachePath = null;
            _temporaryStoragePath = null;
        }

        public static Action PlatformPathLoader
        {
            set
            {
                _platformPathLoader = value;
                // Replacing the loader reruns it on the next get but keeps the current paths, so
                // any path the new loader leaves unset keeps its old value.
                _pathsLoaded = false;
            }
        }

        public static string ApplicationDataPath
        {
            get
            {
                LoadPaths();
                return _applicationDataPath;
            }
            set
            {
                _applicationDataPath = value;
            }
        }

        public static string ApplicationCachePath
        {
            get
            {
                LoadPaths();
                return _applicationCachePath;
            }
            set
            {
                _applicationCachePath = value;
            }
        }

        public static string TemporaryStoragePath
        {
            get
            {
                LoadPaths();
                return _temporaryStoragePath;
            }
            set
            {
                _temporaryStoragePath = value;
            }
        }

        private static void LoadPaths()
        {
            if (_pathsLoaded || _platformPathLoader == null)
                return;
            // The flag is set before the loader runs, so a getter called from inside the loader
            // returns the field as it stands instead of recursing. A loader that throws is not
            // retried until Init runs or a new loader is set.
            _pathsLoaded = true;
            _platformPathLoader();
            foreach (var path in new[] { _applicationDataPath, _applicationCachePath, _temporaryStoragePath })
            {
                if (!string.IsNullOrEmpty(path))
                    Directory.CreateDirectory(path);
            }
        }
    }
}
