using System;
using System.IO;

namespace Vapl4b
{
    /// <summary>
    /// Downloads into files: nothing is fetched when the file is there. It keeps count of what was
    /// found, downloaded and failed.
    /// </summary>
    public class CachingApiClient
    {
        private static CachingApiClient _Instance;

        private int _Found;
        private int _Downloaded;
        private int _Failed;
        private string _LastFailure;

        public static CachingApiClient Factory()
        {
            if (_Instance == null)
                _Instance = new CachingApiClient();
            return _Instance;
        }

        /// <summary>
        /// Written to a temporary file, then moved, so a file that is there is whole.
        /// </summary>
        public bool Download(string url, string path)
        {
            if (File.Exists(path))
            {
                lock (this) { _Found++; }
                return true;
            }

            string temp = path + "." + Guid.NewGuid().ToString("N") + ".tmp";
            try
            {
                byte[] bytes = ApiClient.Http.GetByteArrayAsync(url).GetAwaiter().GetResult();
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllBytes(temp, bytes);
                File.Move(temp, path, true);
                lock (this) { _Downloaded++; }
                return true;
            }
            catch (Exception e)
            {
                if (File.Exists(temp))
                    File.Delete(temp);
                lock (this)
                {
                    _Failed++;
                    _LastFailure = url + ": " + e.Message;
                }
                return false;
            }
        }

        public string PrintStatus()
        {
            lock (this)
            {
                return "cached=" + _Found + ", downloaded=" + _Downloaded + ", failed=" + _Failed +
                    ", last_failure=" + _LastFailure;
            }
        }
    }
}
