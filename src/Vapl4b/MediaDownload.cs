using Vapl;

namespace Vapl4b
{
    /// <summary>
    /// A sound or movie file by name: TempDir/name.ext, downloaded from BaseUrl + folder/name.ext
    /// when missing.
    /// </summary>
    public class MediaDownload
    {
        private VConfig _Config;
        private string _Folder;
        private string _Extension;

        protected MediaDownload(string folder, string extension)
        {
            _Folder = folder;
            _Extension = extension;
        }

        public void SetConfig(VConfig config)
        {
            _Config = config;
        }

        /// <summary>
        /// The file's path, or null when it can't be had.
        /// </summary>
        public string GetPath(string name)
        {
            string file = name + _Extension;
            string path = _Config.TempDir + "/" + file;
            if (!CachingApiClient.Factory().Download(_Config.BaseUrl + _Folder + "/" + file, path))
                return null;
            return path;
        }
    }

    public class AudioDownload : MediaDownload
    {
        public AudioDownload() : base("sound", ".mp3")
        {
        }
    }

    public class MovieDownload : MediaDownload
    {
        public MovieDownload() : base("movie", ".mp4")
        {
        }
    }
}
