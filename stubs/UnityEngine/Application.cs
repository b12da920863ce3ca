// Stand-in for Unity: Screen, Application, Time, Resources, PlayerPrefs, Debug and the phone (Handheld).
// The host may set the screen size, the folders and the resources folder.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace UnityEngine
{
    /// <summary>
    /// Unity's Screen.width and height are read-only properties that follow the display; here they
    /// are plain fields, 1280 by 720 until the host sets them.
    /// </summary>
    public static class Screen
    {
        public static int width = 1280;
        public static int height = 720;
    }

    public enum SystemLanguage { English, Japanese }

    public static class Application
    {
        public static string temporaryCachePath = Path.Combine(Path.GetTempPath(), "StoryPlayer", "cache");
        public static string persistentDataPath = Path.Combine(Path.GetTempPath(), "StoryPlayer", "data");
        public static int targetFrameRate;

        /// <summary>Stand-in only: whether the program asked to quit; the host ends then.</summary>
        public static bool isQuitRequested;

        public static SystemLanguage systemLanguage
        {
            get
            {
                // Unity has many more languages; here anything that is not Japanese gives English.
                return CultureInfo.CurrentUICulture.TwoLetterISOLanguageName == "ja" ?
                    SystemLanguage.Japanese : SystemLanguage.English;
            }
        }

        public static void Quit()
        {
            // Unity closes the running player here; this only sets the flag.
            isQuitRequested = true;
        }
    }

    public static class Time
    {
        public static float time;
        /// <summary>
        /// Each frame adds this fixed step; Unity measures the real time between frames.
        /// </summary>
        public static float deltaTime = 1f / 30;
    }

    public static class Resources
    {
        /// <summary>Stand-in only: the folder of the bundled resources.</summary>
        public static string path = Path.Combine(AppContext.BaseDirectory, "Resources");

        public static Object Load(string name)
        {
            if (!Directory.Exists(path))
                return null;
            foreach (string file in Directory.GetFiles(path, name + ".*"))
            {
                byte[] bytes = File.ReadAllBytes(file);
                if (Path.GetExtension(file) == ".png")
                {
                    Texture2D texture = new Texture2D(2, 2);
                    texture.name = name;
                    texture.LoadImage(bytes);
                    return texture;
                }
                return new TextAsset(bytes) { name = name };
            }
            return null;
        }

        public static void UnloadAsset(Object asset)
        {
        }

        public static void UnloadUnusedAssets()
        {
        }
    }

    public static class PlayerPrefs
    {
        private static Dictionary<string, string> _Values;

        private static string FilePath
        {
            get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt"); }
        }

        private static Dictionary<string, string> Values
        {
            get
            {
                if (_Values == null)
                {
                    _Values = new Dictionary<string, string>();
                    if (File.Exists(FilePath))
                    {
                        foreach (string line in File.ReadAllLines(FilePath))
                        {
                            int i = line.IndexOf('=');
                            if (i > 0)
                                _Values[line.Substring(0, i)] = line.Substring(i + 1);
                        }
                    }
                }
                return _Values;
            }
        }

        /// <summary>The values are read again from the file on next use.</summary>
        internal static void Forget()
        {
            _Values = null;
        }

        public static int GetInt(string key, int defaultValue)
        {
            string v;
            return Values.TryGetValue(key, out v) ? int.Parse(v, CultureInfo.InvariantCulture) : defaultValue;
        }

        public static float GetFloat(string key, float defaultValue)
        {
            string v;
            return Values.TryGetValue(key, out v) ? float.Parse(v, CultureInfo.InvariantCulture) : defaultValue;
        }

        public static void SetInt(string key, int value)
        {
            Values[key] = value.ToString(CultureInfo.InvariantCulture);
        }

        public static void SetFloat(string key, float value)
        {
            Values[key] = value.ToString(CultureInfo.InvariantCulture);
        }

        public static void Save()
        {
            Directory.CreateDirectory(Application.persistentDataPath);
            List<string> lines = new List<string>();
            foreach (KeyValuePair<string, string> kv in Values)
                lines.Add(kv.Key + "=" + kv.Value);
            File.WriteAllLines(FilePath, lines);
        }
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Console.Out.WriteLine(message);
        }

        public static void LogError(object message)
        {
            Console.Error.WriteLine(message);
        }
    }

    public enum FullScreenMovieControlMode { Hidden }

    public static class Handheld
    {
        public static void Vibrate()
        {
            Console.Out.WriteLine("[vibrate]");
        }

        public static bool PlayFullScreenMovie(string path, Color bgColor, FullScreenMovieControlMode controlMode)
        {
            // Returns true at once without playing anything; Unity pauses the game until the movie
            // ends.
            Console.Out.WriteLine("[movie] " + path);
            return true;
        }
    }
}
