// Stand-in for the TextMeshPro text plug-in (TMPro): the text component base; text is laid out by a simple measure and never drawn.
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public abstract class TMP_Text : MaskableGraphic, ILayoutElement
    {
        // Set by the game: turns the hash of a sprite tag's name into the name of a platform glyph.
        public static Func<int, string> PlatformGlyphNameLookup;

        // Set by the game: the sprite asset that holds the platform glyphs.
        public static Func<TMP_SpriteAsset> LoadDefaultGlyphAsset;

        static readonly Regex Tag = new Regex("<(/?)([a-zA-Z-]+)([^<>]*)>");
        static readonly Regex SpriteName = new Regex("name=\"?([^\" >]+)\"?");
        static readonly HashSet<string> RichTags = new HashSet<string>
        {
            "align", "alpha", "b", "br", "color", "cspace", "font", "i", "indent", "line-height", "link", "lowercase",
            "margin", "mark", "mspace", "nobr", "noparse", "pos", "rotate", "s", "size", "smallcaps", "space", "sprite",
            "style", "sub", "sup", "u", "uppercase", "voffset", "width"
        };

        [SerializeField] protected string m_text = "";
        [SerializeField] protected TMP_FontAsset m_fontAsset;
        [SerializeField] protected Material m_fontMaterial;
        [SerializeField] protected TMP_SpriteAsset m_spriteAsset;
        [SerializeField] protected float m_fontSize = 36f;
        [SerializeField] protected float m_fontSizeMin = 18f;
        [SerializeField] protected float m_fontSizeMax = 72f;
        [SerializeField] protected bool m_enableAutoSizing;
        [SerializeField] protected Vector4 m_margin;
        [SerializeField] protected TextAlignmentOptions m_textAlignment = TextAlignmentOptions.TopLeft;
        [SerializeField] protected FontStyles m_fontStyle = FontStyles.Normal;
        [SerializeField] protected Color m_faceColor = new Color(1f, 1f, 1f, 1f);

        // The text as laid out: tags removed, each shown sprite one character.
        string laidOutText;
        string parsedText = "";
        int longestLine;
        int lineCount;

        public virtual string text
        {
            get { return m_text; }
            set
            {
                value = value ?? "";
                if (m_text == value)
                    return;
                m_text = value;
                Layout();
            }
        }

        public void SetText(string sourceText)
        {
            text = sourceText;
        }

        public float alpha
        {
            get { return color.a; }
            set
            {
                var c = color;
                color = new Color(c.r, c.g, c.b, value);
            }
        }

        /// <summary>
        /// Only stored here, while TextMeshPro also applies the face colour to the text's material.
        /// </summary>
        public Color faceColor
        {
            get { return m_faceColor; }
            set { m_faceColor = value; }
        }

        public TMP_FontAsset font
        {
            get { return m_fontAsset; }
            set { m_fontAsset = value; }
        }

        public Material fontMaterial
        {
            get { return m_fontMaterial; }
            set { m_fontMaterial = value; }
        }

        public TMP_SpriteAsset spriteAsset
        {
            get { return m_spriteAsset; }
            set { m_spriteAsset = value; }
        }

        public float fontSize
        {
            get { return m_fontSize; }
            set { m_fontSize = value; }
        }

        public float fontSizeMin
        {
            get { return m_fontSizeMin; }
            set { m_fontSizeMin = value; }
        }

        public float fontSizeMax
        {
            get { return m_fontSizeMax; }
            set { m_fontSizeMax = value; }
        }

        /// <summary>
        /// Only stored here: the stub never changes fontSize to fit, while TextMeshPro with
        /// auto-sizing on picks a size between fontSizeMin and fontSizeMax that fits the text.
        /// </summary>
        public bool enableAutoSizing
        {
            get { return m_enableAutoSizing; }
            set { m_enableAutoSizing = value; }
        }

        // Left, top, right, bottom.
        public Vector4 margin
        {
            get { return m_margin; }
            set { m_margin = value; }
        }

        public TextAlignmentOptions alignment
        {
            get { return m_textAlignment; }
            set { m_textAlignment = value; }
        }

        public FontStyles fontStyle
        {
            get { return m_fontStyle; }
            set { m_fontStyle = value; }
        }

        // A character is half the font size wide and a line 1.2 font sizes high.
        public float renderedWidth
        {
            get
            {
                if (laidOutText != m_text)
                    Layout();
                return longestLine * fontSize * 0.5f;
            }
        }

        public float renderedHeight
        {
            get
            {
                if (laidOutText != m_text)
                    Layout();
                return lineCount * fontSize * 1.2f;
            }
        }

        public float preferredWidth
        {
            get { return renderedWidth + m_margin.x + m_margin.z; }
        }

        public float preferredHeight
        {
            get { return renderedHeight + m_margin.y + m_margin.w; }
        }

        public float minWidth
        {
            get { return 0f; }
        }

        public float minHeight
        {
            get { return 0f; }
        }

        public void ForceMeshUpdate()
        {
            Layout();
        }

        // After a font change the text is laid out again.
        public void UpdateFontAsset()
        {
            Layout();
        }

        // Parses the rich text: known tags take no room, a sprite that is found takes one character,
        // anything else shows as written.
        void Layout()
        {
            string source = m_text ?? "";
            var builder = new StringBuilder();
            int index = 0;
            foreach (Match match in Tag.Matches(source))
            {
                builder.Append(source, index, match.Index - index);
                index = match.Index + match.Length;
                string name = match.Groups[2].Value.ToLowerInvariant();
                // A noparse tag is only removed here, so tags after it are still parsed, while
                // TextMeshPro shows the text up to </noparse> as written.
                if (!RichTags.Contains(name))
                    builder.Append(match.Value);
                else if (name == "br")
                    builder.Append('\n');
                else if (name == "sprite" && match.Groups[1].Value.Length == 0)
                    builder.Append(FindSprite(match.Groups[3].Value) ? "\u25A0" : match.Value);
            }
            builder.Append(source, index, source.Length - index);
            parsedText = builder.ToString();
            laidOutText = m_text;

            string[] lines = parsedText.Split('\n');
            lineCount = parsedText.Length == 0 ? 0 : lines.Length;
            longestLine = 0;
            foreach (var line in lines)
                longestLine = Math.Max(longestLine, line.Length);
        }

        // A sprite named in the text's own sprite asset, one from a named asset, or else the
        // platform glyph that the game's lookup gives for the name.
        bool FindSprite(string attributes)
        {
            if (!attributes.Contains("name="))
                return true;
            // A tag that names an asset, as in <sprite="..." name="...">, counts as found without
            // any lookup, while TextMeshPro looks the name up in that asset.
            if (attributes.StartsWith("="))
                return true;
            string name = SpriteName.Match(attributes).Groups[1].Value;
            if (m_spriteAsset != null && m_spriteAsset.GetSpriteIndexFromName(name) >= 0)
                return true;
            if (TMP_Settings.defaultSpriteAsset != null && TMP_Settings.defaultSpriteAsset.GetSpriteIndexFromName(name) >= 0)
                return true;
            if (PlatformGlyphNameLookup == null)
                return false;
            string glyph = PlatformGlyphNameLookup(GetSimpleHashCode(name));
            TMP_SpriteAsset glyphs = LoadDefaultGlyphAsset == null ? null : LoadDefaultGlyphAsset();
            return glyph != null && glyphs != null && glyphs.GetSpriteIndexFromName(glyph) >= 0;
        }

        static int GetSimpleHashCode(string s)
        {
            int hash = 0;
            foreach (char c in s)
                hash = ((hash << 5) + hash) ^ c;
            return hash;
        }
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }

    // Text placed in the world rather than on a canvas.
    public class TextMeshPro : TMP_Text
    {
        public MeshFilter meshFilter
        {
            get { return GetComponent<MeshFilter>(); }
        }
    }
}
