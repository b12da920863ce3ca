using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Util;
using Vapl;

namespace Vapl4b
{
    /// <summary>
    /// Stories from the cache or the server, and the server's answer on what comes next. The
    /// requests run in the background; their results come back on the calling (main) thread.
    /// </summary>
    public class StoryDownload
    {
        public delegate void ConfigHandler(VConfig config);

        public event ConfigHandler OnDownloadedCurrentStory;
        public event ConfigHandler OnCheckedNextStory;
        public event VError.ReceiveErrorHandler OnError;

        private VLog _Log = VLog.Singleton();

        private VConfig _Config;

        /// <summary>
        /// Counts the ClearWork calls, so that work started before one is dropped.
        /// </summary>
        private int _Work;
        private bool _IsWorking;
        private bool _IsError;

        /// <summary>
        /// The cache files that DeleteCaches keeps.
        /// </summary>
        private List<string> _KeptCaches = new List<string>();

        public void SetConfig(VConfig config)
        {
            _Config = config;
        }

        /// <summary>
        /// A config whose TempDir is the first folder where a file can be written; null when none.
        /// </summary>
        public VConfig CheckWritableStorage(string tempPath, string persistentPath)
        {
            foreach (string path in new string[] { tempPath, persistentPath })
            {
                try
                {
                    Directory.CreateDirectory(path);
                    string file = Path.Combine(path, "writable.check");
                    File.WriteAllText(file, "ok");
                    File.Delete(file);
                    VConfig config = new VConfig();
                    config.TempDir = path;
                    return config;
                }
                catch (Exception e)
                {
                    _Log.Error = "CheckWritableStorage(): " + path + ": " + e.Message;
                }
            }
            return null;
        }

        public VStory4 LoadCurrentStory(byte[] bytes)
        {
            return VStory4.Load(bytes);
        }

        /// <summary>
        /// The cached story, or null.
        /// </summary>
        public VStory4 LoadCurrentStory(string type, string id)
        {
            string path = CachePath(type, id);
            if (!File.Exists(path))
                return null;
            return VStory4.Load(File.ReadAllBytes(path));
        }

        public async void DownloadCurrentStory(string type, string id)
        {
            int work = _Work;
            _IsWorking = true;
            string url = _Config.BaseUrl + StoryFile(type, id);
            string path = CachePath(type, id);
            bool done = await Task.Run(() => CachingApiClient.Factory().Download(url, path));
            if (work != _Work)
                return;

            _IsWorking = false;
            if (done)
            {
                if (OnDownloadedCurrentStory != null)
                    OnDownloadedCurrentStory(_Config);
            }
            else
            {
                _IsError = true;
                RaiseError(VError.DOWNLOAD_STORY, item => _IsError = false);
            }
        }

        /// <summary>
        /// Asks the server what may follow the story, and downloads in the background those not
        /// cached. Failures are only logged.
        /// </summary>
        public void PreDownloadStories(string type, string id)
        {
            _KeptCaches = new List<string> { CachePath(type, id) };

            string json = NewClient(type, id).RequestByGet(_Config.BaseUrl + VConfig.FOLLOW_SCENARIO_CGI);
            Dictionary<string, object> answer = MiniJson.Deserialize(json) as Dictionary<string, object>;
            List<object> ids = answer != null && answer.ContainsKey(VConfig.FOLLOWING_NEXT_SCENARIO_PARAM) ?
                answer[VConfig.FOLLOWING_NEXT_SCENARIO_PARAM] as List<object> : null;
            if (ids == null)
                return;

            string nextType = type;
            if (answer.ContainsKey(VConfig.NEXT_GSTORY_TYPE_PARAM) && answer[VConfig.NEXT_GSTORY_TYPE_PARAM] != null)
                nextType = answer[VConfig.NEXT_GSTORY_TYPE_PARAM].ToString();

            foreach (object next in ids)
            {
                string url = _Config.BaseUrl + StoryFile(nextType, next.ToString());
                string path = CachePath(nextType, next.ToString());
                _KeptCaches.Add(path);
                Task.Run(() =>
                {
                    if (!CachingApiClient.Factory().Download(url, path))
                        _Log.Error = "PreDownloadStories(): " + CachingApiClient.Factory().PrintStatus();
                });
            }
        }

        /// <summary>
        /// Deletes the cached stories but the current one and those PreDownloadStories named.
        /// </summary>
        public void DeleteCaches()
        {
            if (!Directory.Exists(_Config.TempDir))
                return;

            foreach (string file in Directory.GetFiles(_Config.TempDir, "*.bytes", SearchOption.AllDirectories))
            {
                if (!_KeptCaches.Exists(k => Path.GetFullPath(k) == Path.GetFullPath(file)))
                    File.Delete(file);
            }
        }

        /// <summary>
        /// Asks the server what follows the story, with the answered choice (if any).
        /// </summary>
        public async void CheckNextStory(string type, string id, int choiced)
        {
            int work = _Work;
            _IsWorking = true;
            ApiClient client = NewClient(type, id);
            if (choiced >= 0)
                client.Set(VConfig.CHOICE_PARAM, choiced);
            string url = _Config.BaseUrl + VConfig.PLAY_CHECK_CGI;

            string json = await Task.Run(() => client.RequestByGet(url));
            if (work != _Work)
                return;

            _IsWorking = false;
            // VConfig.Parse does not read error_code, so it is taken from the JSON itself.
            Dictionary<string, object> dic = MiniJson.Deserialize(json) as Dictionary<string, object>;
            string code = dic != null && dic.ContainsKey(VConfig.ERROR_PARAM) ? Convert.ToString(dic[VConfig.ERROR_PARAM]) : null;
            VConfig answer = VConfig.Factory(dic);
            if (json == null || (!string.IsNullOrEmpty(code) && code != "0"))
            {
                RaiseError(VError.USER_PLAY_CHECK, item => CheckNextStory(type, id, choiced));
            }
            else if (!answer.IsNextParametersValid())
            {
                RaiseError(VError.NEXT_SCENARIO, null);
            }
            else if (OnCheckedNextStory != null)
            {
                OnCheckedNextStory(answer);
            }
        }

        public bool IsWorking()
        {
            return _IsWorking;
        }

        public bool IsError()
        {
            return _IsError;
        }

        /// <summary>
        /// The results of work still running are dropped, and the error is cleared.
        /// </summary>
        public void ClearWork()
        {
            _Work++;
            _IsWorking = false;
            _IsError = false;
        }

        private void RaiseError(int code, VError.RetryHandler retry)
        {
            _Config.Error = code.ToString();
            VError.Item error = VError.Get(code);
            if (retry != null)
                error.OnRetry += retry;
            if (OnError != null)
                OnError(this, error);
        }

        private ApiClient NewClient(string type, string id)
        {
            ApiClient client = ApiClient.Factory();
            client.Set(VConfig.DLAP_UID_PARAM, _Config.DlapUid);
            client.Set(VConfig.GSTORY_TYPE_PARAM, type);
            client.Set(VConfig.SCENARIO_PARAM, id);
            return client;
        }

        private string CachePath(string type, string id)
        {
            return _Config.TempDir + "/" + StoryFile(type, id);
        }

        private static string StoryFile(string type, string id)
        {
            return string.Format(VConfig.STORY_CGI, type, id);
        }
    }
}
