using UnityEngine;
using System.Collections.Generic;
using Util;

namespace Vapl
{
    /// <summary>
    /// 端末と配信先の環境. The bundled text resource "Environment" holds the settings, a JSON
    /// object in VConfig's own keys, and under "debug" those of the debug environment.
    /// </summary>
    public class VEnvironement
    {
        private const string ENVIRONMENT_RESOURCE = "Environment";
        private const string DEBUG_PARAM = "debug";

        private static VEnvironement _Instance;

        public static VEnvironement Singleton()
        {
            if (_Instance == null)
                _Instance = new VEnvironement();
            return _Instance;
        }

        /// <summary>
        /// Off Japanese the texts are in English, one byte a character.
        /// </summary>
        public bool IsAsciiCodeOnly
        {
            get { return Application.systemLanguage != SystemLanguage.Japanese; }
        }

        public void Assign(VConfig config)
        {
            config.Parse(Load());
        }

        public void AssignForDebug(VConfig config)
        {
            Dictionary<string, object> dic = Load();
            if (dic != null && dic.ContainsKey(DEBUG_PARAM))
                config.Parse(dic[DEBUG_PARAM] as Dictionary<string, object>);
        }

        private Dictionary<string, object> Load()
        {
            TextAsset asset = Resources.Load(ENVIRONMENT_RESOURCE) as TextAsset;
            if (asset == null)
                return null;
            return MiniJson.Deserialize(asset.text) as Dictionary<string, object>;
        }
    }
}
