// Stand-in for Unity: assets and components that only hold state (textures, fonts, materials,
// GUITexture, GUIText, Camera, audio, WWW, particles, text assets). Nothing is drawn or played.
using System.IO;
using System.Text;

namespace UnityEngine
{
    public class Texture : Object
    {
        public int width;
        public int height;
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }

        /// <summary>Takes the size from a PNG header; false for other data.</summary>
        public bool LoadImage(byte[] data)
        {
            // Only the size is taken and no pixels are decoded; Unity also decodes JPG data, which
            // gives false here.
            byte[] signature = { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A };
            if (data == null || data.Length < 24)
                return false;
            for (int i = 0; i < signature.Length; i++)
            {
                if (data[i] != signature[i])
                    return false;
            }
            width = (data[16] << 24) | (data[17] << 16) | (data[18] << 8) | data[19];
            height = (data[20] << 24) | (data[21] << 16) | (data[22] << 8) | data[23];
            return true;
        }
    }

    public class Font : Object
    {
    }

    public class Material : Object
    {
        public Color color;
        public Texture mainTexture;
    }

    public class TextAsset : Object
    {
        public byte[] bytes { get; private set; }

        public TextAsset(byte[] bytes)
        {
            this.bytes = bytes;
        }

        public string text { get { return Encoding.UTF8.GetString(bytes); } }
    }

    public class GUITexture : Behaviour
    {
        public Texture texture;
        public Color color;
        public Rect pixelInset;
    }

    public class GUIText : Behaviour
    {
        public string text;
        public Material material = new Material();
    }

    public class Camera : Behaviour
    {
        public Rect rect;

        /// <summary>The first camera while OnGUI runs, else null.</summary>
        public static Camera current;

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            // Gives the position back unchanged; Unity projects it to screen pixels.
            return position;
        }
    }

    public class AudioClip : Object
    {
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public bool loop;
        public bool mute;

        public bool isPlaying { get; private set; }

        public void Play()
        {
            // Stays true until Stop; Unity's isPlaying turns false when a clip that does not loop
            // ends.
            isPlaying = clip != null;
        }

        public void Stop()
        {
            isPlaying = false;
        }
    }

    public class WWW
    {
        private string _Url;

        public WWW(string url)
        {
            _Url = url;
        }

        public AudioClip GetAudioClip(bool threeD)
        {
            return new AudioClip { name = Path.GetFileNameWithoutExtension(_Url) };
        }
    }

    public class ParticleSystem : Component
    {
        public Material material = new Material();

        public bool isPlaying { get; private set; }

        public void Play()
        {
            isPlaying = true;
        }

        public void Stop()
        {
            isPlaying = false;
        }
    }
}
