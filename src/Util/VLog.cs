using UnityEngine;

namespace Util
{
    /// <summary>
    /// The log: each line set is written through Debug.Log or Debug.LogError and kept, so the
    /// last one can be read back.
    /// </summary>
    public class VLog
    {
        private static VLog _Instance;

        private string _Info = string.Empty;
        private string _Error = string.Empty;

        public static VLog Singleton()
        {
            if (_Instance == null)
                _Instance = new VLog();
            return _Instance;
        }

        public string Info
        {
            get { return _Info; }
            set
            {
                _Info = value;
                Debug.Log(value);
            }
        }

        public string Error
        {
            get { return _Error; }
            set
            {
                _Error = value;
                Debug.LogError(value);
            }
        }
    }
}
