/*
 * Parses a story from UTF-8 XML bytes into an ordered list of steps and a table of base64-decoded
 * image bytes. Load walks the root element's direct children: resources fill Images, each page is
 * built by ReadPage, and each selector becomes an ArticleSelector holding ArticleChoices. Other
 * elements are ignored. ReadPage maps a page's child elements onto ArticlePage fields and uses
 * ReadScale and ReadEnum for optional attributes. Any exception while parsing makes Load return
 * null, so a partly read story is never returned.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Xml;

namespace Vapl4b
{
    /// <summary>
    /// A story: its steps (ArticlePage and ArticleSelector) in order and its images by name, read
    /// from UTF-8 XML:
    /// &lt;story&gt;&lt;resources&gt;&lt;image name=""&gt;BASE64 PNG&lt;/image&gt;&lt;/resources&gt;
    /// &lt;page&gt;...&lt;/page&gt;&lt;selector&gt;&lt;choice&gt;...&lt;/choice&gt;&lt;/selector&gt;&lt;/story&gt;
    /// </summary>
    public class VStory4
    {
        public readonly List<Unit> Steps = new List<Unit>();

        public readonly Dictionary<string, byte[]> Images = new Dictionary<string, byte[]>();

        /// <summary>
        /// Null when the bytes are not such a story.
        /// </summary>
        public static VStory4 Load(byte[] bytes)
        {
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(Encoding.UTF8.GetString(bytes));
                if (doc.DocumentElement.Name != "story")
                    return null;

                VStory4 story = new VStory4();
                foreach (XmlElement e in doc.DocumentElement.ChildNodes.OfType<XmlElement>())
                {
                    if (e.Name == "resources")
                    {
                        // GetElementsByTagName searches all descendants, not just direct children.
                        // An image name that appears twice keeps its last bytes.
                        foreach (XmlElement image in e.GetElementsByTagName("image"))
                            story.Images[image.GetAttribute("name")] = Convert.FromBase64String(image.InnerText);
                    }
                    else if (e.Name == "page")
                    {
                        story.Steps.Add(ReadPage(e));
                    }
                    else if (e.Name == "selector")
                    {
                        ArticleSelector selector = new ArticleSelector();
                        // Choices are collected from anywhere inside the selector, in document
                        // order.
                        foreach (XmlElement choice in e.GetElementsByTagName("choice"))
                            selector.UnitsAdd(new ArticleChoice { Text = choice.InnerText });
                        story.Steps.Add(selector);
                    }
                }
                return story;
            }
            catch (Exception)
            {
                return null;
            }
        }

        private static ArticlePage ReadPage(XmlElement e)
        {
            ArticlePage page = new ArticlePage();
            List<ArticleImage> images = new List<ArticleImage>();
            foreach (XmlElement c in e.ChildNodes.OfType<XmlElement>())
            {
                string name = c.GetAttribute("name");
                switch (c.Name)
                {
                    case "image":
                        // A missing or negative slot throws, so Load returns null. Example: slot 2
                        // in an empty list pads it to [null, null, null] and then fills index 2.
                        int slot = int.Parse(c.GetAttribute("slot"), CultureInfo.InvariantCulture);
                        while (images.Count <= slot)
                            images.Add(null);
                        ArticleImage image = new ArticleImage { Name = name };
                        image.UnitsAdd(new ActFix
                        {
                            WidthScale = ReadScale(c, "width_scale"),
                            HeightScale = ReadScale(c, "height_scale")
                        });
                        images[slot] = image;
                        break;
                    case "particles":
                        // Several particles share the first one's texture.
                        if (page.Particles == null)
                            page.Particles = new ArticleImage { Name = name };
                        // Each particles element adds one ActParticles. An unknown or missing type
                        // stays DROP.
                        page.Particles.UnitsAdd(new ActParticles { Type = ReadEnum(c, "type", ParticleType.DROP) });
                        break;
                    case "effect":
                        if (page.Camera == null)
                            page.Camera = new ArticleCamera();
                        page.Camera.UnitsAdd(new ActEffect
                        {
                            Image = ReadEnum(c, "image", ImageEffectType.NONE),
                            Device = ReadEnum(c, "device", DeviceEffectType.NONE)
                        });
                        break;
                    case "bgm":
                        // If a page has several bgm, bgm_sub, movie or text elements, the last one
                        // wins.
                        page.BgmMain = new ArticleSound { Name = name };
                        break;
                    case "bgm_sub":
                        page.BgmSub = new ArticleSound { Name = name };
                        break;
                    case "movie":
                        page.Movie = new ArticleMovie { Name = name };
                        break;
                    case "text":
                        page.Text = new ArticleText { Text = c.InnerText };
                        break;
                }
            }
            // The array is one longer than the highest slot seen, or empty when the page has no
            // images.
            page.Images = images.ToArray();
            return page;
        }

        private static float ReadScale(XmlElement e, string attribute)
        {
            string value = e.GetAttribute(attribute);
            // A missing attribute reads as an empty string and gives 1.0. InvariantCulture makes
            // "0.5" parse the same on every device locale.
            return value.Length == 0 ? 1.0f : float.Parse(value, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Compared with the lower-case enum name, as VConfig compares display_fit; an unknown word
        /// keeps the default.
        /// </summary>
        private static T ReadEnum<T>(XmlElement e, string attribute, T value) where T : struct
        {
            string word = e.GetAttribute(attribute);
            foreach (T code in Enum.GetValues(typeof(T)))
            {
                // The match is case-sensitive: "fade_in" gives FADE_IN, while "FADE_IN" or
                // "fade-in" keeps the default.
                if (word == code.ToString().ToLower())
                    value = code;
            }
            return value;
        }
    }
}
