/*
 * Stand-in for the phone's per-application isolated storage, compiled into the app's build here in
 * place of Mono's, whose GetUserStoreForApplication always throws. The files are kept in the folder
 * that the setting TRAFFICCAMS_STORAGE names, else in LanvoRa.TrafficCams under the user's local
 * application data.
 */
using System;
using System.IO;
using System.Linq;

namespace System.IO.IsolatedStorage
{
    internal sealed class IsolatedStorageFile
    {
        private readonly string _folder;

        private IsolatedStorageFile(string folder)
        {
            _folder = folder;
            Directory.CreateDirectory(folder);
        }

        public static IsolatedStorageFile GetUserStoreForApplication()
        {
            return new IsolatedStorageFile(Environment.GetEnvironmentVariable("TRAFFICCAMS_STORAGE")
                ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "LanvoRa.TrafficCams"));
        }

        public string[] GetFileNames()
        {
            return Directory.GetFiles(_folder).Select(Path.GetFileName).ToArray();
        }

        public bool FileExists(string path)
        {
            return File.Exists(Path.Combine(_folder, path));
        }

        public void DeleteFile(string path)
        {
            File.Delete(Path.Combine(_folder, path));
        }

        public Stream CreateFile(string path)
        {
            return File.Create(Path.Combine(_folder, path));
        }

        public Stream OpenFile(string path, FileMode mode)
        {
            return File.Open(Path.Combine(_folder, path), mode);
        }
    }
}
