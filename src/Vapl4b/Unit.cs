using System.Collections.Generic;

namespace Vapl4b
{
    /// <summary>
    /// A part of a story; units may hold other units.
    /// </summary>
    public class Unit
    {
        private List<Unit> _Units = new List<Unit>();

        public List<Unit> Units
        {
            get { return _Units; }
        }

        public void UnitsAdd(Unit unit)
        {
            _Units.Add(unit);
        }
    }

    public enum ParticleType { DROP, SMOKE, RAIN }

    public enum ImageEffectType { NONE, SHUTTER_IN, SHUTTER_OUT, FADE_IN, FADE_OUT, FLASH, NOISE, TWIRL, SEPIA, GRAY }

    public enum DeviceEffectType { NONE, VIBRATION }

    /// <summary>
    /// An image by name; its units are an ActFix, or the ActParticles drawn with it.
    /// </summary>
    public class ArticleImage : Unit
    {
        public string Name;
    }

    public class ActFix : Unit
    {
        public float WidthScale = 1.0f;
        public float HeightScale = 1.0f;
    }

    public class ActParticles : Unit
    {
        public ParticleType Type;
    }

    /// <summary>
    /// The camera of a page; its units are ActEffects.
    /// </summary>
    public class ArticleCamera : Unit
    {
    }

    public class ActEffect : Unit
    {
        public ImageEffectType Image;
        public DeviceEffectType Device;
    }

    public class ArticleText : Unit
    {
        public string Text;
    }

    public class ArticleSound : Unit
    {
        public string Name;
    }

    public class ArticleMovie : Unit
    {
        public string Name;
    }

    public class ArticleChoice : Unit
    {
        public string Text;
    }

    /// <summary>
    /// A choice to make; its units are ArticleChoices.
    /// </summary>
    public class ArticleSelector : Unit
    {
    }

    /// <summary>
    /// One page of a story. What it does not name is not shown or played (null).
    /// </summary>
    public class ArticlePage : Unit
    {
        /// <summary>Slot i holds the image of slot i, or null.</summary>
        public ArticleImage[] Images = new ArticleImage[0];
        public ArticleImage Particles;
        public ArticleCamera Camera;
        public ArticleText Text;
        public ArticleSound BgmMain;
        public ArticleSound BgmSub;
        public ArticleMovie Movie;
    }
}
